// Remplaçant des serveurs distants que le compagnon nomme : le serveur des codes courts
// (shortcode.example), l'annuaire des professionnels (annuaire.example) et le WebDAV
// (www.service.example). Une app Kestrel sur la boucle locale, en HTTPS par une autorité qu'elle
// crée, jointe par un petit proxy CONNECT local qui ne mène qu'à elle.
// Réglages côté app : HTTPS_PROXY=http://127.0.0.1:8888 et SSL_CERT_FILE=<état>/ca.pem.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string etat = Directory.CreateDirectory(Environment.GetEnvironmentVariable("COMPAGNON_WEB_ETAT") is { Length: > 0 } e ? e : "/tmp/compagnon-web").FullName;
const int portProxy = 8888, portHttps = 8443;
string[] noms = ["shortcode.example", "annuaire.example", "www.service.example"];

X509Certificate2 certificat = CertificatServeur();
List<JsonObject> medias = JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "medias.json")));
List<JsonObject> professionnels = JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "professionnels.json")));
Dictionary<string, string> derniersCodes = new();
object verrou = new();

WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, portHttps, l => l.UseHttps(certificat)));
WebApplication app = builder.Build();

// Codes courts : un code de 4 caractères par média, nouveau à chaque envoi par SMS
app.MapGet("/sendShortCode.php", (string mediaid, string send) =>
{
	JsonObject media = Media(mediaid);
	if (media == null) return ReponseCode(-2, "Lien d'installation inconnu");
	lock (verrou)
	{
		if (send == "1" || !derniersCodes.ContainsKey(mediaid))
		{
			string code = new(Enumerable.Range(0, 4).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());
			derniersCodes[mediaid] = code;
			string sms = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {media["telephone"]} {code}";
			File.AppendAllText(Path.Combine(etat, "sms.txt"), sms + "\n");
			Console.WriteLine("SMS " + sms);
		}
	}
	string tel = (string)media["telephone"];
	return ReponseCode(0, send == "1" ? $"Un code vous a été envoyé par SMS au {tel[..4]}******{tel[^2..]}" : "Saisissez le code reçu par SMS");
}).RequireHost(noms[0]);

app.MapGet("/getLongCode.php", (string mediaid, string shortCode) =>
{
	JsonObject media = Media(mediaid);
	if (media == null) return ReponseCode(-2, "Lien d'installation inconnu");
	lock (verrou)
		return derniersCodes.TryGetValue(mediaid, out string code) && code == shortCode
			? ReponseCode(0, (string)media["codeLong"]) : ReponseCode(-10, "Code incorrect");
}).RequireHost(noms[0]);

// Annuaire : recherche par identifiant ou par nom
app.MapPost("/api/search_annuaire.php", async (HttpRequest requete, string query) =>
{
	IFormCollection formulaire = await requete.ReadFormAsync();
	int limite = int.TryParse(formulaire["limit"], out int l) ? l : 10;
	List<JsonObject> trouves = professionnels.Where(p => string.Equals((string)p["identifiant"], query, StringComparison.OrdinalIgnoreCase)
		|| ((string)p["nom"]).Contains(query ?? "", StringComparison.OrdinalIgnoreCase) && query is { Length: > 0 }).ToList();
	JsonObject reponse = new()
	{
		["success"] = true,
		["message"] = "",
		["data"] = new JsonObject
		{
			["total"] = trouves.Count.ToString(),
			["count"] = Math.Min(trouves.Count, limite),
			["results"] = new JsonArray(trouves.Take(limite).Select(p => p.DeepClone()).ToArray()),
		},
	};
	return Results.Content(reponse.ToJsonString(), "application/json");
}).RequireHost(noms[1]);

app.MapPut("/webdav/{nom}", async (HttpRequest requete, string nom) =>
{
	string dossier = Directory.CreateDirectory(Path.Combine(etat, "webdav")).FullName;
	using (FileStream fichier = File.Create(Path.Combine(dossier, Path.GetFileName(nom))))
		await requete.Body.CopyToAsync(fichier);
	Console.WriteLine("WebDAV " + nom);
	return Results.StatusCode(201);
}).RequireHost(noms[2]);

_ = Task.Run(ProxyConnect);
Console.WriteLine($"WebServices : proxy http://127.0.0.1:{portProxy}, autorité {Path.Combine(etat, "ca.pem")}");
app.Run();

JsonObject Media(string in_id) => medias.FirstOrDefault(m => (string)m["mediaid"] == in_id);

// Réponse XML que lit CXmlSendShortCode : le texte en Base64
IResult ReponseCode(int in_errno, string in_texte) => Results.Content(
	$"<root><errno>{in_errno}</errno><stringToDisplay>{Convert.ToBase64String(Encoding.UTF8.GetBytes(in_texte))}</stringToDisplay></root>", "text/xml");

// Autorité gardée dans l'état (ca.pem pour SSL_CERT_FILE), certificat du serveur refait à chaque départ
X509Certificate2 CertificatServeur()
{
	string fichierCa = Path.Combine(etat, "ca.pfx");
	X509Certificate2 ca;
	if (File.Exists(fichierCa))
	{
		ca = X509CertificateLoader.LoadPkcs12FromFile(fichierCa, null, X509KeyStorageFlags.Exportable);
	}
	else
	{
		using RSA cleCa = RSA.Create(2048);
		CertificateRequest demandeCa = new("CN=Autorite de test compagnon", cleCa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		demandeCa.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
		demandeCa.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
		ca = demandeCa.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
		File.WriteAllBytes(fichierCa, ca.Export(X509ContentType.Pkcs12));
	}
	File.WriteAllText(Path.Combine(etat, "ca.pem"), ca.ExportCertificatePem() + "\n");

	using RSA cle = RSA.Create(2048);
	CertificateRequest demande = new("CN=" + noms[0], cle, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
	SubjectAlternativeNameBuilder san = new();
	foreach (string nom in noms) san.AddDnsName(nom);
	demande.CertificateExtensions.Add(san.Build());
	demande.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
	using X509Certificate2 signe = demande.Create(ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30), RandomNumberGenerator.GetBytes(8));
	return X509CertificateLoader.LoadPkcs12(signe.CopyWithPrivateKey(cle).Export(X509ContentType.Pkcs12), null);
}

// Proxy CONNECT : n'ouvre un tunnel que vers les noms servis ici
async Task ProxyConnect()
{
	TcpListener ecoute = new(IPAddress.Loopback, portProxy);
	ecoute.Start();
	while (true)
	{
		TcpClient client = await ecoute.AcceptTcpClientAsync();
		_ = Task.Run(async () =>
		{
			using (client)
			{
				NetworkStream flux = client.GetStream();
				StringBuilder entete = new();
				byte[] octet = new byte[1];
				while (!entete.ToString().EndsWith("\r\n\r\n") && await flux.ReadAsync(octet) == 1) entete.Append((char)octet[0]);
				string[] ligne = entete.ToString().Split(' ');
				string hote = ligne.Length > 1 ? ligne[1].Split(':')[0] : "";
				if (ligne[0] != "CONNECT" || !noms.Contains(hote))
				{
					await flux.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));
					return;
				}
				using TcpClient serveur = new();
				await serveur.ConnectAsync(IPAddress.Loopback, portHttps);
				await flux.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
				NetworkStream versServeur = serveur.GetStream();
				await Task.WhenAny(flux.CopyToAsync(versServeur), versServeur.CopyToAsync(flux));
			}
		});
	}
}
