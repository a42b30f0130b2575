/*
 * Code-behind for an install step page. Each time the page appears it reads the shared request in
 * MyData.startFromUrl.install, runs the setup task once per request, then branches on its integer
 * result: 0 copies the V1 key files into the legacy folder and moves on to PageSetup3SelectCert,
 * -3 stops the request and returns to the main page, and any other value stops it and opens
 * support. When the request cannot start yet, it shows a waiting message instead. The other
 * handlers forward SMS code entry, resend requests and cancellation to the view model.
 */
using TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.Model;
using TalleNex.ViewModel;

namespace TalleNex.View;

[QueryProperty(nameof(sendsms), "sendsms")]
public partial class PageSetup2Install : ContentPage
{
    /// <summary>
    /// The page binds to MSetupCle, so every property this code sets on it updates the screen.
    /// </summary>
    public ViewModelSetupCles VMSetupCle { get; set; } = new ViewModelSetupCles();
    private bool _sendsms;
    /// <summary>
    /// Set by Shell navigation from the "sendsms" query parameter through the QueryProperty
    /// attribute.
    /// </summary>
    public bool sendsms
    {
        get { return _sendsms; }
        set { _sendsms = value; }
    }
    public PageSetup2Install()
    {
        InitializeComponent();
        BindingContext = VMSetupCle.MSetupCle;

        // Appearing fires on every display of the page, not only the first, which is why the
        // handler below checks isHandled.
        Appearing += PageSetup2Install_Appearing;

    }
    private async void PageSetup2Install_Appearing(object sender, EventArgs e)
    {
        if (MyData.startFromUrl.install.isHandled)
        {
            await Shell.Current.GoToAsync("..");
            return;
        }
        // The flag is set before any await, so a later Appearing pops this page instead of running
        // the install again.
        MyData.startFromUrl.install.isHandled = true;
        VMSetupCle.MSetupCle.TexteSetup = "";

        VMSetupCle.MSetupCle.Titre= "Installation clef " + MyData.startFromUrl.install.annee;
        if (MyData.startFromUrl.install.canStart)
        {
            // If the URL is invalid this stays -1 and falls through to the failure branch below,
            // after the first alert.
            int resInstall = -1;
            if (MyData.startFromUrl.install.urlValide)
            {
                resInstall = await VMSetupCle.fctTacheSetup(MyData.startFromUrl.install);
            }
            else
            {
                bool rep = await DisplayAlert("L'installation ne peut pas continuer", MyData.startFromUrl.install.urlString, "Contacter le support technique", "Arrêter");
                if (rep)
                {
                    await Shell.Current.GoToAsync("PageSupport");
                }
            }

            //bloquage de  la suite des processus suivants
            if (resInstall == 0)
            {
                //ici copier les clés existantes
                VMSetupCle.MSetupCle.TexteProgression = "Copie des clefs V1...";
                await Task.Delay(500);

                // Obtenez la liste des fichiers dans le répertoire source
                string[] fichiersASauvegarder = Directory.GetFiles(CStorage.keyfolderV1);
                string cheminDossierRacine = CStorage.keyfolderV1Legacy;

                try
                {
                    if (!Directory.Exists(cheminDossierRacine)) { 
                    Directory.CreateDirectory(cheminDossierRacine); 
                    }
                    // Only top-level files are copied, and same-named files in the destination are
                    // overwritten. The first failure stops the loop, but navigation at the end
                    // still happens after the alert.
                    foreach (string fichierSource in fichiersASauvegarder)
                    {
                        // Obtenez le nom du fichier
                        string nomFichier = Path.GetFileName(fichierSource);

                        // Construisez le chemin complet du fichier de destination
                        string cheminFichierDestination = Path.Combine(cheminDossierRacine, nomFichier);

                        // Copiez le fichier vers le dossier des clefs
                        File.Copy(fichierSource, cheminFichierDestination, true);
                    }
                }
                catch (Exception err) { await DisplayAlert("Erreur de copie des fichiers", err.Message, "Continuer"); }
                await Shell.Current.GoToAsync("PageSetup3SelectCert");
            }
            else if (resInstall == -3)
            {
                MyData.startFromUrl.stop();
                await DisplayAlert("L'installation a été annulée", "Revenir au menu principal", "Ok");
                await Shell.Current.GoToAsync("//MainPage");
            }
            else 
            {
                MyData.startFromUrl.stop();
                await DisplayAlert("L'installation a échoué", VMSetupCle.MSetupCle.TexteProgression, "Accéder au support");
                await Shell.Current.GoToAsync("//MainPage/PageSupport"); 
            }
        }
        else
        {
            // This branch shows the activity indicator instead of the progress bar and does not
            // navigate.
            VMSetupCle.MSetupCle.TexteProgression = "Veuillez vérifier vos emails et sélectionnez 'Je suis sous MacOS'";
            VMSetupCle.MSetupCle.ProgressionVisible = true;
            VMSetupCle.MSetupCle.ProgressActivityVisible = true;
            VMSetupCle.MSetupCle.ProgressBarVisible = false;

        }
    }
    /// <summary>
    /// Dismisses the keyboard by unfocusing the entry and focusing its parent, which is expected to
    /// be a VerticalStackLayout.
    /// </summary>
    private void cacheKeyboard()
    {
        entryShortCode.Unfocus();
        VerticalStackLayout p = entryShortCode.Parent as VerticalStackLayout;
        p.Focus();
    }


    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // Any exception from updating the action button is ignored, so typing never breaks the
            // page.
            VMSetupCle.gereBoutonAction();
        }
        catch (Exception) { }
    }

    private void enterShortCode_Clicked(object sender, EventArgs e)
    {
        if (VMSetupCle.saisieSMS())
        {
            cacheKeyboard();
        }
    }

    private void Entry_Completed(object sender, EventArgs e)
    {
        if (VMSetupCle.saisieSMS())
        {
            cacheKeyboard();
        }

    }

    /// <summary>
    /// The "not received" handlers pass true to renvoiCodeSms, and the "received" ones pass false.
    /// </summary>
    private void codeNonRecu_Clicked(object sender, EventArgs e)
    {
        VMSetupCle.renvoiCodeSms(true);
    }

    private void codeRecu_Clicked(object sender, EventArgs e)
    {
        VMSetupCle.renvoiCodeSms(false);
    }

    private void boutonAction_Clicked(object sender, EventArgs e)
    {
        // Only a code of exactly four characters is submitted. For example, "123" requests a
        // resend instead.
        if (VMSetupCle.MSetupCle.TxtSaisieCodeCourt.Length == 4)
        {
            if (VMSetupCle.saisieSMS())
            {
                cacheKeyboard();
            }
        }
        else
        {
            VMSetupCle.renvoiCodeSms(true);
        }
    }

    private void TapsmsNonRecu_Tapped(object sender, TappedEventArgs e)
    {
        VMSetupCle.renvoiCodeSms(true);
    }

    private void TapsmsRecu_Tapped(object sender, TappedEventArgs e)
    {
        VMSetupCle.renvoiCodeSms(false);
    }

    private void envoiDemande_Clicked(object sender, EventArgs e)
    {
        VMSetupCle.renvoiCodeSms(true);
    }

    private async void TapUrl_Tapped(object sender, TappedEventArgs e)
    {
        // Copies the install URL to the clipboard.
        await Clipboard.SetTextAsync(VMSetupCle.MSetupCle.UrlInstall);
    }

    private async void cancel_Clicked(object sender, EventArgs e)
    {
        // annule runs only if the user picks "Oui".
        bool annuler = await DisplayAlert("Installation en cours", "Souhaitez vous annuler ?", "Oui", "Non");
        if (annuler)
        {
            await VMSetupCle.annule();
        }
    }
}
