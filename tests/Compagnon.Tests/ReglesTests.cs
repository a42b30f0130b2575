using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using Compagnon_Draravo;
using compagnonMac;
using compagnonMac.libdraravo;
using TalleNex.Commun;
using Xunit;

namespace Compagnon.Tests;

// Règles qui ne demandent pas l'app lancée
[Collection("app")]
public class ReglesTests
{
	static string B64(string in_texte) => Convert.ToBase64String(Encoding.UTF8.GetBytes(in_texte));

	[Fact]
	public void COptions_verifie_chaque_partie_de_l_adresse_puis_le_port()
	{
		COptions options = new() { ProxyIP = "10.1.2.3", ProxyPort = "8080" };
		// getIp splits ProxyIP into its four parts.
		options.getIp();
		Assert.Equal(new[] { "10", "1", "2", "3" }, new[] { options.ProxyIp1, options.ProxyIp2, options.ProxyIp3, options.ProxyIp4 });

		options.ProxyIp4 = "256";
		// 256 is out of range; setIp fails and leaves ProxyIP unchanged.
		Assert.False(options.setIp());
		Assert.Equal("10.1.2.3", options.ProxyIP);

		// L'adresse est refaite même quand le port est faux
		options.ProxyIp4 = "9";
		options.ProxyPort = "65536";
		// Returns false because of the port, but the address is still rebuilt.
		Assert.False(options.parametresChanges());
		Assert.Equal("10.1.2.9", options.ProxyIP);

		options.ProxyPort = "abc";
		// A non-numeric port is refused; 65535 is accepted and 65536 is not.
		Assert.False(options.setPort());
		options.ProxyPort = "65535";
		Assert.True(options.parametresChanges());
	}

	[Fact]
	public void Un_lien_install_envoie_l_installation_avec_l_annee_decodee()
	{
		List<CInstall> recus = new();
		object destinataire = new();
		WeakReferenceMessenger.Default.Register<CInstall>(destinataire, (r, m) => recus.Add(m));
		try
		{
			// With true the link is only checked and no message is sent.
			Assert.True(CDecodeUrl.init($"compagnon://install?mediaid=M1&otp=O1&yearinmedia={B64("2026")}", true));
			Assert.Empty(recus);

			CDecodeUrl.init($"compagnon://install?mediaid=M1&otp=O1&yearinmedia={B64("2026")}");
			CInstall install = Assert.Single(recus);
			Assert.Equal(("M1", "O1", "2026", true, true), (install.mediaId, install.otp, install.annee, install.canStart, install.urlValide));

			// Sans OTP, l'installation part mais le lien n'est pas valide
			CDecodeUrl.init("compagnon://install?mediaid=M1");
			// Each init sends one message, so the indexes follow the call order.
			Assert.False(recus[1].urlValide);

			CDecodeUrl.init("compagnon://installauth?annee=2027");
			// installauth sets auth and takes the year in plain text.
			Assert.Equal((true, "2027", true), (recus[2].auth, recus[2].annee, recus[2].urlValide));
		}
		finally
		{
			WeakReferenceMessenger.Default.UnregisterAll(destinataire);
		}
	}

	[Fact]
	public void Un_lien_sendmessage_ne_part_qu_avec_destinataire_sujet_et_corps()
	{
		List<CMessageFromUrl> recus = new();
		object destinataire = new();
		WeakReferenceMessenger.Default.Register<CMessageFromUrl>(destinataire, (r, m) => recus.Add(m));
		try
		{
			CDecodeUrl.init($"compagnon://sendmessage?to=a@b.example&subject={B64("Sujet é")}&data={B64("Corps")}&pj={B64("/tmp/a.pdf,/tmp/b.pdf")}");
			CMessageFromUrl message = Assert.Single(recus);
			Assert.Equal(("a@b.example", "Sujet é", "Corps"), (message.to, message.sujet, message.data));
			Assert.Equal(new[] { "/tmp/a.pdf", "/tmp/b.pdf" }, message.listePj);

			CDecodeUrl.init($"compagnon://sendmessage?to=a@b.example&data={B64("Corps")}");
			// Missing subject: nothing is sent and the count stays at 1.
			Assert.Single(recus);

			// Après un bon lien, un lien illisible ne renvoie pas l'ancien message
			CDecodeUrl.init($"compagnon://sendmessage?to=a@b.example&subject={B64("Sujet é")}&data={B64("Corps")}");
			// An unreadable link returns false and sends nothing, so the count stays at 2.
			Assert.False(CDecodeUrl.init("compagnon://sendmessage:port"));
			Assert.Equal(2, recus.Count);
		}
		finally
		{
			WeakReferenceMessenger.Default.UnregisterAll(destinataire);
		}
	}

	[Fact]
	public void CStorage_getFiles_liste_le_dossier_demande_meme_en_partie_illisible()
	{
		string racine = Directory.CreateTempSubdirectory("liste").FullName;
		// 0x1FF is rwxrwxrwx, so the nobody user can reach and write inside the folder.
		File.SetUnixFileMode(racine, (UnixFileMode)0x1FF);
		string a = Path.Combine(racine, "a"), b = Path.Combine(a, "b");
		Directory.CreateDirectory(b);
		File.WriteAllText(Path.Combine(a, "un.txt"), "1");
		File.WriteAllText(Path.Combine(b, "deux.txt"), "2");
		try
		{
			CStorage.getFiles(a, Path.Combine(racine, "liste1.txt"));
			// The listing order is not fixed, so it is sorted before comparing.
			Assert.Equal(new[] { Path.Combine(b, "deux.txt"), Path.Combine(a, "un.txt") }, File.ReadAllLines(Path.Combine(racine, "liste1.txt")).Order());
			// Un second appel ne liste que son dossier
			CStorage.getFiles(b, Path.Combine(racine, "liste2.txt"));
			Assert.Equal(new[] { Path.Combine(b, "deux.txt") }, File.ReadAllLines(Path.Combine(racine, "liste2.txt")));

			// Un dossier illisible donne son message, et la liste est écrite
			File.SetUnixFileMode(Directory.CreateDirectory(Path.Combine(a, "illisible")).FullName, UnixFileMode.None);
			Appli.CommeUtilisateur(() => { CStorage.getFiles(a, Path.Combine(racine, "liste3.txt")); return 0; });
			string[] lignes = File.ReadAllLines(Path.Combine(racine, "liste3.txt"));
			Assert.Contains(Path.Combine(b, "deux.txt"), lignes);
			// "denied" comes from the permission error written into the list.
			Assert.Contains(lignes, l => l.Contains("denied"));
		}
		finally
		{
			Directory.Delete(racine, true);
		}
	}

	[Fact]
	public void ModelNotif_decode_le_html_et_trouve_le_lien_compagnon()
	{
		// The text is percent-encoded: TexteHtml decodes it, while Texte keeps it as stored.
		Notification html = new() { numero = "1", isHtml = true, text = Uri.EscapeDataString("<a href=\"https://x.example\">x</a> <a href=\"compagnon://install?mediaid=M\">ici</a>") };
		ModelNotif modele = new(html);
		Assert.True(modele.IsHtml);
		Assert.StartsWith("<a href=\"https://x.example\">", modele.TexteHtml);
		Assert.Equal(html.text, modele.Texte);
		Assert.True(modele.IsLink);
		Assert.Equal("compagnon://install?mediaid=M", modele.Link);

		ModelNotif texte = new(new Notification { numero = "2", isTexte = true, text = "Bonjour" });
		Assert.False(texte.IsLink);
		Assert.True(texte.IsTexte);

		// A null notification produces an error title and text instead of throwing.
		ModelNotif aucune = new(null);
		Assert.Equal(("Erreur", "Aucune notificaton à afficher"), (aucune.Titre, aucune.TexteHtml));
	}

	[Fact]
	public void CXmlOptions_lit_les_textes_enregistres()
	{
		CXmlOptions options = new() { texteUseProxy = "True", texteUseSystemProxy = "False", logLevel = "debug" };
		Assert.True(options.useProxy());
		Assert.False(options.useSystemProxy());
		Assert.True(options.isActive());

		// An empty string reads as false, and an options object with nothing set is inactive.
		options = new() { texteUseProxy = "", logLevel = "none" };
		Assert.False(options.useProxy());
		Assert.False(options.isActive());
		Assert.False(new CXmlOptions().isActive());
	}
}
