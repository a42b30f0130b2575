using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Compagnon_Draravo
{
    public class Ccertificat
    {
        public string Nom { get; set; } = "";
    }

    public partial class ModelSelectCert : ObservableObject
    {
        [ObservableProperty]
        private string _texteCert = "";

        [ObservableProperty]
        private bool _erreurCert;

        [ObservableProperty]
        private bool _listeDisponible;

        [ObservableProperty]
        private ObservableCollection<Ccertificat> _listeCertificats = new ObservableCollection<Ccertificat>();

        /// <summary>
        /// Replaces the whole list with one entry per name, so names from an earlier call never
        /// stay bound. A null list leaves it empty.
        /// </summary>
        internal void init(List<string> in_liste)
        {
            ListeCertificats.Clear();
            foreach (string nom in in_liste ?? new List<string>())
            {
                ListeCertificats.Add(new Ccertificat { Nom = nom });
            }
        }
    }
}
