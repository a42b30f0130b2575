/*
 * Sends requests to a local service and turns its replies into typed objects. The constructor
 * picks a transport and calls init on it: either a WebSocket on localhost that exchanges JSON or a
 * named pipe that exchanges XML. fctGenerique and genericFonction go through
 * transactionAvecLibDraravo. That method checks the connection, has envoiJson or envoiXml build
 * and send the command under a shared mutex, reshapes the reply into a root XML document, and
 * deserialises a header plus the requested type. fctGenerique then attaches the header to the
 * result so callers can test Errno.
 */
using compagnonMac;
using compagnonMac.libdraravo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalleNex.libdraravo
{
	public class CComLibDraravo
	{
		public static string nomPipe = "apicPipe";

		/// <summary>
		/// Transport chosen once in the constructor; its isWebsocket picks the JSON or XML path and
		/// its statusConnecte gates every transaction.
		/// </summary>
		private CInterfaceCom commPipe;
		/// <summary>
		/// Lets only one command be sent and answered at a time across threads; each send waits at
		/// most 5 s to acquire it.
		/// </summary>
		private Mutex mutexComm = new Mutex();

		public CXmlInfoFunctions listeFunction;

		private string keyfolderV1 = "";
		private string keyfolderV2 = "";
		private string appId = "";
		public string resPipe = "Pipe non initialisé";
		private void trace(string in_action, string in_texteLog)
		{
		}

		public CComLibDraravo(string in_appid, string in_keyFolderv2, string in_keyFolderv1, bool in_webSocket = false)
		{
			appId = in_appid;

			keyfolderV2 = in_keyFolderv2;
			keyfolderV1 = in_keyFolderv1;
			
			bool forceTmp = true;

			if (Environment.UserName == "root") { forceTmp = true; }

			string tempPath = forceTmp ? "/tmp" : Path.GetTempPath();

			// With forceTmp set, the pipe lives at /tmp joined with nomPipe.
			string pipePath = Path.Combine(tempPath, nomPipe);

			if (in_webSocket)
			{
				commPipe = new CWebSocket("ws://127.0.0.1:1998/");
			}
			else
			{
				commPipe = new CNamedPipeClient(pipePath);
			}

			// Whatever statusConnecte holds after init decides whether later transactions send
			// anything or return Errno -999 at once.
			commPipe.init();
		}

		internal string genericFonction(string in_ordre, Dictionary<string, string> in_param = null)
		{
			CXmlEntete entete;
			// The header is dropped; callers only get the deserialised string or null.
			return transactionAvecLibDraravo<string>(in_ordre, out entete, in_param);
		}

		public bool statusConnecte()
		{
			return commPipe == null ? false : commPipe.statusConnecte;
		}

		/// <summary>
		/// Copies the transaction header into the first property of type CXmlEntete on the result,
		/// which is how entete is filled even for ackNonQuery, whose body is never deserialised.
		/// Any exception, including one raised while setting that property, yields default(T).
		/// </summary>
		public T fctGenerique<T>(string in_fonction, Dictionary<string, string> in_dicParam = null)
		{
			try
			{
				T retour;
				CXmlEntete entete;
				retour = transactionAvecLibDraravo<T>(in_fonction, out entete, in_dicParam);
				Type type = typeof(T);

				System.Reflection.PropertyInfo[] properties = type.GetProperties();

				foreach (var property in properties)
				{
					if (property.PropertyType == typeof(CXmlEntete))
					{
						property.SetValue(retour, entete);
						break;
					}
				}
				return retour;
			}
			catch (Exception exc)
			{
				return default(T);
			}
		}

		public bool modeProxy(bool in_enable, string in_ipProxy = "", int in_portProxy = 0, string in_user = "", string in_pwd = "")
		{
			return true;
		}

		public void logErreur(Exception in_exception)
		{
		}

		/// <summary>
		/// Sends one request and deserialises the reply into T. Errors never throw: they land in
		/// out_entete. A disconnected or failed call returns a new T with default fields, or null
		/// for a string.
		/// </summary>
		private T transactionAvecLibDraravo<T>(string in_action, out CXmlEntete out_entete, Dictionary<string, string> in_listeParam = null)
		{
			string reply = "NoAnswer";
			XmlReader Xmlreader_enTete = null;
			XmlReader Xmlreader_body = null;
			out_entete = new CXmlEntete();

			if (!commPipe.statusConnecte)
			{
				out_entete.Error = "La communication avec le service est impossible";
				out_entete.Errno = -999;
				return typeof(T) == typeof(string) ? default(T) : (T)Activator.CreateInstance(typeof(T));
			}

			try
			{
				int retour = -1;

				if (commPipe.isWebsocket)
				{
					retour = envoiJson(in_action, out reply, in_listeParam);

					// The JSON reply is converted to XML under Root, its data wrappers are removed
					// and Root becomes root, so both transports give the serializers the same root
					// shape.
					XmlDocument doc = JsonConvert.DeserializeXmlNode(reply, "Root");
					string xmlmodifie = doc.InnerXml.Replace("<data>", "").Replace("</data>", "").Replace("Root", "root");
					XDocument xDoc = XDocument.Parse(xmlmodifie);
					if (doc != null)
					{
						try
						{
							Xmlreader_enTete = xDoc.CreateReader();
							// The JSON header keeps its metadata under enteteMeta; here it is
							// flattened into a CXmlEntete so callers see one header type.
							XmlSerializer xmlSerializer_enTete = new XmlSerializer(typeof(CXmlEnteteJson));
							var deserialise_enTete = xmlSerializer_enTete.Deserialize(Xmlreader_enTete) as CXmlEnteteJson;
							Xmlreader_enTete.Close();
							Xmlreader_enTete = null;
							out_entete = new CXmlEntete
							{
								Errno = deserialise_enTete.Errno,
								Error = deserialise_enTete.Error,
								AppName = deserialise_enTete.enteteMeta.AppName,
								Version = deserialise_enTete.enteteMeta.Version,
								RequestQuery = deserialise_enTete.enteteMeta.RequestQuery,
								IdReply = deserialise_enTete.enteteMeta.IdReply,
								RequestDateTime = deserialise_enTete.enteteMeta.RequestDateTime,
								ResponseDateTime = deserialise_enTete.enteteMeta.ResponseDateTime,
								TreatmentTime = deserialise_enTete.enteteMeta.TreatmentTime
							};

							// ackNonQuery has no body to read: the raw reply is kept in
							// out_entete.body and a new ackNonQuery is returned at the end.
							if (typeof(T) != typeof(ackNonQuery))
							{
								try
								{
									Xmlreader_body = xDoc.CreateReader();
									XmlSerializer xmlSerializer_body = new XmlSerializer(typeof(T));
									var deserialise = xmlSerializer_body.Deserialize(Xmlreader_body);
									Xmlreader_body.Close();
									Xmlreader_body = null;
									return (T)deserialise;
								}
								catch (TypeInitializationException exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
								catch (XmlException exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
								catch (Exception  exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
							}
							out_entete.body = reply;
						}
						catch (Exception exc)
						{
							out_entete = new CXmlEntete();
							out_entete.Error = exc.Message;
						}
					}
				}
				else
				{
					retour = envoiXml(in_action, out reply, in_listeParam);

					// An empty reply skips parsing and keeps the header created at the start, so
					// the caller gets a fresh T.
					if (reply != string.Empty)
					{
						XDocument doc = XDocument.Parse(reply);
						if (doc != null)
						{
							try
							{
								Xmlreader_enTete = doc.CreateReader();
								XmlSerializer xmlSerializer_enTete = new XmlSerializer(typeof(CXmlEntete));
								// Header and body are each deserialised from the whole document
								// through a separate reader.
								out_entete = xmlSerializer_enTete.Deserialize(Xmlreader_enTete) as CXmlEntete;
								Xmlreader_enTete.Close();
								Xmlreader_enTete = null;
							}
							catch (Exception exc)
							{
								out_entete = new CXmlEntete();
								out_entete.Error = exc.Message;
							}
							if (typeof(T) != typeof(ackNonQuery))
							{
								try
								{
									Xmlreader_body = doc.CreateReader();
									XmlSerializer xmlSerializer_body = new XmlSerializer(typeof(T));
									var deserialise = xmlSerializer_body.Deserialize(Xmlreader_body);
									Xmlreader_body.Close();
									Xmlreader_body = null;
									return (T)deserialise;
								}
								catch (TypeInitializationException exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
								catch (XmlException exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
								catch (Exception exc)
								{
									out_entete.Error = exc.Message;
									return default(T);
								}
							}
							out_entete.body = reply;
						}
						else
						{
							out_entete = new CXmlEntete();
							out_entete.Errno = retour;
							out_entete.Error = "Réponse vide";
						}
					}
				}
			}
			catch (Exception exc)
			{
				// Parse failures end up here; for example the Mutex timeout text is not XML, so
				// the caller sees Errno -1 with the parser's message.
				out_entete = new CXmlEntete();
				out_entete.Errno = -1;
				out_entete.Error = exc.Message;
			}
			finally
			{
				// Closes a reader left open when an exception skipped its Close; readers that
				// closed normally were set to null.
				if (Xmlreader_enTete != null)
				{
					Xmlreader_enTete.Close();
				}
				if (Xmlreader_body != null)
				{
					Xmlreader_body.Close();
				}
			}

			// Reached for ackNonQuery, on empty replies and after any caught exception, so callers
			// always get a non-null object here, but for a string (no parameterless constructor).
			return typeof(T) == typeof(string) ? default(T) : (T)Activator.CreateInstance(typeof(T));
		}
		/// <summary>
		/// A null value gives a self-closing tag; other values are escaped, so a&lt;b becomes
		/// a&amp;lt;b, while the tag name is written as given.
		/// </summary>
		private string baliseXml(string in_nomBalise, string in_valeur = null)
		{
			string retour;
			if (in_valeur == null)
			{
				retour = "\t<" + in_nomBalise + "/>" + "\r\n";
			}
			else
			{
				retour = "\t<" + in_nomBalise + ">" + SecurityElement.Escape(in_valeur) + "</" + in_nomBalise + ">" + "\r\n";
			}

			return retour;
		}
		/// <summary>
		/// A null dictionary gives &lt;param/&gt; and an empty one gives an empty param pair. Keys
		/// become element names without escaping, so they must be valid XML names.
		/// </summary>
		private string baliseParamXml(Dictionary<string, string> in_listeParam)
		{
			string retour = string.Empty;
			if (in_listeParam != null)
			{
				retour = "\t<param>" + "\r\n";
				foreach (KeyValuePair<string, string> parametre in in_listeParam)
				{
					retour += "\t\t<" + parametre.Key + ">" + SecurityElement.Escape(parametre.Value) + "</" + parametre.Key + ">" + "\r\n";
				}
				retour += "\t</param>" + "\r\n";
			}
			else
			{
				retour = "\t<param/>" + "\r\n";
			}
			return retour;
		}
		private int envoiXml(string in_action, out string out_reply, Dictionary<string, string> in_listeParam = null)
		{
			// On timeout nothing is sent: -100 is returned and the reply is the text Mutex
			// timeout.
			if (mutexComm.WaitOne(5000))
			{
				string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone =\"yes\" ?>\r\n" +
					"<root>\r\n" +
					baliseXml("action", in_action) +
					baliseXml("applicationid", appId) +
					baliseParamXml(in_listeParam) +
					"</root>\r\n";

				out_reply = "DLL DELETED " + cmd;
				
				int retour = 0;
				
				retour = commPipe.envoiCommande(cmd, out out_reply);

				mutexComm.ReleaseMutex();
				return retour;
			}
			else
			{
				out_reply = "Mutex timeout";
				return -100;
			}
				
		}
		private int envoiJson(string in_action, out string out_reply, Dictionary<string, string> in_listeParam = null)
		{
			if (mutexComm.WaitOne(5000))
			{
				string jsonCmd = "";


				if (in_listeParam!=null)
				{
					// Values pass through JsonConvert.ToString, which quotes and escapes them, and
					// a null value becomes an empty string. Keys, appId and the action are
					// inserted as given, e.g. {"applicationid":"A","action":"B","queryRequestID":
					// "U","param":{"k":"v"}}.
					jsonCmd = "\"param\":{" + string.Join(",", in_listeParam.Select(p => $"\"{p.Key}\":{JsonConvert.ToString(p.Value ?? "")}")) + "}";
				}
				else
				{
					jsonCmd = "\"param\":{}";
				}
	
				// Each JSON command carries the transport's current requestUuid as queryRequestID.
				string cmd = "{" +
					"\"applicationid\":\"" + appId + "\"," +
					"\"action\":\"" + in_action + "\"," +
					"\"queryRequestID\": \"" + commPipe.requestUuid + "\"," +
					 jsonCmd + "}";

				out_reply = "DLL DELETED " + cmd;

				int retour = 0;

				retour = commPipe.envoiCommande(cmd, out out_reply);

				mutexComm.ReleaseMutex();
				return retour;
			}
			else
			{
				out_reply = "Mutex timeout";
				return -100;
			}

		}
	}



	/// <summary>
	/// CComLibDraravo calls init once and reads statusConnecte before each request. It sends
	/// through envoiCommande, which returns a code and the reply, reads requestUuid for JSON
	/// commands, and checks isWebsocket to choose the message format.
	/// </summary>
	public abstract class CInterfaceCom
	{
		public bool statusConnecte = false;
		public string requestUuid = "";
		public abstract bool init();
		public abstract int envoiCommande(string in_cmd, out string out_reply);
		public abstract void close();

		public bool isWebsocket = false;
	}
}
