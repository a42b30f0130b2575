using System.Text;
using MacCatalyst;
using TalleNex.Commun;
using Xunit;

namespace Compagnon.Tests;

// Installation des clefs depuis un lien, par le service et le serveur des codes courts
[Collection("app")]
public class InstallationTests
{
	/// <summary>
	/// Read once when the type loads, so a run that crosses New Year compares against the old year.
	/// </summary>
	static readonly string annee = DateTime.Now.Year.ToString();

	/// <summary>
	/// The year is Base64 encoded in the link, as the decoder expects.
	/// </summary>
	static string Lien(string in_otp) => $"url compagnon://install?mediaid=MEDIA1&otp={in_otp}&yearinmedia={Convert.ToBase64String(Encoding.UTF8.GetBytes(annee))}";

	// Le code du dernier SMS écrit par le serveur des codes courts
	static string CodeSms() => File.ReadLines(Path.Combine(Environment.GetEnvironmentVariable("COMPAGNON_WEB_ETAT"), "sms.txt")).Last().Split(' ')[3];

	/// <summary>
	/// Ends on the code entry with the SMS already requested.
	/// </summary>
	static async Task JusquAuCode(string in_otp)
	{
		await Appli.Accueil();
		await Appli.Fait(Lien(in_otp), "=== PageSetup1Select");
		await Appli.Fait("tap Vous avez reçu un SMS avec un code à 4 caractères", "Envoyez moi le code par SMS");
		await Appli.Fait("tap Envoyez moi le code par SMS", "<Saisissez votre code ici>");
	}

	[Fact]
	public async Task Un_lien_installe_les_clefs_jusqu_au_questionnaire()
	{
		await JusquAuCode("OTP1");
		await Appli.Fait("type Saisissez votre code ici = " + CodeSms(), "[Valider]");
		// Validating downloads and installs the keys, hence the 30 s limit.
		await Appli.Fait("click Valider", "=== PageSetup3SelectCert", 30000);
		await Appli.Fait("wait 250", "=== PageSetup6FinInstall");
		await Appli.Fait("click Donner votre avis");
		Assert.True(Appli.Journalise("ouvre https://www.service.example/questionnaire?media=MEDIA1"));
		// Installed keys are named <user>_<year>.key in the system key folder.
		Assert.True(File.Exists($"/Library/Preferences/Draravo/Clefs/martin_{annee}.key"));

		await Appli.Fait("click Revenir au menu principal", "martin");
		string ecran = await Appli.Fait("tap martin", "Claire Martin");
		Assert.Matches($"{annee}\\s+Clef active", ecran);
	}

	[Fact]
	public async Task Les_erreurs_de_l_installation_arretent_ou_redemandent()
	{
		// Code faux : redemandé ; puis annulation
		await JusquAuCode("OTP1");
		// "1111" is taken as a wrong code.
		await Appli.Fait("type Saisissez votre code ici = 1111", "[Valider]");
		Assert.Contains("Code incorrect", await Appli.Fait("click Valider", "Code incorrect"));
		await Appli.Fait("wait 250", "Saisissez le code reçu par SMS");
		await Appli.Fait("click icons8_cancel_50.png", "Souhaitez vous annuler ?");
		Assert.Contains("L'installation a été annulée", await Appli.Fait("answer Oui", "L'installation a été annulée"));
		await Appli.Fait("answer Ok", "=== MainPage");

		// OTP faux : lien périmé, puis le support
		await JusquAuCode("FAUX");
		// The correct SMS code is entered, so the failure comes from the "FAUX" OTP.
		await Appli.Fait("type Saisissez votre code ici = " + CodeSms(), "[Valider]");
		Assert.Contains("incorrect ou périmé", await Appli.Fait("click Valider", "L'installation a échoué", 30000));
		await Appli.Fait("answer Accéder au support", "=== PageSupport");

		// Code faux alors que le service a perdu le téléchargement : l'échec est dit
		await JusquAuCode("OTP1");
		// Cancelling the download on the service makes the next Valider report -42.
		await Hote.SurUi(TalleNex.tacheLib.CTaskDraravo.plugin_ApicGetMedia_cancelDemat);
		await Appli.Fait("type Saisissez votre code ici = 1111", "[Valider]");
		Assert.Contains("Téléchargement des clefs impossible -42", await Appli.Fait("click Valider", "L'installation a échoué", 30000));
		await Appli.Fait("answer Accéder au support", "=== PageSupport");

		// Lien sans OTP
		await Appli.Accueil();
		await Appli.Fait("url compagnon://install?mediaid=MEDIA1", "=== PageSetup1Select");
		Assert.Contains("L'installation ne peut pas continuer", await Appli.Fait("tap Vous n'avez pas reçu de SMS", "ALERTE"));
		await Appli.Fait("answer Arrêter");

		// Aucun certificat : le bouton Continuer mène au support
		string[] certificats = Directory.GetFiles(CStorage.keyfolder, "*.p12");
		// Renamed rather than deleted, so the certificates can be restored.
		foreach (string c in certificats) File.Move(c, c + ".mis");
		try
		{
			await Appli.Accueil();
			await Appli.Va("PageSetup3SelectCert");
			Assert.Contains("Aucun certificat n'a été trouvé", await Appli.Fait("show", "[Continuer]"));
			await Appli.Fait("click Continuer", "=== PageSupport");
		}
		finally
		{
			foreach (string c in certificats) File.Move(c + ".mis", c);
		}
	}

	[Fact]
	public async Task PageSetup0_et_PageAuth_ouvrent_les_espaces_web()
	{
		await Appli.Accueil();
		await Appli.Va("PageSetup0");
		await Appli.Fait("click Se connecter");
		Assert.True(Appli.Journalise("ouvre https://www.messagerie-sante.example/connexion"));
		await Appli.Va("//MainPage/PageAuth?annee=" + annee);
		Assert.Contains($"web : {appInfo.urlEspaceUtilisateurInstallClefOS}?annee={annee}", await Appli.Fait("show"));
	}
}
