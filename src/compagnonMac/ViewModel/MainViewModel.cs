/*
 * Holds the state a view binds to as one observable object. Each field marked ObservableProperty
 * gets a generated public property (for example _updateDispo becomes UpdateDispo) whose setter
 * raises PropertyChanged only when the value actually changes. The initializers set the starting
 * values a view sees when it binds, and the empty constructor adds nothing to them.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Compagnon_Draravo;

namespace compagnonMac.ViewModel
{
    public partial class MainViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _autoriseMenu = true;

        [ObservableProperty]
        private bool _updateDispo;

        [ObservableProperty]
        private bool _updateErreur;

        [ObservableProperty]
        private string _updateInfo = "";

        [ObservableProperty]
        private bool _initEncours;

        [ObservableProperty]
        private bool _initTermine;

        [ObservableProperty]
        private bool _connecte;

        [ObservableProperty]
        private bool _initErr;

        [ObservableProperty]
        private string _initErreurTexte = "";

        [ObservableProperty]
        private bool _clefNonTrouvee;

        [ObservableProperty]
        private bool _demandeInstallClef;

        /// <summary>
        /// Adding or removing certificates raises the collection's own change events. Replacing the
        /// whole collection reaches the view only when it is done through the generated Items
        /// property, not by assigning this field directly.
        /// </summary>
        [ObservableProperty]
        public ObservableCollection<Ccertificat> _items = new ObservableCollection<Ccertificat>();

        [ObservableProperty]
        private string _titre = "Initialisation...";

        [ObservableProperty]
        private string _text = "";

        [ObservableProperty]
        private int _nbClients;

        [ObservableProperty]
        private string _selectedKey = "Aucun utilisateur sélectionné";

        [ObservableProperty]
        private string _mesdoc = "";

        [ObservableProperty]
        private bool _statusPipeValide;

        [ObservableProperty]
        private bool _statusPipeNonValide;

        /// <summary>
        /// Unlike the other strings, this one has no initializer, so bindings see null until it is
        /// set.
        /// </summary>
        [ObservableProperty]
        private string _statusPipeErreur;

        [ObservableProperty]
        private bool _decompte;

        [ObservableProperty]
        private double _tempoDecompte = 10;

        [ObservableProperty]
        private bool _modeDebug;

        [ObservableProperty]
        private bool _notificationReleveFaite;

        [ObservableProperty]
        private bool _notificationActive;

        [ObservableProperty]
        private int _cptNotification;

        [ObservableProperty]
        private string _notificationMessage = "Pas de notif";

        [ObservableProperty]
        private string _updateApimailInfo = "";

        [ObservableProperty]
        private bool _updateApimail;

        /// <summary>
        /// NumeroNotif and tacheRunning are plain fields with no generated property, so changing
        /// them raises no change notification.
        /// </summary>
        public string NumeroNotif = "";
        internal bool tacheRunning;

        public MainViewModel()
        {
        }
    }
}
