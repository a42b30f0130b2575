/*
 * Fills a ModelSupport bound to the support page and wires the page's buttons to navigation,
 * external links and alerts. The constructor formats the phone numbers and then makes the model
 * the binding context, so the view picks up every later change to mSupport. Each time the page
 * appears, the handler sets the version and Apimail state at once, then waits for the
 * application's initialization flag before showing the Umid and library version. The other
 * handlers navigate through Shell routes, open URLs with the system launcher, or show alerts.
 */
using TalleNex.appdata;
using TalleNex.tacheLib;
using System.Runtime.CompilerServices;

namespace Compagnon_Draravo;

public partial class PageSupport : ContentPage
{
    public ModelSupport mSupport = new ModelSupport();
    public PageSupport()
	{
		InitializeComponent();
        mSupport.PhoneTechnique = toPhoneNumber(TalleNex.Commun.appInfo.phoneBrilalin);
        mSupport.PhoneCommercial = toPhoneNumber(TalleNex.Commun.appInfo.phoneBrilalin);
        // Subscribed rather than run once, so the initialization wait and the refresh repeat on
        // every appearance of the page.
        Appearing += PageSupport_Appearing;

        BindingContext = mSupport;
    }

    async void PageSupport_Appearing(object sender, System.EventArgs e)
    {
        int cpt = 0;

        mSupport.Umid = "Initialisation en cours";

        mSupport.Version = TalleNex.appdata.MyData.appInfo.version+
                            " "+
                            TalleNex.appdata.MyData.appInfo.arch;

        // True when Apimail is not installed or does not have full access.
        mSupport.CheckApimail = !TalleNex.appdata.MyData.data.installedApimail 
            ||!TalleNex.appdata.MyData.data.accesCompletApimail;
        // Polls once a second. cpt reaches 21 after 20 waits, so the loop gives up after about 20
        // seconds.
        while (!TalleNex.appdata.MyData.data.appInitialisee)
        {
            cpt++;
            if (cpt > 20) break;
            await Task.Delay(1000);
        }

        // Checked again because the loop also ends on timeout, which needs the error message
        // instead.
        if (TalleNex.appdata.MyData.data.appInitialisee)
        {
            mSupport.Umid = CTaskDraravo.getUmid().umid;
            mSupport.Lib = TalleNex.appdata.MyData.appInfo.libversion;

        }
        else
        {
            mSupport.Umid = "Erreur d'initialisation";
        }

    }

    private string toPhoneNumber(string in_numero)
    {
        string ret = in_numero;
        // Only a 12-character +33 number is reformatted. For example, +33123456789 becomes
        // (33)01.23.45.67.89, and any other input is returned unchanged.
        if (in_numero.StartsWith("+33") && in_numero.Length==12)
        {
            ret = string.Join(".", "(33)0" + in_numero.Substring(3, 1), in_numero.Substring(4, 2), in_numero.Substring(6, 2), in_numero.Substring(8, 2), in_numero.Substring(10));
        }
        return ret;
    }

    async void ButtonSupportTechnique_Clicked(object sender, EventArgs e)
    {
        await DisplayAlert("Vous pouvez nous joindre au :"+Environment.NewLine +"01 99 00 12 34", "Lun-Ven 8-18h" + Environment.NewLine + "Sauf jours fériés", "Ok");
    }

    async void start_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageAideStart");
    }

    private async void ButtonFaq_Clicked(object sender, EventArgs e)
    {
        // If the launcher fails, the exception is dropped and the page stays as it is.
        try
        {
            await Launcher.Default.OpenAsync(TalleNex.Commun.appInfo.urlAssistance);

        }
        catch (Exception)
        {

        }
    }

    private async void espaceutilisateur_Clicked(object sender, EventArgs e)
    {
        try
        {
            await Launcher.Default.OpenAsync(TalleNex.Commun.appInfo.urlEspaceUtilisateur);

        }
        catch (Exception)
        {

        }
    }

    async private void install_Clicked(object sender, EventArgs e)
    {
        // The sheet offers the previous, current and next year.
        string start_year = (DateTime.Now.AddYears(-1)).Year.ToString();
        string now_year=(DateTime.Now).Year.ToString();
        string end_year = (DateTime.Now.AddYears(1)).Year.ToString();
        List<string> select = new List<string>();
        select.Add(start_year);
        select.Add(now_year);
        select.Add(end_year);

        string annee=await DisplayActionSheet("Choisissez l'année", "Annuler", null, select.ToArray());

        // A dismissed sheet returns null. The chosen year is passed to PageAuth as the annee query
        // parameter.
        if (annee != null && !annee.Equals("Annuler"))

            await Shell.Current.GoToAsync("PageAuth?annee=" + annee);
    }

    async private void trace_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageTrace");
    }

    async private void notif_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageNotifListe");
    }

    async private void settings_Clicked(object sender, EventArgs e)
    {
         await Shell.Current.GoToAsync("PageOptions");
    }

    private async void apimail_Tapped(object sender, TappedEventArgs e)
    {
        if (TalleNex.appdata.MyData.data.installedApimail)
        {
            // Clears the skip preference before opening the full-access page.
            MyData.pref.skipApimail.save(false);
            await Shell.Current.GoToAsync("PageAccesComplet");
        }
        else
        {
            await DisplayAlert("Apimail® n'est pas installé", "Contactez le support technique en cas de difficultés", "Ok");
        }

    }
}
