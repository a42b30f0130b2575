using System.Diagnostics;
using ClientDraravo.Platforms.MacCatalyst;
using compagnonMac;
using MacCatalyst;
using Microsoft.Maui.Controls.Shapes;
using TalleNex.appdata;
using Xunit;

namespace Compagnon.Tests;

// Ce que le compagnon demande à macOS : launchd, System Events, Security, base TCC
[Collection("app")]
public class SystemeTests
{
	const string etatMac = "/var/lib/macos-stubs";
	static readonly string clientService = "/Applications/compagnonservice/" + LoginItemHelper.nomService;

	/// <summary>
	/// Counts exact matches of the URL in open.log and returns 0 while the log doesn't exist yet,
	/// so tests compare against a count taken before the action.
	/// </summary>
	static int Ouvertures(string in_url) => File.Exists(etatMac + "/open.log") ? File.ReadLines(etatMac + "/open.log").Count(l => l == in_url) : 0;

	// Requête sur la base TCC, valeurs en paramètres
	static void Tcc(string in_sql, params string[] in_valeurs)
	{
		ProcessStartInfo info = new("/usr/bin/sqlite3", [CAccesComplet.baseTcc]) { RedirectStandardInput = true };
		using Process p = Process.Start(info);
		// Values are bound in order as @v0, @v1, … and referenced that way in the SQL.
		for (int i = 0; i < in_valeurs.Length; i++) p.StandardInput.WriteLine($".parameter set @v{i} '{in_valeurs[i]}'");
		p.StandardInput.WriteLine(in_sql + ";");
		p.StandardInput.Close();
		p.WaitForExit();
	}

	/// <summary>
	/// Reads under a lock on the journal itself and counts only lines with the UI-thread exception
	/// prefix.
	/// </summary>
	static int Erreurs() { lock (Hote.Journal) return Hote.Journal.Count(l => l.StartsWith("exception sur le fil UI")); }

	static async Task Attend(Func<bool> in_condition)
	{
		// Polls up to 100 times at 100 ms (about 10 s), then asserts once more so a condition met
		// on the last wait still passes.
		for (int t = 0; !in_condition() && t < 100; t++) await Task.Delay(100);
		Assert.True(in_condition());
	}

	[Fact]
	public async Task PageConfigStart_installe_le_service_et_le_demarrage_a_l_ouverture()
	{
		// Removing the plist and emptying login-items makes both switches start inactive.
		File.Delete(LoginItemHelper.pathLaunchAgentsPlist);
		File.WriteAllText(etatMac + "/login-items", "");
		await Appli.Accueil();
		await Appli.Fait("click Démarrage", "Démarrage à l'ouverture de session inactif");
		await Appli.Fait("show", "Service inactif");

		await Appli.Fait("tap Service inactif", "Service actif");
		Assert.True(File.Exists(LoginItemHelper.pathLaunchAgentsPlist));
		await Appli.Fait("tap Démarrage à l'ouverture de session inactif", "Démarrage à l'ouverture de session actif");
		Assert.Contains("compagnon", File.ReadAllText(etatMac + "/login-items"));

		const string reglages = "x-apple.systempreferences:com.apple.LoginItems-Settings.extension";
		int avant = Ouvertures(reglages);
		await Appli.Fait("click Aide", "=== PageAideStart");
		await Appli.Fait("tap Ouvrir les réglages Ouverture");
		await Attend(() => Ouvertures(reglages) == avant + 1);
		await Appli.Accueil();
	}

	[Fact]
	public async Task PageAccesComplet_attend_les_acces_puis_propose_le_redemarrage()
	{
		const string panneau = "x-apple.systempreferences:com.apple.preference.security?Privacy_AllFiles";
		Tcc("DELETE FROM access WHERE service = @v0", "kTCCServiceSystemPolicyAllFiles");
		MyData.pref.skipApimail.save(false);
		int avant = Ouvertures(panneau);
		await Appli.Accueil();
		await Appli.Va("PageAccesComplet");
		PageAccesComplet page = (PageAccesComplet)Hote.PageCourante;
		await Attend(() => Ouvertures(panneau) == avant + 1);
		Assert.Contains("Veuillez accorder l'accès complet à l'application", await Appli.Fait("show"));
		Assert.False(page.mAcces.AccesService || page.mAcces.AccesIhm || page.mAcces.AccesApimail);
		Assert.All(new[] { "ellipseService", "ellipseCompagnon", "ellipseApimail" },
			nom => Assert.Equal(Colors.Red, ((SolidColorBrush)page.FindByName<Ellipse>(nom).Stroke).Color));
		await Appli.Fait("tap Consultez les vidéos");
		Assert.True(page.mAcces.VideoAccesComplet);
		await Appli.Fait("tap Consultez les vidéos");
		Assert.False(page.mAcces.VideoAccesComplet);

		// Page quittée : la vérification s'arrête, sans erreur
		int erreurs = Erreurs();
		await Appli.Accueil();
		try
		{
			// The row is inserted only after leaving the page; the page must not react to it.
			Tcc("INSERT INTO access (service, client, auth_value) VALUES (@v0, @v1, 2)", "kTCCServiceSystemPolicyAllFiles", clientService);
			// Waits several seconds so a check still running after leaving the page would have
			// time to see the inserted row and flip AccesService.
			await Task.Delay(4500);
			Assert.False(page.mAcces.AccesService);
			// Leaving the page must not add any UI-thread exception to the journal.
			Assert.Equal(erreurs, Erreurs());
			Tcc("DELETE FROM access WHERE service = @v0", "kTCCServiceSystemPolicyAllFiles");

			await Appli.Va("PageAccesComplet");
			page = (PageAccesComplet)Hote.PageCourante;
			await Attend(() => Ouvertures(panneau) == avant + 2);
			Tcc("INSERT INTO access (service, client, auth_value) VALUES (@v0, @v1, 2), (@v0, @v2, 2)",
				"kTCCServiceSystemPolicyAllFiles", clientService, Microsoft.Maui.ApplicationModel.AppInfo.Current.PackageName);
			await Appli.Fait("show", "[Configurer Apimail® plus tard]");
			Assert.Equal(Colors.Green, ((SolidColorBrush)page.FindByName<Ellipse>("ellipseService").Stroke).Color);
			await Appli.Fait("tap Consultez les vidéos");
			Assert.True(page.mAcces.VideoApimail && !page.mAcces.VideoAccesComplet);
			await Appli.Fait("tap Consultez les vidéos");

			await Appli.Fait("click Configurer Apimail® plus tard", "[Cliquez ici pour redémarrer]");
			Assert.True(MyData.pref.skipApimail.get());
			Assert.DoesNotContain("Veuillez accorder", await Appli.Fait("show"));
			// The settings panel is still opened only twice; postponing Apimail must not reopen
			// it.
			Assert.Equal(avant + 2, Ouvertures(panneau));
			await Appli.Fait("click Cliquez ici pour redémarrer", "=== MainPage");

			// Le report enregistré vaut à la réouverture
			await Appli.Va("PageAccesComplet");
			await Appli.Fait("show", "[Cliquez ici pour redémarrer]");
			// The saved postponement makes the page ask for a restart at once on reopening.
			Assert.True(((PageAccesComplet)Hote.PageCourante).mAcces.DemandeRestart);
			await Appli.Accueil();
		}
		finally
		{
			Tcc("DELETE FROM access WHERE service = @v0", "kTCCServiceSystemPolicyAllFiles");
			MyData.pref.skipApimail.save(false);
		}
	}

	[Fact]
	public void MacOSAdminPrivileges_obtient_les_droits_et_lance_la_commande()
	{
		MacOSAdminPrivileges privileges = new();
		Assert.True(privileges.RequestAdminPrivileges());
		// Sans mot de passe d'administrateur, le droit est refusé
		Assert.False(Appli.CommeUtilisateur(privileges.RequestAdminPrivileges));

		string[] fichiers = Enumerable.Range(1, 3).Select(i => System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"admin-{i}-" + Guid.NewGuid())).ToArray();
		// Console output is captured to check the success and failure messages, and restored in
		// finally even if a command throws.
		TextWriter console = Console.Out;
		StringWriter sortie = new();
		Console.SetOut(sortie);
		try
		{
			privileges.ExecuteCommandWithPrivileges("/usr/bin/touch", fichiers);
			// /usr/bin/false exits with an error, so the failure message must appear.
			privileges.ExecuteCommandWithPrivileges("/usr/bin/false", []);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.All(fichiers, f => Assert.True(File.Exists(f)));
		foreach (string f in fichiers) File.Delete(f);
		Assert.Contains("Command executed successfully with privileges.", sortie.ToString());
		Assert.Contains("Failed to execute command with privileges. Error code: -60031", sortie.ToString());
	}

	[Fact]
	public async Task LoginItemHelper_atteint_system_events_et_launchd()
	{
		LoginItemHelper.registerOuvertureSession();
		Assert.True(LoginItemHelper.checkOuvertureSession());
		LoginItemHelper.unregisterOuvertureSession();
		Assert.False(LoginItemHelper.checkOuvertureSession());
		LoginItemHelper.minimize();
		Assert.Equal("false", File.ReadAllText(etatMac + "/visible-compagnon").Trim());
		LoginItemHelper.bringToFront();
		Assert.Equal("true", File.ReadAllText(etatMac + "/visible-compagnon").Trim());

		Assert.True(await LoginItemHelper.installLaunchAgent());
		LoginItemHelper.stopLaunchAgent();
		await Attend(() => !LoginItemHelper.checkAutoStart(LoginItemHelper.VerifRunningDaemon));
		LoginItemHelper.startLaunchAgent();
		await Attend(() => LoginItemHelper.checkAutoStart(LoginItemHelper.VerifRunningDaemon));
		// Arrêt avec suppression du plist : le service s'arrête quand même
		LoginItemHelper.stopLaunchAgent(true);
		Assert.False(File.Exists(LoginItemHelper.pathLaunchAgentsPlist));
		await Attend(() => !LoginItemHelper.checkAutoStart(LoginItemHelper.VerifRunningDaemon));
		Assert.True(await LoginItemHelper.installLaunchAgent());
		await Attend(() => LoginItemHelper.checkAutoStart(LoginItemHelper.VerifRunningDaemon));
		await Task.Delay(1500);
		await Appli.Relance();
		Assert.Contains(Appli.Utilisateur, await Appli.Fait("show"));
	}
}
