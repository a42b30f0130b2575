using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using compagnonMac.libdraravo;
using TalleNex.libdraravo;
using Xunit;

namespace Compagnon.Tests;

[Collection("app")]
public class TransportsTests
{
	[Fact]
	public void Sans_service_chaque_transaction_rend_moins_999()
	{
		// nomPipe is static and shared by every test; it is saved here and restored in finally.
		string nomPipe = CComLibDraravo.nomPipe;
		// A unique name guarantees no service listens on it.
		CComLibDraravo.nomPipe = "compagnon-absent-" + Guid.NewGuid();
		try
		{
			CComLibDraravo lib = new("app", "/tmp/v2", "/tmp/v1");
			Assert.False(lib.statusConnecte());
			ackNonQuery res = lib.fctGenerique<ackNonQuery>("global_tic");
			Assert.Equal((-999, "La communication avec le service est impossible"), (res.entete.Errno, res.entete.Error));
			Assert.Null(lib.genericFonction("global_tic"));
		}
		finally
		{
			CComLibDraravo.nomPipe = nomPipe;
		}
	}

	[Fact]
	public async Task Le_tube_echange_une_requete_xml_terminee_par_un_octet_nul()
	{
		string nomPipe = CComLibDraravo.nomPipe;
		CComLibDraravo.nomPipe = "compagnon-test-" + Guid.NewGuid();
		// The pipe is a Unix socket at /tmp/<nomPipe>.
		string chemin = Path.Combine("/tmp", CComLibDraravo.nomPipe);
		using Socket serveur = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
		serveur.Bind(new UnixDomainSocketEndPoint(chemin));
		serveur.Listen();
		Task<string> requete = Task.Run(() =>
		{
			using Socket client = serveur.Accept();
			List<byte> recu = new();
			byte[] tampon = new byte[1];
			while (client.Receive(tampon) == 1 && tampon[0] != 0) recu.Add(tampon[0]);
			client.Send(Encoding.UTF8.GetBytes("<root idReply=\"1\" version=\"2.0\" appName=\"svc\"><errno>0</errno><error/>"
				+ "<proxyURL>10.0.0.1</proxyURL><useProxy>True</useProxy><useSystemProxy>False</useSystemProxy><logLevel>debug</logLevel></root>\0"));
			return Encoding.UTF8.GetString(recu.ToArray());
		});
		try
		{
			CComLibDraravo lib = new("monApp", "/tmp/v2", "/tmp/v1");
			Assert.True(lib.statusConnecte());
			CXmlOptions options = lib.fctGenerique<CXmlOptions>("option_load", new() { { "name", "a&b" } });
			Assert.Contains("<action>option_load</action>", await requete);
			Assert.Contains("<applicationid>monApp</applicationid>", await requete);
			// The & in the parameter is escaped as &amp; in the XML.
			Assert.Contains("<name>a&amp;b</name>", await requete);
			Assert.Equal((0, "2.0", "svc"), (options.entete.Errno, options.entete.Version, options.entete.AppName));
			Assert.Equal("10.0.0.1", options.proxyURL);
			Assert.True(options.useProxy() && !options.useSystemProxy() && options.isActive());

			// Le service parti, l'échange échoue et la connexion tombe
			ackNonQuery apres = lib.fctGenerique<ackNonQuery>("global_tic");
			Assert.NotEqual(0, apres.entete.Errno);
			Assert.False(lib.statusConnecte());
		}
		finally
		{
			CComLibDraravo.nomPipe = nomPipe;
			// Bind fails if the socket file already exists, so it is removed after the test.
			File.Delete(chemin);
		}
	}

	[Fact]
	public async Task Le_websocket_echange_un_message_texte_par_requete()
	{
		int port = PortLibre();
		using HttpListener ecoute = new();
		ecoute.Prefixes.Add($"http://127.0.0.1:{port}/");
		ecoute.Start();
		Task<string> serveur = Task.Run(async () =>
		{
			HttpListenerContext contexte = await ecoute.GetContextAsync();
			WebSocket ws = (await contexte.AcceptWebSocketAsync(null)).WebSocket;
			byte[] tampon = new byte[4096];
			WebSocketReceiveResult res = await ws.ReceiveAsync(tampon, CancellationToken.None);
			string requete = Encoding.UTF8.GetString(tampon, 0, res.Count);
			// Echoes the request length: {"action":"global_tic"} is 23 characters, hence
			// "echo":23.
			await ws.SendAsync(Encoding.UTF8.GetBytes("{\"errno\":0,\"echo\":" + requete.Length + "}"), WebSocketMessageType.Text, true, CancellationToken.None);
			return requete;
		});

		CWebSocket client = new($"ws://127.0.0.1:{port}/");
		Assert.True(client.isWebsocket);
		Assert.True(client.init());
		string uuid = client.requestUuid;
		Assert.Equal(0, client.envoiCommande("{\"action\":\"global_tic\"}", out string reponse));
		Assert.Equal("{\"action\":\"global_tic\"}", await serveur);
		Assert.Equal("{\"errno\":0,\"echo\":23}", reponse);
		// Each request gets a new requestUuid.
		Assert.NotEqual(uuid, client.requestUuid);
		client.close();
	}

	static int PortLibre()
	{
		using TcpListener l = new(IPAddress.Loopback, 0);
		l.Start();
		return ((IPEndPoint)l.LocalEndpoint).Port;
	}
}
