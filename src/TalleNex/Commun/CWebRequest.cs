using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TalleNex.Commun
{
	public class CReponseHttp
	{
		public HttpResponseMessage reponse;
		public string data = "";
	}

	/// <summary>
	/// Requêtes web par CHttpClient, avec sa vérification du certificat.
	/// </summary>
	public static class CWebRequest
	{
		public static async Task<CReponseHttp> getHttpReponse(string in_url)
		{
			using CHttpClient client = new CHttpClient();
			CReponseHttp retour = new CReponseHttp();
			retour.reponse = await client.GetAsync(in_url);
			// The body is read whatever the status code, so data also holds error pages.
			retour.data = await retour.reponse.Content.ReadAsStringAsync();
			return retour;
		}

		/// <summary>
		/// Rend la HttpResponseMessage du PUT, ou le message de l'exception.
		/// </summary>
		public static Task<object> uploadStringToWebdav(string in_nom, string in_contenu)
		{
			return putWebdav(in_nom, () => new StringContent(in_contenu, Encoding.UTF8));
		}

		public static Task<object> uploadFileToWebdav(string in_nom, string in_chemin)
		{
			return putWebdav(in_nom, () => new ByteArrayContent(File.ReadAllBytes(in_chemin)));
		}

		/// <summary>
		/// in_contenu is called inside the try, so a file read error is returned as its message
		/// instead of being thrown.
		/// </summary>
		private static async Task<object> putWebdav(string in_nom, Func<HttpContent> in_contenu)
		{
			try
			{
				using CHttpClient client = new CHttpClient();
				// A non-2xx status does not throw; it comes back as the HttpResponseMessage.
				return await client.PutAsync(appInfo.baseUrl + "/webdav/" + in_nom, in_contenu());
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}
	}
}
