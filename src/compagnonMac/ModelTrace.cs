using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace compagnonMac
{
    public partial class ModelTrace : ObservableObject
    {
        /// <summary>
        /// Each field generates a public property, e.g. _numRMA gives NumRMA, which raises change
        /// notifications.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _listeUsers = new ObservableCollection<string>();

        [ObservableProperty]
        private bool _saisiePossible;

        [ObservableProperty]
        private bool _envoiPossible;

        [ObservableProperty]
        private bool _envoiTermine;

        [ObservableProperty]
        private bool _activeTrace;

        [ObservableProperty]
        private bool _working;

        [ObservableProperty]
        private string _numRMA = "";

        [ObservableProperty]
        private string _username = "";

        [ObservableProperty]
        private string _texte = "Appuyez ici pour envoyer les informations";

        [ObservableProperty]
        private string _commentaire = "";
    }
}
