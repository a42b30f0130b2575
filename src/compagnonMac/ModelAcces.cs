using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Text.Json.Serialization;
#if MACCATALYST
using compagnonMac;
#endif
namespace compagnonMac
{
    public partial class ModelAcces : ObservableObject
    {
        [ObservableProperty]
        [JsonPropertyName("service")]
        private bool _accesService = false;

        [ObservableProperty]
        [JsonPropertyName("ihm")]
        private bool _accesIhm = false;

        [ObservableProperty]
        [JsonPropertyName("apimail")]
        private bool _accesApimail = false;

        [ObservableProperty]
        private bool _conditionsNonValides = true;

        [ObservableProperty]
        private bool _demandeRestart = false;

        [ObservableProperty]
        private bool _listedApimail = false;

        [ObservableProperty]
        private bool _installedApimail = false;

        [ObservableProperty]
        private bool _afficheAideApimail = false;

        [ObservableProperty]
        private bool _skipApimail = false;

        [ObservableProperty]
        private bool _videoAccesComplet = false;

        [ObservableProperty]
        private bool _videoApimail = false;
        }
}
