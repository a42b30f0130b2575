using System.Text;
using compagnonMac;
using LocalNotifications.Platforms.MacCatalyst;
using MacCatalyst;
using TalleNex.Commun;
using UserNotifications;
using Xunit;

namespace Compagnon.Tests;

// Notifications locales et badge, lien sendmessage, transfert des clefs en Wifi
[Collection("app")]
public class NotificationsWifiTests
{
	static string B64(string in_texte) => Convert.ToBase64String(Encoding.UTF8.GetBytes(in_texte));

	[Fact]
	public async Task Une_notification_envoyee_arrive_au_premier_plan_et_son_clic_ouvre_la_liste()
	{
		await Appli.Accueil();
		INotificationManagerService service = IPlatformApplication.Current.Services.GetRequiredService<INotificationManagerService>();
		List<NotificationEventArgs> recues = new();
		// Subscribed before sending so the received event is captured.
		service.NotificationReceived += (s, e) => recues.Add((NotificationEventArgs)e);

		await Hote.SurUi(() => { service.SendNotification("Clefs", "Vos clefs expirent bientôt"); return 0; });
		// Leaves time for the notification to be delivered in the foreground.
		await Appli.Fait("wait 500");
		Assert.True(Appli.Journalise("Clefs | Vos clefs expirent bientôt"));
		NotificationEventArgs recue = Assert.Single(recues);
		Assert.Equal(("Clefs", "Vos clefs expirent bientôt"), (recue.Title, recue.Message));

		Assert.Contains("=== PageNotifListe", await Appli.Fait("notification", "=== PageNotifListe"));

		// The badge follows the count that was set directly.
		NotificationCounter.SetNotificationCount(4);
		Assert.Equal(4, (int)UNUserNotificationCenter.Current.BadgeCount);
	}

	[Fact]
	public async Task Un_lien_sendmessage_compose_le_courrier_avec_ses_pieces_jointes()
	{
		await Appli.Accueil();
		string pj = Path.Combine(Path.GetTempPath(), "piece.pdf");
		File.WriteAllText(pj, "pdf");
		await Appli.Fait($"url compagnon://sendmessage?to=support@service.example&subject={B64("Ma demande")}&data={B64("Bonjour")}&pj={B64(pj)}");
		Assert.True(Appli.Journalise($"courrier à support@service.example | sujet : Ma demande | corps : Bonjour | pièces jointes : {pj}"));

		await Appli.Fait($"url compagnon://sendmessage?to=autre@service.example&data={B64("Bonjour")}");
		// With no subject, no message is composed.
		Assert.False(Appli.Journalise("courrier à autre@service.example"));
	}

	[Fact]
	public async Task Le_serveur_wifi_donne_les_clefs_a_l_application_mobile()
	{
		await Appli.Accueil();
		await Appli.Va("PageServeurWifi");
		string ecran = await Appli.Fait("show", "image (flux)");
		Assert.Contains("Depuis votre smartphone, scannez ce QR Code", ecran);
		ModelTransfert transfert = ((PageServeurWifi)Hote.PageCourante).mTransfert;
		// These are the first four bytes of the PNG signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, transfert.Imagebyte2[..4]);
		// Seulement dans l'espace réseau de test (tests/run), jamais sur l'adresse de la machine
		Assert.StartsWith("http://10.77.0.1:", transfert.UrlServeur);

		using HttpClient client = new(new HttpClientHandler { UseProxy = false });
		// The appid is "<APP_ID>" URL-encoded; the trailing & lets one parameter be appended.
		string url = transfert.UrlServeur + "?appid=%3CAPP_ID%3E&";
		string liste = await client.GetStringAsync(url + "liste=1");
		Assert.Contains($"{Appli.Utilisateur}.p12:{new FileInfo(Path.Combine(CStorage.keyfolder, Appli.Utilisateur + ".p12")).Length}", liste);
		Assert.Equal(File.ReadAllBytes(Path.Combine(CStorage.keyfolder, Appli.Utilisateur + ".p12")), await client.GetByteArrayAsync(url + "download=" + Appli.Utilisateur + ".p12"));
		// A wrong appid is answered with the path and query followed by "incorrecte".
		Assert.Equal("/?appid=FAUX&liste=1 incorrecte", await client.GetStringAsync(transfert.UrlServeur + "?appid=FAUX&liste=1"));
		Assert.EndsWith("incorrecte", await client.GetStringAsync(url + "autre=1"));
		// L'identifiant seul : réponse vide, le serveur continue
		Assert.Equal("", await client.GetStringAsync(transfert.UrlServeur + "?appid=%3CAPP_ID%3E"));
		Assert.Contains(Appli.Utilisateur, await client.GetStringAsync(url + "liste=1"));

		await Appli.Fait("click Un problème, recommencez ici", "Depuis votre smartphone, scannez ce QR Code");
		// After a restart the server still answers at this URL.
		Assert.Contains(Appli.Utilisateur, await client.GetStringAsync(transfert.UrlServeur + "?appid=%3CAPP_ID%3E&liste=1"));
		// stop=1 answers OK and the page goes back to MainPage.
		Assert.Equal("OK", await client.GetStringAsync(transfert.UrlServeur + "?appid=%3CAPP_ID%3E&stop=1"));
		await Appli.Fait("wait 250", "=== MainPage");
	}
}
