using TalleNex.Commun;
using TalleNex.Data;
using compagnonMac.libdraravo;
using compagnonMac.ViewModel;
using Compagnon_Draravo;
using System.Security.Cryptography;
using System.Web;

namespace TalleNex.appdata
{
    public static class MyData
    {
        /// <summary>
        /// Shared static state: one view model, data store, preferences and option set for the
        /// whole app.
        /// </summary>
        public static MainViewModel mVm = new MainViewModel();
        public static CAppData data = new CAppData();       // Données persistante
        public static pref.MyPreferences pref { get; set; } = new pref.MyPreferences();      //  préférence de tous les projets

        public static Commun.appInfo appInfo = new Commun.appInfo();
        public static StartFromUrl startFromUrl = new StartFromUrl();
        public static COptions options = new();
        public static List<compagnonMac.libdraravo.Notification> notif = new List<compagnonMac.libdraravo.Notification>();
    }

    public class CAppData
    {
        public bool comPrete = false;           // Etat du driver Draravo
        public bool appInitialisee = false;     // Etat de l'init de l'application
        public bool verifInitiale = false;      // Verif initiale avec démarrage App
        public bool installedApimail = false;   // Etat de l'installation de l'API mail
        public bool accesCompletApimail = false;    // L'api REST fonctionne si True

        public bool autoHide = true;    // Autohide l'applis on restore du systray
        // DB ERREUR
        public void logErreur(string in_logErreur)  // Log Automatique de DB erreur (ne pas faire de LOG ! plantage)
        {
            // The error object is built but not stored or logged, per the note above that logging
            // here can crash.
            dbErreur l_erreur = new dbErreur()
            {
                date = CStringManipulation.dateTimeToString(),
                log = in_logErreur,
            };
        }
    }
}
