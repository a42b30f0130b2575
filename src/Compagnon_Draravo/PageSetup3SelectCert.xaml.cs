/*
 * Shows the result of the certificate installation and moves the setup flow on. The constructor
 * fills the bound model from CTaskDraravo.initUserInstall. When the page appears, the certificate
 * count picks the message and flags. If a list is available, the page either starts the next
 * year's install and sends the install object through the messenger, or waits a second and opens
 * the final install page.
 */
using appdata = TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.tacheLib;
using TalleNex;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace Compagnon_Draravo;

public partial class PageSetup3SelectCert : ContentPage
{
    internal ModelSelectCert mSelectCert = new ModelSelectCert();
    public PageSetup3SelectCert()
    {
        InitializeComponent();
        List<string> install  = CTaskDraravo.initUserInstall();
        mSelectCert.init(install);
        BindingContext = mSelectCert;
        Appearing += PageSetup3SelectCert_Appearing;
    }

    private async void PageSetup3SelectCert_Appearing(object sender, EventArgs e)
    {
        switch (mSelectCert.ListeCertificats.Count)
        {
            // With no certificates only the error flag is set, so the later branch is skipped and
            // the page stays open.
            case 0:
                mSelectCert.TexteCert = "Aucun certificat n'a été trouvé. Vous n'avez pas installé les clefs " +  appdata.MyData.startFromUrl.install.annee;
                mSelectCert.ErreurCert = true;
                break;
            case 1:
                mSelectCert.TexteCert = "Votre certificat a été correctement installé";
                mSelectCert.ListeDisponible = true;
                break;
            default:
                mSelectCert.TexteCert = "Les certificats ci dessous ont été installés";
                mSelectCert.ListeDisponible = true;
                break;
        }

        if (mSelectCert.ListeDisponible)
        {
            if ( appdata.MyData.startFromUrl.install.installAnneeSuiv)
            { 
                await DisplayAlert("Vos clefs " +  appdata.MyData.startFromUrl.install.annee2 + " vont être installées", "Appuyez ci dessous pour continuer", "Continuer");
                 // This runs only after the user dismisses the alert, because the alert is
                 // awaited.
                 appdata.MyData.startFromUrl.startInstallAnneeSuivante();
                WeakReferenceMessenger.Default.Send(appdata.MyData.startFromUrl.install);
            }
            else
            {
                await Task.Delay(1000);
                await Shell.Current.GoToAsync(nameof(PageSetup6FinInstall));
            }
        }
    }

    private async void continuer_Clicked(object sender, EventArgs e)
    {
        // This button opens the support page whatever the certificate state.
        await Shell.Current.GoToAsync(nameof(PageSupport));
    }
}
