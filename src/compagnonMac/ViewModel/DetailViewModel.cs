using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace compagnonMac.ViewModel
{
    public partial class DetailViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _username = "";

        [ObservableProperty]
        private bool _working;

        /// <summary>
        /// Changes inside the collection notify the view by themselves. Replacing the collection
        /// raises the InfoClef change.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CInfoClef> _infoClef = new ObservableCollection<CInfoClef>();

        [ObservableProperty]
        private string _nomprenom = "";

        [ObservableProperty]
        private string _etablissement = "";

        [ObservableProperty]
        private string _specialite = "";

        [ObservableProperty]
        private string _localite = "";
    }
}
