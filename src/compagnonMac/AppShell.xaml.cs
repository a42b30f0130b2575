using Compagnon_Draravo;
using Compagnon_Draravo.GestionInstall;
using TalleNex.View;

namespace compagnonMac;

public partial class AppShell : Shell
{
	/// <summary>
	/// A page reached by GoToAsync(nameof(...)) needs its route registered here before that call.
	/// Without it, the navigation fails.
	/// </summary>
	public AppShell()
	{
		InitializeComponent();

		// Pages ouvertes par leur nom
		Routing.RegisterRoute(nameof(DetailPage), typeof(DetailPage));
		Routing.RegisterRoute(nameof(PageSupport), typeof(PageSupport));
		Routing.RegisterRoute(nameof(PageOptions), typeof(PageOptions));
		Routing.RegisterRoute(nameof(PageProxy), typeof(PageProxy));
		Routing.RegisterRoute(nameof(PageTrace), typeof(PageTrace));
		Routing.RegisterRoute(nameof(PageNotifListe), typeof(PageNotifListe));
		Routing.RegisterRoute(nameof(PageNotif), typeof(PageNotif));
		Routing.RegisterRoute(nameof(PageAccesComplet), typeof(PageAccesComplet));
		Routing.RegisterRoute(nameof(PageAideStart), typeof(PageAideStart));
		Routing.RegisterRoute(nameof(PageSetup0), typeof(PageSetup0));
		Routing.RegisterRoute(nameof(PageSetup1Select), typeof(PageSetup1Select));
		Routing.RegisterRoute(nameof(PageSetup2Install), typeof(PageSetup2Install));
		Routing.RegisterRoute(nameof(PageSetup3SelectCert), typeof(PageSetup3SelectCert));
		Routing.RegisterRoute(nameof(PageSetup6FinInstall), typeof(PageSetup6FinInstall));
		Routing.RegisterRoute(nameof(PageServeurWifi), typeof(PageServeurWifi));
		// PageAuth receives its year through the "annee" query value.
		Routing.RegisterRoute(nameof(PageAuth), typeof(PageAuth));
	}
}
