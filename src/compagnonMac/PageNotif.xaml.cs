/*
 * Shows one notification from the shared MyData.notif list and lets the user close it, open it in
 * a browser or follow its links. Navigation supplies a notification number through
 * ApplyQueryAttributes, and the Loaded handler then uses it to pick the entry, wrap it in a
 * ModelNotif that becomes the binding context, and mark it displayed and read. The buttons and the
 * web view all act on that same mNotif.
 */
using System.Text.RegularExpressions;
using System.Web;
using TalleNex;
using TalleNex.appdata;
using TalleNex.tacheLib;
using CommunityToolkit.Mvvm.ComponentModel;
using compagnonMac.libdraravo;

namespace compagnonMac;

public partial class PageNotif : ContentPage, IQueryAttributable
{
    public ModelNotif mNotif;

    public string NumeroNotif = "";

    public PageNotif()
    {
        InitializeComponent();
        Loaded += PageNotif_Loaded;
    }

    private void PageNotif_Loaded(object sender, EventArgs e)
    {
        Notification notifcourant = null;
        // With an empty list notifcourant stays null, and ModelNotif then builds its "nothing to
        // show" error content.
        if (MyData.notif.Count > 0)
        {
            // Il ya des notifs on cherche celle dont le numéro est NumeroNotif
            notifcourant = MyData.notif.FirstOrDefault(n => n.numero.Equals(NumeroNotif));
            if (notifcourant == null)
            {
                // S'il y a un pb on prend la dernière notif quoi qu'il arrive
                notifcourant = MyData.notif.FirstOrDefault();
                NumeroNotif = notifcourant.numero;
            }
        }

        mNotif = new ModelNotif(notifcourant);
        CTaskDraravo.notifications_setDisplayed(mNotif.notif.numero);
        CTaskDraravo.notifications_SetRead(mNotif.notif.numero);
        // The unread count is read back after marking this entry read, so the shared badge count
        // and flag already exclude it.
        MyData.mVm.CptNotification = CTaskDraravo.notifications_notificationUnreadCount();
        MyData.mVm.NotificationActive = MyData.mVm.CptNotification > 0;
        mNotif.notif.flagNonLu = false;


    BindingContext = mNotif;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.Count > 0)
        {
            try
            {
                var numn = query["Notif"] as string;
                // Only the first non-empty number is kept. A missing "Notif" key throws
                // KeyNotFoundException and a non-string value gives null, which throws on Equals;
                // both are swallowed, leaving NumeroNotif empty so Loaded falls back to the first
                // notification.
                if (NumeroNotif.Equals(string.Empty) && !numn.Equals(string.Empty)) NumeroNotif = numn;
            }
            catch (Exception ex)
            {
                // par défaut à la première notif de liste si elle existe
            }
        }
    }

    private async void remindLater_Clicked(object obj, EventArgs e)
    {
        try
        {
            // Drops the last route segment, e.g. "//main/notif" becomes "//main". A route with no
            // '/' gives -1, Substring throws, and the error is shown in the alert. Unlike
            // noRemind, this path does not mark the notification read.
            var maroute = Shell.Current.CurrentState.Location.OriginalString;
            var indexDernP = maroute.LastIndexOf('/');
            var curl = maroute.Substring(0, indexDernP);
            await Shell.Current.GoToAsync(curl);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Retour impossible", ex.Message, "Ok");
        }
    }

    private async void noRemind_Clicked(object obj, EventArgs e)
    {
        CTaskDraravo.notifications_SetRead(mNotif.notif.numero);
        mNotif.notif.flagNonLu = false;
        await Shell.Current.GoToAsync("..");
    }

    private async void navigateur_Clicked(object sender, EventArgs e)
    {
        try
        {
            var ret = await mNotif.notif.genereFichierHtml();
            if (ret)
                await Launcher.Default.OpenAsync("file://"+mNotif.notif.fichierCacheHtml);
        }
        catch (Exception ex)
        {
            await DisplayAlert("erreur d'affichage", ex.Message, "Ok");
        }

        // Runs after the try/catch, so the notification is marked read even when the HTML file
        // could not be generated or opened.
        CTaskDraravo.notifications_SetRead(mNotif.notif.numero);
        mNotif.notif.flagNonLu = false;
    }
    
    private async void webview_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Links starting with "http" (this includes https) are opened in the system handler instead
        // of the web view; other schemes are left to the web view.
        if (e.Url.StartsWith("http"))
        {
            e.Cancel = true;
            await Launcher.Default.OpenAsync(e.Url);
        }
    }
}

public partial class ModelNotif : ObservableObject
{
    /// <summary>
    /// The toolkit generates public properties (IsHtml, TexteHtml, and so on) from these fields,
    /// with change notification for the page bindings.
    /// </summary>
    [ObservableProperty] private bool _isHtml;
    [ObservableProperty] private bool _isTexte;
    [ObservableProperty] private string _texteHtml = "";
    [ObservableProperty] private string _texte = "";
    [ObservableProperty] private string _titre = "";
    internal Notification notif = new();
    [ObservableProperty] private bool _isLink;
    [ObservableProperty] private string _link = "";

    public ModelNotif(Notification in_notif)
    {
        if (in_notif == null)
        {
            TexteHtml = "Aucune notificaton à afficher";
            IsHtml = true;
            Titre = "Erreur";
            return;
        }

        notif = in_notif;
        Titre = "Notification";
        IsHtml = notif.isHtml;
        IsTexte = notif.isTexte;
        // TexteHtml gets the URL-decoded text, which also turns '+' into spaces, while Texte keeps
        // the raw text.
        var tt = HttpUtility.UrlDecode(in_notif.text);
        TexteHtml = tt;
        Texte = in_notif.text;

        var pattern = "(?<=href=\")(.*?)(?=\")";
        var reg = new Regex(pattern);
        var rg = reg.Matches(tt);
        if (rg.Count > 0)
        {
            var lien = rg.FirstOrDefault(match => match.Groups[0].Value.Contains("compagnon://"));
            // Attention le lien rustine peut ne pas fonctionner si 2 liens draravo sont presents
            if (lien != null)
            {
                IsLink = true;
                Link = lien.Groups[0].Value;
            }
        }
    }
}
