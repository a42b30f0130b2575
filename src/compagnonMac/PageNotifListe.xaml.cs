/*
 * Shows the notification list. On each load, the page copies the shared notification data into its
 * bound model and sets a French summary line based on the count. Tapping a row opens the detail
 * page with that notification's number, and the web button opens the notification as a local HTML
 * file and marks it read.
 */
using Microsoft.Maui.Controls;
using System;
using compagnonMac.libdraravo;

namespace compagnonMac;

public partial class PageNotifListe : ContentPage
{
    /// <summary>
    /// Set as the BindingContext in the constructor, so the XAML gets its items and summary text
    /// from this model.
    /// </summary>
    public ModelListeNotif mListeNotif = new ModelListeNotif();


    private void PageNotifListe_Loaded(object? sender, EventArgs e)
    {
        // Cleared first so that a repeated Loaded event does not add the same entries twice.
        this.mListeNotif.InfoNotification.Clear();
        foreach (Notification notif in TalleNex.appdata.MyData.notif)
        {
            this.mListeNotif.InfoNotification.Add(notif);
        }
        // Zero and one get their own wording; for example, 3 items gives "Vous avez 3
        // notifications".
        switch (this.mListeNotif.InfoNotification.Count)
        {
            case 0:
                this.mListeNotif.Texte = "Vous n'avez pas de notification";
                break;
            case 1:
                this.mListeNotif.Texte = "Vous avez 1 notification";
                break;
            default:
                this.mListeNotif.Texte = $"Vous avez {this.mListeNotif.InfoNotification.Count} notifications";
                break;

        }
    }

    public PageNotifListe()
	{

		InitializeComponent();
        BindingContext = mListeNotif;
        this.Loaded += PageNotifListe_Loaded;
    }



    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {

        // Each row's element carries its Notification as BindingContext.
        if (sender is VisualElement control)
        {
            if (control.BindingContext is Notification notif)
            {
                try
                {
                    // Navigation errors are swallowed, so a failed tap has no visible effect.
                    await Shell.Current.GoToAsync($"{nameof(PageNotif)}?Notif={notif.numero}");
                }
                catch (Exception)
                {
                }
            }
        }

    }


    private async void www_Clicked(object sender, EventArgs e)
    {

        if (sender is VisualElement control)
        {
            if (control.BindingContext is Notification notif)
            {
                try
                {

                    // The file is opened and the notification marked read only when HTML
                    // generation returns true; any exception shows an alert instead.
                    if (await notif.genereFichierHtml())
                    {
                        await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("file://" + notif.fichierCacheHtml);
                        // la notification n'est plus non lue
                        notif.flagNonLu = false;
                        TalleNex.tacheLib.CTaskDraravo.notifications_SetRead(notif.numero);
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("erreur d'affichage", ex.Message, "Ok");
                }

            }

        }


    }
}
