using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TalleNex.libdraravo
{
	/// <summary>
	/// Transport websocket du service : un message texte dans chaque sens.
	/// </summary>
	public class CWebSocket : CInterfaceCom
	{
		private readonly Uri url;
		private ClientWebSocket webSocket;
		private static readonly TimeSpan delaiConnexion = TimeSpan.FromSeconds(2);
		private static readonly TimeSpan delaiReponse = TimeSpan.FromSeconds(30);

		public CWebSocket(string in_url)
		{
			url = new Uri(in_url);
			isWebsocket = true;
			// Renewed in envoiCommande after every exchange, whether it succeeds or fails.
			requestUuid = Guid.NewGuid().ToString();
		}

		public override bool init()
		{
			try
			{
				webSocket = new ClientWebSocket();
				using CancellationTokenSource cts = new CancellationTokenSource(delaiConnexion);
				// Hors du contexte du fil UI, qui attend ici
				Task.Run(() => webSocket.ConnectAsync(url, cts.Token)).GetAwaiter().GetResult();
				// When the 2 s token fires, ConnectAsync throws and the catch reports the link as
				// down.
				statusConnecte = webSocket.State == WebSocketState.Open;
			}
			catch (Exception)
			{
				statusConnecte = false;
			}
			return statusConnecte;
		}

		public override int envoiCommande(string in_cmd, out string out_reply)
		{
			try
			{
				// Runs off the caller's context, like init, so blocking on the result does not
				// wait on that context.
				out_reply = Task.Run(() => echange(in_cmd)).GetAwaiter().GetResult();
				return 0;
			}
			catch (Exception ex)
			{
				statusConnecte = false;
				out_reply = ex.Message;
				return -1;
			}
			finally
			{
				// Chaque requête porte son propre identifiant
				requestUuid = Guid.NewGuid().ToString();
			}
		}

		private async Task<string> echange(string in_cmd)
		{
			using CancellationTokenSource cts = new CancellationTokenSource(delaiReponse);
			await webSocket.SendAsync(Encoding.UTF8.GetBytes(in_cmd), WebSocketMessageType.Text, true, cts.Token);
			using MemoryStream reponse = new MemoryStream();
			byte[] tampon = new byte[8192];
			WebSocketReceiveResult resultat;
			// A reply may span several frames. They are appended until EndOfMessage.
			do
			{
				resultat = await webSocket.ReceiveAsync(tampon, cts.Token);
				if (resultat.MessageType == WebSocketMessageType.Close)
				{
					// A close frame fails the exchange, even in the middle of a message.
					throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely);
				}
				reponse.Write(tampon, 0, resultat.Count);
			}
			while (!resultat.EndOfMessage);
			return Encoding.UTF8.GetString(reponse.ToArray());
		}

		public override void close()
		{
			webSocket?.Dispose();
			webSocket = null;
			statusConnecte = false;
		}
	}
}
