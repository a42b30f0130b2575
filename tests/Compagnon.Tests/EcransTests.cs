using System.Diagnostics;
using compagnonMac;
using compagnonMac.libdraravo;
using MacCatalyst;
using TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.tacheLib;
using Xunit;

namespace Compagnon.Tests;

// Les écrans qui parlent au service
[Collection("app")]
public class EcransTests
{
	/// <summary>
	/// Read once when the type loads, so a run that crosses New Year compares against the old year.
	/// </summary>
	static readonly string annee = DateTime.Now.Year.ToString();

	/// <summary>
	/// Options are loaded on the UI thread, the same way the pages load them.
	/// </summary>
	static Task<CXmlOptions> Options() => Hote.SurUi(CTaskDraravo.loadOptions);

	[Fact]
	public async Task PageSupport_ouvre_ses_pages_et_l_annee_choisie()
	{
		await Appli.Accueil();
		await Appli.Fait("click Support", "PageSupport");
		Assert.Contains("=== PageOptions", await Appli.Fait("click Paramètres", "PageOptions"));
		await Appli.Fait("back", "PageSupport");
		Assert.Contains("01 99 00 12 34", await Appli.Fait("click Support technique (33)01.00.00.00.00", "ALERTE"));
		await Appli.Fait("answer Ok");
		Assert.Contains("=== PageAideStart", await Appli.Fait("click Démarrage à l'ouverture de session", "PageAideStart"));
		await Appli.Fait("back", "PageSupport");
		await Appli.Fait("click Mon espace utilisateur");
		// Only the host log is checked; no browser is opened.
		Assert.True(Appli.Journalise("ouvre https://www.service.example/connexion"));

		await Appli.Fait("click Installer ma clef ou rajouter une clef", "CHOIX");
		// Answering with a year leads to PageAuth titled with that year.
		Assert.Contains($"« Mes clefs {annee} »", await Appli.Fait("answer " + annee, "PageAuth"));
		await Appli.Fait("back", "PageSupport");
		await Appli.Fait("click Installer ma clef ou rajouter une clef", "CHOIX");
		string ecran = await Appli.Fait("answer Annuler");
		Assert.Contains("=== PageSupport", ecran);
		Assert.DoesNotContain("CHOIX", ecran);
	}

	[Fact]
	public async Task PageOptions_montre_les_reglages_et_bascule_la_trace()
	{
		await Appli.Accueil();
		// Options are saved before navigating because PageOptions reads them when it is shown.
		await Hote.SurUi(() =>
		{
			CTaskDraravo.updateOption("useProxy", true);
			CTaskDraravo.updateOption("useSystemProxy", false);
			CTaskDraravo.updateOption("proxyURL", "127.0.0.1");
			CTaskDraravo.updateOption("logLevel", "none");
			return CTaskDraravo.saveOptions();
		});
		await Appli.Va("PageOptions");
		string ecran = await Appli.Fait("show", "127.0.0.1");
		Assert.Contains("(o) Proxy personnalisé", ecran);
		Assert.Contains("Niveau de trace : none", ecran);

		// From "none", one click switches to "debug"; a second click switches back.
		await Appli.Fait("click Activer / désactiver la trace", "Niveau de trace : debug");
		CXmlOptions options = await Options();
		// Turning tracing on also sets the log folder to CStorage.logOutput and the maximum size
		// to "5".
		Assert.Equal(("debug", CStorage.logOutput, "5"), (options.logLevel, options.logFolder, MyData.options.MaxLogSize));
		Assert.True(options.isActive());
		await Appli.Fait("click Activer / désactiver la trace", "Niveau de trace : none");
		Assert.False((await Options()).isActive());

		// Accès réservé : une mauvaise réponse ou Annuler ne mènent nulle part
		await Appli.Fait("click Modifier le proxy", "SAISIE");
		// "1234" is a wrong answer, so the page stays put.
		Assert.Contains("=== PageOptions", await Appli.Fait("answer 1234"));
		await Appli.Fait("click Modifier le proxy", "SAISIE");
		Assert.Contains("=== PageOptions", await Appli.Fait("answer Annuler"));
	}

	[Fact]
	public async Task PageProxy_enregistre_la_connexion_directe_puis_un_proxy_personnalise()
	{
		await Appli.Accueil();
		await Appli.Va("PageProxy");
		// Direct connection saves at once and returns to MainPage.
		await Appli.Fait("click Connexion directe à Internet", "=== MainPage");
		Assert.False((await Options()).useProxy());

		await Appli.Va("PageProxy");
		await Appli.Fait("click Connexion à un Proxy", "[proxy personnalisé]");
		await Appli.Fait("click proxy personnalisé", "<Utilisateur Proxy>");
		await Appli.Fait("type Utilisateur Proxy = ");
		// An empty proxy user is refused with an alert.
		Assert.Contains("Veuillez saisir un nom d'utilisateur", await Appli.Fait("click icons8_ok_50.png", "ALERTE"));
		await Appli.Fait("answer Ok");

		await Appli.Fait("type Utilisateur Proxy = jean");
		await Appli.Fait("type Mot de passe = secret");
		// The password is masked until the eye icon is clicked.
		Assert.Contains("<Mot de passe> ••••••", await Appli.Fait("show"));
		Assert.Contains("<Mot de passe> secret", await Appli.Fait("click icons8_password_48.png"));
		// @n is the nth entry showing "000": the four address parts, then the port.
		foreach ((int rang, string valeur) in new[] { (1, "127"), (2, "0"), (3, "0"), (4, "1"), (5, "3128") })
			await Appli.Fait($"type 000 @{rang} = {valeur}");
		// Hors des bornes, l'entrée reprend son texte précédent
		await Appli.Fait("type 000 @1 = 300");
		// 300 is above 255 and 70000 is above 65535, so both entries fall back to 127 and 3128.
		await Appli.Fait("type 000 @5 = 70000");
		Assert.Equal(("127", "3128"), (MyData.options.ProxyIp1, MyData.options.ProxyPort));

		// Un ping impossible propose de modifier ou d'enregistrer quand même
		await Appli.Fait("type 000 @1 = 255");
		await Appli.Fait("type 000 @2 = 255");
		await Appli.Fait("type 000 @3 = 255");
		await Appli.Fait("type 000 @4 = 255");
		Assert.Contains("[Modifier | Enregistrer quand même]", await Appli.Fait("click icons8_ok_50.png", "Erreur de connexion"));
		Assert.Contains("[Connexion directe à Internet]", await Appli.Fait("answer Modifier"));

		await Appli.Fait("click Connexion à un Proxy", "[proxy personnalisé]");
		await Appli.Fait("click proxy personnalisé", "<Utilisateur Proxy>");
		// The port is not typed again; it keeps the 3128 entered earlier.
		foreach ((int rang, string valeur) in new[] { (1, "127"), (2, "0"), (3, "0"), (4, "1") })
			await Appli.Fait($"type 000 @{rang} = {valeur}");
		await Appli.Fait("click icons8_ok_50.png", "=== MainPage");
		CXmlOptions options = await Options();
		Assert.True(options.useProxy());
		Assert.False(options.useSystemProxy());
		Assert.Equal(("127.0.0.1", "3128", "jean", "secret"), (options.proxyURL, options.proxyPort, options.username, options.password));

		await Appli.Va("PageProxy");
		// Checking the box saves the preference immediately. It is reset afterwards so later tests
		// stay on the named pipe.
		Assert.Contains("ALERTE « Attention »", await Appli.Fait("check Web socket", "ALERTE"));
		Assert.True(MyData.pref.webSocket.get());
		MyData.pref.webSocket.save(false);
	}

	[Fact]
	public async Task PageTrace_filtre_le_ticket_bascule_la_trace_et_juge_l_export()
	{
		// The log is deleted so the size checks below only count output from this test.
		File.Delete(Path.Combine(CStorage.logOutput, "CompagnonService.log"));
		await Appli.Accueil();
		await Hote.SurUi(() => { CTaskDraravo.updateOption("logLevel", "none"); return CTaskDraravo.saveOptions(); });
		await Appli.Va("PageTrace");
		PageTrace page = (PageTrace)Hote.PageCourante;
		await Appli.Fait("type Numéro de ticket = A-1");
		// Dashes and spaces are dropped and letters are kept, é included: "A-1" becomes "A1",
		// which cannot be sent, and "AB-1 é" becomes "AB1é", which can.
		Assert.Equal(("A1", false), (page.mTrace.NumRMA, page.mTrace.EnvoiPossible));
		await Appli.Fait("type Numéro de ticket = AB-1 é");
		Assert.Equal(("AB1é", true), (page.mTrace.NumRMA, page.mTrace.EnvoiPossible));
		await Appli.Fait("type Numéro de ticket = T42");

		await Appli.Fait("click Traces inactives", "[Traces actives]");
		Assert.True((await Options()).isActive());

		// Trop peu de trace : le choix est proposé
		Assert.Contains("Annuler l'envoi et attendre la collecte des informations", await Appli.Fait("click Appuyez ici pour envoyer les informations", "CHOIX"));
		await Appli.Fait("answer Annuler");
		// 40 pings add enough trace for the exported log to pass 2000 bytes.
		await Hote.SurUi(() => { for (int i = 0; i < 40; i++) CTaskDraravo.ping(); return 0; });
		Assert.Contains("Indiquez votre nom d'utilisateur", await Appli.Fait("click Appuyez ici pour envoyer les informations", "CHOIX"));
		Assert.True(new FileInfo(Path.Combine(CStorage.documentsDir, "compagnonMac-T42-logCompagnon.txt")).Length > 2000);
		await Appli.Fait("answer " + Appli.Utilisateur, "Envoi réussi");
		// COMPAGNON_WEB_ETAT must be set by the run; uploads land in its webdav folder.
		string webdav = Path.Combine(Environment.GetEnvironmentVariable("COMPAGNON_WEB_ETAT"), "webdav");
		Assert.Contains("Utilisateur : " + Appli.Utilisateur, File.ReadAllText(Path.Combine(webdav, "compagnonMac-T42-trace.txt")));
		Assert.True(new FileInfo(Path.Combine(webdav, "compagnonMac-T42-logCompagnon.txt")).Length > 2000);

		// Serveur arrêté : l'échec est dit et la saisie rendue
		Process web = Process.GetProcessesByName("WebServices").Single();
		// The path is read before Kill because MainModule cannot be read once the process has
		// exited.
		string programme = web.MainModule.FileName;
		web.Kill();
		web.WaitForExit();
		try
		{
			await Appli.Accueil();
			await Appli.Va("PageTrace");
			page = (PageTrace)Hote.PageCourante;
			await Appli.Fait("type Numéro de ticket = T43");
			await Appli.Fait("click Appuyez ici pour envoyer les informations", "CHOIX");
			// "refused" is looked for in the connection error shown to the user.
			string ecran = await Appli.Fait("answer Anonyme", "refused");
			Assert.DoesNotContain("Envoi réussi", ecran);
			Assert.True(page.mTrace.SaisiePossible);
		}
		finally
		{
			// Restarted in finally so later tests have the server; the delay gives it time to
			// start listening.
			Process.Start(programme);
			await Task.Delay(1500);
		}

		// Service arrêté : pas d'export, la requête part seule et son résultat est dit
		Process service = Process.GetProcessesByName("CompagnonService").Single();
		programme = service.MainModule.FileName;
		service.Kill();
		service.WaitForExit();
		try
		{
			await Appli.Accueil();
			await Appli.Va("PageTrace");
			await Appli.Fait("type Numéro de ticket = T44");
			await Appli.Fait("click Appuyez ici pour envoyer les informations", "CHOIX");
			await Appli.Fait("answer Envoyer la requête sans le traces", "Indiquez votre nom d'utilisateur");
			Assert.Contains("Envoi réussi", await Appli.Fait("answer Anonyme", "Envoi réussi"));
			Assert.Contains("Utilisateur : Anonyme", File.ReadAllText(Path.Combine(webdav, "compagnonMac-T44-trace.txt")));
		}
		finally
		{
			Process.Start(programme);
			await Task.Delay(1500);
			// Relance reconnects the app to the restarted service.
			await Appli.Relance();
		}

		await Appli.Accueil();
		await Appli.Va("PageTrace");
		// Tracing is switched off again so later tests start with it inactive.
		await Appli.Fait("click Traces actives", "[Traces inactives]");
		Assert.False((await Options()).isActive());
	}

	[Fact]
	public async Task Les_notifications_se_lisent_et_s_ouvrent_dans_le_navigateur()
	{
		await Appli.Accueil();
		await Appli.Va("PageNotifListe");
		string ecran = await Appli.Fait("show", "Vous avez 3 notifications");
		Assert.Contains("Maintenance", ecran);

		// Read before opening a notification, because opening one marks it as read.
		int nonLues = await Hote.SurUi(CTaskDraravo.notifications_notificationUnreadCount);
		ecran = await Appli.Fait("tap Maintenance", "=== PageNotif");
		Assert.Contains("Le service sera en maintenance dimanche", ecran);
		// Maintenance has no link, so there is no browser button.
		Assert.DoesNotContain("Ouvrir dans le navigateur", ecran);
		Assert.Equal(nonLues - 1, MyData.mVm.CptNotification);
		await Appli.Fait("click Ne plus me le rappeler", "=== PageNotifListe");

		ecran = await Appli.Fait("tap Renouvellement", "=== PageNotif");
		Assert.Contains("web : Vos clefs de l'année prochaine sont prêtes.", ecran);
		await Appli.Fait("click Ouvrir dans le navigateur");
		string fichier = Path.Combine(CStorage.cacheDir, "notification1.html");
		Assert.True(Appli.Journalise("ouvre file://" + fichier));
		Assert.Contains("<a href=\"compagnon://install?mediaid=MEDIA2&otp=OTP2\">", File.ReadAllText(fichier));
		await Appli.Fait("click Me le rappeler plus tard", "=== PageNotifListe");

		// Deleted first so that Exists proves "Ouvrir @2" wrote the file.
		File.Delete(Path.Combine(CStorage.cacheDir, "notification3.html"));
		await Appli.Fait("click Ouvrir @2");
		Assert.True(File.Exists(Path.Combine(CStorage.cacheDir, "notification3.html")));
	}

	[Fact]
	public async Task DetailPage_montre_l_annuaire_et_les_clefs_des_trois_annees()
	{
		await Appli.Accueil();
		// durand has a certificate but no directory entry.
		Assert.Contains("Informations non trouvées", await Appli.Fait("tap durand", "Informations non trouvées"));
		await Appli.Fait("back", "=== MainPage");
		string ecran = await Appli.Fait("tap " + Appli.Utilisateur, "Jean Dupont");
		Assert.Matches("Jean Dupont\\s+Médecine générale\\s+Cabinet du Parc\\s+Lyon", ecran);
		string avant = (DateTime.Now.Year - 1).ToString(), apres = (DateTime.Now.Year + 1).ToString();
		// The previous, current and next years are shown; only the current one has a key file.
		Assert.Matches($"{avant}\\s+Clef non installée\\s+{annee}\\s+Clef active\\s+{apres}\\s+Clef non installée", ecran);

		Assert.Contains($"« Mes clefs {avant} »", await Appli.Fait("tap " + avant, "PageAuth"));
		await Appli.Fait("back", "=== DetailPage");
		// Tapping the active year stays on DetailPage.
		Assert.Contains("=== DetailPage", await Appli.Fait("tap " + annee));
		Assert.Contains("=== PageSetup0", await Appli.Fait("click Installer une clef", "PageSetup0"));
		await Appli.Fait("back", "=== DetailPage");
		Assert.Contains("=== PageServeurWifi", await Appli.Fait("click Transférer les clefs en Wifi", "PageServeurWifi"));
		await Appli.Fait("back", "=== DetailPage");
	}
}
