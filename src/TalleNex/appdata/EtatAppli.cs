using CommunityToolkit.Maui;
using TalleNex.Data;
using System.Text.Json;
using TalleNex.Commun;
#if BUILD_CROIX
using TalleNex.Platforms.Windows;
#endif

namespace TalleNex.appdata
{
    /// <summary>
    /// Enum représentant les différents états possibles de l'application au démarrage.
    /// </summary>
    public enum EtatAppli {
	    demarrage,				// Démarrage de l'application
    	verifCles,			    // Vérification des clés de signature/chiffrement
    	attenteInstallCles,		// Clés détectées, attente de l'autorisation pour installer
    	installClesEnCours,		// Installation en cours
    	installEchec,			// Installation échouée
    	installReussie,			// Installation réussie
    	prete					// Application prête à l'emploi
    };
}
