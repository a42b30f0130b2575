/*
 * Shows the directory details and yearly key status for one user. Shell navigation passes the
 * username into the view model. Each time the page appears, it builds three key entries from local
 * storage, then posts a search to the directory web service and shows the first match. The view
 * model's Working flag is set for the whole refresh. Tapping an inactive key card opens
 * authentication for that year, and the buttons open other pages or the user space address.
 */
using TalleNex.Commun;
using TalleNex.tacheLib;
using compagnonMac.ViewModel;
using compagnonMac.libdraravo;
using Microsoft.Maui.Platform;
using System.Net.Http.Json;
using Microsoft.Maui.ApplicationModel;


namespace compagnonMac;

public partial class DetailPage :ContentPage,IQueryAttributable
{
    DetailViewModel mVm=new DetailViewModel();

    public DetailPage()
	{
		InitializeComponent();
        this.BindingContext = mVm;
        // Handling Appearing rather than running once in the constructor repeats the whole refresh
        // every time the page becomes visible again.
        Appearing +=DetailPage_Appearing;

    }

    /// <summary>
    /// appelé avec le username
    /// </summary>
    /// <param name="query"></param>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The "Username" key must be present or the indexer throws. A non-string value leaves
        // Username null, and DetailPage_Appearing then uses that null for both the key lookups and
        // the search.
        mVm.Username = query["Username"] as string;
    }

    /// <summary>
    /// au lancement de la page : recherche des infos annuaire et evaluation des annees des cles
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    async void DetailPage_Appearing(object? sender, EventArgs e)
    {
        bool resTrouve = false;
        mVm.Working = true;


        // mise a jour des infos cle
        string annee1 = DateTime.Now.AddYears(-1).Year.ToString(); // l'année précedente
        string annee2 = DateTime.Now.Year.ToString();   // l'année courante
        string annee3 = DateTime.Now.AddYears(1).Year.ToString();   // l'année prochaine

        CXmlKeyInfo k1 = CTaskDraravo.getKeyInfo(mVm.Username, CStorage.keyfolder, annee1);
        CXmlKeyInfo k2 = CTaskDraravo.getKeyInfo(mVm.Username, CStorage.keyfolder, annee2);
        CXmlKeyInfo k3 = CTaskDraravo.getKeyInfo(mVm.Username, CStorage.keyfolder, annee3);

        // Clearing first stops repeated appearances from piling up entries. The list always ends
        // up in the order previous year, current year, next year.
        mVm.InfoClef.Clear();
        mVm.InfoClef.Add(new CInfoClef(k1,annee1));
        mVm.InfoClef.Add(new CInfoClef(k2, annee2));
        mVm.InfoClef.Add(new CInfoClef(k3, annee3));

        // mise a jour des infos annuaire
        mVm.Nomprenom = "Recherche en cours...";
        // These fields are reset so values from an earlier appearance do not stay on screen while
        // the placeholder text is shown.
        mVm.Etablissement = "";
        mVm.Specialite = "";
        mVm.Localite = "";

        await Task.Delay(1000);
        try
        {
            // recherche des données de l'utilisateur
            using HttpClient httpClient = new HttpClient();

            var dict = new Dictionary<string, string>
            {
                {"limit","10" },
                {"source","draravo" }
            };
            // The form body asks for at most ten results from the given source, and the username
            // goes in the query string.
            var formContent = new FormUrlEncodedContent(dict);
            string query = "https://annuaire.example/api/search_annuaire.php?query=" + mVm.Username;

            using var response = await httpClient.PostAsync(query, formContent);
            if (response != null)
            {
                CAnnuairePro? info = await response.Content.ReadFromJsonAsync<CAnnuairePro>();
                if (info != null)
                {
                    // Only the first of the returned results is shown, and any others are ignored.
                    CContactPro? contact = info.data.results.FirstOrDefault();
                    if (contact != null)
                    {
                        mVm.Specialite = contact.specialite;
                        mVm.Nomprenom = $"{contact.prenom} {contact.nom}";
                        mVm.Etablissement = contact.etablissement;
                        mVm.Localite = contact.ville;
                        resTrouve = true;
                    }
                }
            }
        }
        catch (HttpRequestException ex)
        {
            CGestionErreur.ajouteErreur(ex);
        }
        catch (Exception ex)
        {
            CGestionErreur.ajouteErreur(ex);
        }

        // resTrouve is still false after an empty result or any caught exception, so the
        // placeholder is always replaced by this message.
        if (!resTrouve)
        {
            mVm.Nomprenom = "Informations non trouvées";
        }

        mVm.Working = false;
    }

    async void installClef_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageSetup0");
    }

    async void wifi_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageServeurWifi");
    }


    async void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        if (sender is Border b)
        {
            if (b.BindingContext is CInfoClef info)
            {
                if (!info.Active)
                {
                    // seules les clés inactives ouvrent la page d'authentification
                    await Shell.Current.GoToAsync("PageAuth?annee=" + info.Annee);
                }
            }
        }
    }

    async void ButtonEspaceUtilisateur_Clicked(object? sender, EventArgs e)
    {
        try
        {
            await Launcher.Default.OpenAsync(appInfo.urlEspaceUtilisateur);
        }
        catch(Exception)
        {

        }
    }
}
