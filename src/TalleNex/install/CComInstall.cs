/*
 * Wraps two calls to a short-code web service. Each call builds a query URL, gets the HTTP
 * response through CWebRequest.getHttpReponse, deserializes the XML body into CXmlSendShortCode
 * and Base64-decodes its stringToDisplay. Neither method throws to its caller. A non-success
 * status returns errno set to the HTTP status code, and any exception returns errno -1 with the
 * exception message, so callers tell outcomes apart by errno.
 */
using TalleNex.Commun;
using compagnonMac.libdraravo;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace TalleNex.install
{
	internal static class CComInstall
	{
		public static async Task<CXmlSendShortCode> sendShortCode(string in_mediaId, bool in_send)
		{
			try
			{
				// The boolean is sent as a query value: true gives send=1, false gives send=0.
				var send = in_send ? "1" : "0";
				string url = $"https://shortcode.example/sendShortCode.php?mediaid={in_mediaId}&send={send}";

				CReponseHttp? reponse;
				// If the response is null, the next line throws NullReferenceException, which the
				// catch turns into errno -1.
				reponse = await CWebRequest.getHttpReponse(url);


				if (reponse.reponse.IsSuccessStatusCode)
				{
					XDocument document = XDocument.Parse(reponse.data);

					// Parse XML into C# class instance
					XmlReader reader = document.CreateReader();
					XmlSerializer serializer = new XmlSerializer(typeof(CXmlSendShortCode));
					// "as" yields null when the result is not a CXmlSendShortCode, so the decode
					// below would throw and end in the errno -1 branch.
					CXmlSendShortCode instance = serializer.Deserialize(reader) as CXmlSendShortCode;
					reader.Close();

					// Only the success path decodes. The error results below carry plain text
					// taken from the reason phrase or the exception.
					string decoded = CStringManipulation.Base64Decode(instance.stringToDisplay);

					instance.stringToDisplay = decoded;

					return instance;
				}
				else
				{
					// The HTTP status becomes errno, for example 404 gives errno 404 with the text
					// "Not Found".
					CXmlSendShortCode sendShortCode = new CXmlSendShortCode
					{
						errno = (int)reponse.reponse.StatusCode,
						stringToDisplay = reponse.reponse.ReasonPhrase
					};
					return sendShortCode;
				}
			}
			catch (Exception e)
			{
				// -1 separates exceptions, such as network, XML parse or Base64 errors, from HTTP
				// status codes.
				CXmlSendShortCode sendShortCode = new CXmlSendShortCode
				{
					errno = -1,
					stringToDisplay = e.Message
				};
				return sendShortCode;
			}
		}

		/// <summary>
		/// Same request, parse and decode flow as sendShortCode, with the short code passed as a
		/// query parameter.
		/// </summary>
		public static async Task<CXmlSendShortCode> getLongCode( string in_mediaId, string in_codeCourt )
		{
			string url = $"https://shortcode.example/getLongCode.php?mediaid={in_mediaId}&shortCode={in_codeCourt}";

			try
			{
				CReponseHttp? reponse = await CWebRequest.getHttpReponse(url);
				if (reponse.reponse.IsSuccessStatusCode)
				{
					XDocument document = XDocument.Parse(reponse.data);

					// Parse XML into C# class instance
					XmlReader reader = document.CreateReader();
					XmlSerializer serializer = new XmlSerializer(typeof(CXmlSendShortCode));
					CXmlSendShortCode instance = serializer.Deserialize(reader) as CXmlSendShortCode;
					reader.Close();

					string decoded = CStringManipulation.Base64Decode(instance.stringToDisplay);

					instance.stringToDisplay = decoded;

					return instance;
				}
				else
				{
					CXmlSendShortCode sendShortCode = new CXmlSendShortCode
					{
						errno = (int)reponse.reponse.StatusCode,
						stringToDisplay = reponse.reponse.ReasonPhrase
					};
					return sendShortCode;
				}

			}
			catch( Exception e )
			{
				CXmlSendShortCode sendShortCode = new CXmlSendShortCode
				{
					errno = -1,
					stringToDisplay = e.Message
				};
				return sendShortCode;
			}
		}


	}
}
