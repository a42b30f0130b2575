/*
 * Holds a bindable list of notifications and a status text that starts as a wait message, both
 * observable by the UI.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using compagnonMac.libdraravo;

namespace compagnonMac
{
    public partial class ModelListeNotif : ObservableObject
    {
        [ObservableProperty] ObservableCollection<Notification> infoNotification = new ObservableCollection<Notification>();
        [ObservableProperty] string texte = "Merci de patienter...";

    }
}
