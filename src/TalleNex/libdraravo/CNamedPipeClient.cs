using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace TalleNex.libdraravo
{
	/// <summary>
	/// Transport par le tube du service (socket Unix) : chaque requête et chaque réponse est un
	/// texte UTF-8 suivi d'un octet nul ; la connexion reste ouverte.
	/// </summary>
	public class CNamedPipeClient : CInterfaceCom
	{
		private readonly string pipePath;
		private Socket socket;
		private const int delaiConnexion = 2000;
		private const int delaiReponse = 30000;

		public CNamedPipeClient(string in_pipePath)
		{
			pipePath = in_pipePath;
		}

		public override bool init()
		{
			try
			{
				socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
				socket.ReceiveTimeout = delaiReponse;
				statusConnecte = socket.ConnectAsync(new UnixDomainSocketEndPoint(pipePath)).Wait(delaiConnexion) && socket.Connected;
			}
			catch (Exception)
			{
				statusConnecte = false;
			}
			if (!statusConnecte)
			{
				close();
			}
			return statusConnecte;
		}

		public override int envoiCommande(string in_cmd, out string out_reply)
		{
			try
			{
				socket.Send(Encoding.UTF8.GetBytes(in_cmd + "\0"));
				List<byte> reponse = new List<byte>();
				byte[] tampon = new byte[8192];
				while (true)
				{
					int lus = socket.Receive(tampon);
					if (lus == 0)
					{
						throw new SocketException((int)SocketError.ConnectionReset);
					}
					int fin = Array.IndexOf(tampon, (byte)0, 0, lus);
					reponse.AddRange(tampon[..(fin < 0 ? lus : fin)]);
					if (fin >= 0)
					{
						break;
					}
				}
				out_reply = Encoding.UTF8.GetString(reponse.ToArray());
				return 0;
			}
			catch (Exception ex)
			{
				// L'échange a échoué : les transactions suivantes rendront l'entête -999
				statusConnecte = false;
				out_reply = ex.Message;
				return -1;
			}
		}

		public override void close()
		{
			socket?.Dispose();
			socket = null;
			statusConnecte = false;
		}
	}
}
