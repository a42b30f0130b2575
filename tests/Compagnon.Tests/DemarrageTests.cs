using System.Reflection;
using MacCatalyst;
using TalleNex.appdata;
using TalleNex.libdraravo;
using TalleNex.tacheLib;
using Xunit;

namespace Compagnon.Tests;

/// <summary>
/// Shares the single Appli fixture; the assembly attribute runs collections one after another.
/// </summary>
[Collection("app")]
public class DemarrageTests
{
	[Fact]
	public async Task L_app_demarre_sur_MainPage_et_repond_aux_dialogues()
	{
		Assert.Contains("=== MainPage", Appli.PremierEcran);
		Assert.Contains(Appli.Utilisateur, Appli.PremierEcran);
		Assert.Contains("Notifications non lues : 3", Appli.PremierEcran);
		Assert.True(Guid.TryParse(MyData.appInfo.uuid, out _));

		string ecran = await Appli.Accueil();
		ecran = await Appli.Fait("click Support", "Lib : 2.4.0");
		Assert.Contains("//MainPage/PageSupport", ecran);
		Assert.Matches(@"UMID : [0-9A-F]{16}", ecran);
		Assert.Contains("Version : 1.0-1  " + System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString().ToLower(), ecran);
		ecran = await Appli.Fait("tap Configurer Apimail", "ALERTE");
		Assert.Contains("Apimail® n'est pas installé", ecran);
		ecran = await Appli.Fait("answer Ok");
		Assert.DoesNotContain("ALERTE", ecran);
		await Appli.Fait("back", "=== MainPage");
	}

	[Fact]
	public async Task Avec_la_preference_webSocket_le_demarrage_passe_par_le_websocket()
	{
		// The preference is saved before Relance because the transport is chosen during
		// initialisation.
		MyData.pref.webSocket.save(true);
		try
		{
			await Appli.Relance();
			Assert.IsType<CWebSocket>(Transport());
			Assert.Contains(Appli.Utilisateur, await Appli.Fait("show"));
			Assert.Equal(3, CTaskDraravo.notifications_notificationCount());
		}
		finally
		{
			// Restored in finally so a failed assert does not leave later tests on the websocket.
			MyData.pref.webSocket.save(false);
			await Appli.Relance();
		}
		Assert.IsType<CNamedPipeClient>(Transport());
	}

	static CInterfaceCom Transport()
	{
		// Private fields read by reflection; renaming comLibDraravo or commPipe makes this throw
		// at run time.
		object lib = typeof(CTaskDraravo).GetField("comLibDraravo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		return (CInterfaceCom)typeof(CComLibDraravo).GetField("commPipe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lib);
	}
}
