// Remplaçant du service local « CompagnonService » : répond aux actions que le compagnon envoie,
// sur le tube /tmp/apicPipe (XML, chaque message suivi d'un octet nul) et sur
// ws://127.0.0.1:1998/ (JSON, un message texte par sens), depuis son état gardé dans un dossier.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Xml.Linq;
using CompagnonService;

string dossierEtat = Environment.GetEnvironmentVariable("COMPAGNON_SERVICE_ETAT") is { Length: > 0 } d ? d
	: "/Library/Application Support/CompagnonService";
string cheminTube = Environment.GetEnvironmentVariable("COMPAGNON_SERVICE_TUBE") is { Length: > 0 } t ? t : "/tmp/apicPipe";
string urlWs = Environment.GetEnvironmentVariable("COMPAGNON_SERVICE_WS") is { Length: > 0 } u ? u : "http://127.0.0.1:1998/";

Service service = new(dossierEtat);

File.Delete(cheminTube);
using Socket tube = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
tube.Bind(new UnixDomainSocketEndPoint(cheminTube));
File.SetUnixFileMode(cheminTube, (UnixFileMode)0x1B6);
tube.Listen();

HttpListener ws = new();
ws.Prefixes.Add(urlWs);
ws.Start();
Console.WriteLine($"CompagnonService : tube {cheminTube}, websocket {urlWs}, état {dossierEtat}");

_ = Task.Run(async () =>
{
	while (true)
	{
		Socket client = await tube.AcceptAsync();
		_ = Task.Run(() => ClientTube(client));
	}
});
while (true)
{
	HttpListenerContext contexte = await ws.GetContextAsync();
	_ = Task.Run(() => ClientWs(contexte));
}

void ClientTube(Socket client)
{
	Interlocked.Increment(ref service.clientsConnectes);
	try
	{
		List<byte> message = new();
		byte[] tampon = new byte[8192];
		int lus;
		while ((lus = client.Receive(tampon)) > 0)
		{
			for (int i = 0; i < lus; i++)
			{
				if (tampon[i] != 0) { message.Add(tampon[i]); continue; }
				string reponse = service.TraiteXml(Encoding.UTF8.GetString(message.ToArray()));
				message.Clear();
				client.Send(Encoding.UTF8.GetBytes(reponse + "\0"));
			}
		}
	}
	catch (Exception ex) { Console.WriteLine("tube : " + ex.Message); }
	finally
	{
		Interlocked.Decrement(ref service.clientsConnectes);
		client.Dispose();
	}
}

async Task ClientWs(HttpListenerContext contexte)
{
	if (!contexte.Request.IsWebSocketRequest)
	{
		contexte.Response.StatusCode = 400;
		contexte.Response.Close();
		return;
	}
	WebSocket socket = (await contexte.AcceptWebSocketAsync(null)).WebSocket;
	Interlocked.Increment(ref service.clientsConnectes);
	try
	{
		byte[] tampon = new byte[8192];
		while (socket.State == WebSocketState.Open)
		{
			using MemoryStream message = new();
			WebSocketReceiveResult res;
			do
			{
				res = await socket.ReceiveAsync(tampon, CancellationToken.None);
				if (res.MessageType == WebSocketMessageType.Close) return;
				message.Write(tampon, 0, res.Count);
			}
			while (!res.EndOfMessage);
			string reponse = service.TraiteJson(Encoding.UTF8.GetString(message.ToArray()));
			await socket.SendAsync(Encoding.UTF8.GetBytes(reponse), WebSocketMessageType.Text, true, CancellationToken.None);
		}
	}
	catch (Exception ex) { Console.WriteLine("websocket : " + ex.Message); }
	finally
	{
		Interlocked.Decrement(ref service.clientsConnectes);
		socket.Dispose();
	}
}
