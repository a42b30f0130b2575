using TalleNex.Commun;

namespace Compagnon_Draravo;

/// <summary>
/// L'espace utilisateur ouvert sur les clefs d'une année.
/// </summary>
[QueryProperty(nameof(Annee), "annee")]
public class PageAuth : PageWeb
{
	public PageAuth() : base(appInfo.urlEspaceUtilisateurInstallClefOS)
	{
	}

	public string Annee
	{
		set
		{
			Title = "Mes clefs " + value;
			((WebView)Content).Source = appInfo.urlEspaceUtilisateurInstallClefOS + "?annee=" + value;
		}
	}
}
