// Les actions du service et son état (options, trace, notifications, clef courante, mode proxy).
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml.Linq;

namespace CompagnonService;

public class Requete
{
	public string Action = "";
	public string AppId = "";
	public Dictionary<string, string> Param = new();
	public string P(string in_nom) => Param.TryGetValue(in_nom, out string v) ? v : "";
}

public class Reponse
{
	public int Errno;
	public string Error = "";
	public List<XElement> Corps = new();
	public static Reponse Ok(params XElement[] in_corps) => new() { Corps = in_corps.ToList() };
	public static Reponse Erreur(int in_errno, string in_texte) => new() { Errno = in_errno, Error = in_texte };
}

public class Etat
{
	public Dictionary<string, string> OptionsEnCours { get; set; } = new();
	public string FichierOptions { get; set; } = "options.json";
	public string NiveauLog { get; set; } = "none";
	public string DossierLog { get; set; } = "";
	public string TailleLog { get; set; } = "5";
	public Dictionary<string, string> ProxyHttp { get; set; } = new();
	public string DossierClefs { get; set; } = "";
	public string ClefCourante { get; set; } = "";
	public string CertCourant { get; set; } = "";
	public bool ModeProxy { get; set; }
	public string UtilisateurProxy { get; set; } = "";
	public List<string> Plugins { get; set; } = new();
	public HashSet<string> NotifsAffichees { get; set; } = new();
	public HashSet<string> NotifsLues { get; set; } = new();
	public Telechargement Telechargement { get; set; }
}

public class NotificationSeed
{
	public string numero { get; set; }
	public string titre { get; set; }
	public bool urgent { get; set; }
	public bool html { get; set; }
	public string texte { get; set; }
}

public partial class Service
{
	public int clientsConnectes;
	readonly string dossier;
	readonly object verrou = new();
	Etat etat;
	List<NotificationSeed> notifications;
	readonly Dictionary<string, Func<Requete, Reponse>> actions;

	public Service(string in_dossier)
	{
		dossier = Directory.CreateDirectory(in_dossier).FullName;
		string fichier = Path.Combine(dossier, "etat.json");
		etat = File.Exists(fichier) ? JsonSerializer.Deserialize<Etat>(File.ReadAllText(fichier)) : new Etat();
		notifications = ChargeNotifications();
		actions = new()
		{
			["global_getDraravo2Version"] = r => Reponse.Ok(new XElement("draravo2version", typeof(Service).Assembly.GetName().Version.ToString(3)),
				new XElement("ProcessArchitecture", RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant())),
			["global_getUMID"] = r => Reponse.Ok(new XElement("umid", Umid())),
			["global_tic"] = r => Reponse.Ok(new XElement("tic", DateTime.Now.ToString("s"))),
			["global_connectedClientCount"] = r => Reponse.Ok(new XElement("count", clientsConnectes)),
			["global_functionList"] = r => Reponse.Ok(actions.Keys.Select(k => new XElement("function", k)).ToArray()),
			["global_pluginList"] = r => Reponse.Ok(etat.Plugins.Select(p => new XElement("plugin", p)).ToArray()),
			["global_loadPlugin"] = ChargePlugin,
			["global_activateLog"] = ActiveLog,
			["global_exportLog"] = ExporteLog,
			["global_exportLastLog"] = ExporteDernieresLignes,
			["global_useHTTPProxy"] = r => { etat.ProxyHttp = new(r.Param); return Reponse.Ok(); },
			["option_updateOptionItem"] = r => { etat.OptionsEnCours[r.P("name")] = r.P("value"); return Reponse.Ok(); },
			["option_save"] = r => { File.WriteAllText(FichierOptions, JsonSerializer.Serialize(Options().Concat(etat.OptionsEnCours).GroupBy(o => o.Key).ToDictionary(g => g.Key, g => g.Last().Value))); etat.OptionsEnCours.Clear(); return Reponse.Ok(); },
			["option_load"] = r => Reponse.Ok(Options().Select(o => new XElement(o.Key, o.Value)).ToArray()),
			["option_setOptionFileName"] = r => { etat.FichierOptions = Path.GetFileName(r.P("param_in_optionFileName")); return Reponse.Ok(); },
			["draravo_getCertificatList"] = r => Reponse.Ok(Utilisateurs(r.P("folder")).Select(u => new XElement("listeCertificats", u)).ToArray()),
			["draravo_getKeyList"] = r => Reponse.Ok(Fichiers(r.P("folder"), "*.key").Select(k => new XElement("key", k)).ToArray()),
			["draravo_getKeyInfo"] = InfoClef,
			["draravo_IsReady"] = EstPrete,
			["draravo_initDraravo2"] = r => Existe(r.P("keyfolder"), r.P("username") + ".p12") is { } e ? e : Garde(() => etat.DossierClefs = r.P("keyfolder")),
			["draravo_selectKey"] = r => Garde(() => { etat.ClefCourante = r.P("keyName"); etat.CertCourant = r.P("certName"); }),
			["draravo_selectCert"] = r => Garde(() => etat.CertCourant = r.P("cert")),
			["draravo_getCurrentKeyName"] = r => Reponse.Ok(new XElement("keyName", etat.ClefCourante)),
			["draravo_getCurrentCert"] = r => Reponse.Ok(new XElement("cert", etat.CertCourant)),
			["notifications_notificationList"] = r => Reponse.Ok(notifications.Select(ElementNotification).ToArray()),
			["notifications_getNotification"] = r => notifications.FirstOrDefault(n => n.numero == r.P("notificationID")) is { } n
				? Reponse.Ok(ElementNotification(n).Elements().ToArray()) : NotificationInconnue(r),
			["notifications_setDisplayed"] = r => MarqueNotification(r, etat.NotifsAffichees),
			["notifications_SetRead"] = r => MarqueNotification(r, etat.NotifsLues),
			["notifications_notificationCount"] = r => Reponse.Ok(new XElement("count", notifications.Count)),
			["notifications_notificationUnreadCount"] = r => Reponse.Ok(new XElement("count", notifications.Count(n => !etat.NotifsLues.Contains(n.numero)))),
			["notifications_load"] = r => { notifications = ChargeNotifications(); return Reponse.Ok(); },
			["notifications_save"] = r => Reponse.Ok(),
			["proxy_isInProxyMode"] = r => Reponse.Ok(new XElement("proxyMode", etat.ModeProxy)),
			["proxy_activate"] = r => Existe(r.P("keyfolder"), r.P("username") + ".p12") is { } e ? e
				: Garde(() => { etat.ModeProxy = true; etat.UtilisateurProxy = r.P("username"); etat.DossierClefs = r.P("keyfolder"); }),
			["proxy_disableProxy"] = r => Garde(() => { etat.ModeProxy = false; etat.UtilisateurProxy = ""; }),
			["proxy_getAuthorisedKey"] = r => EnModeProxy() ?? Reponse.Ok(Fichiers(etat.DossierClefs, etat.UtilisateurProxy + "_*.key").Select(k => new XElement("key", k)).ToArray()),
			["proxy_getAuthorisedCert"] = r => EnModeProxy() ?? Reponse.Ok(new XElement("cert", etat.UtilisateurProxy)),
			["proxyUser_downloadUser"] = r => EnModeProxy() ?? Reponse.Ok(Utilisateurs(etat.DossierClefs).Select(ElementUtilisateur).ToArray()),
			["proxyUser_getAllUsers"] = r => EnModeProxy() ?? Reponse.Ok(Utilisateurs(etat.DossierClefs).Select(ElementUtilisateur).ToArray()),
			["proxyUser_getOneUser"] = r => EnModeProxy() ?? (Utilisateurs(etat.DossierClefs).Contains(r.P("internalID"))
				? Reponse.Ok(ElementUtilisateur(r.P("internalID")).Elements().ToArray()) : Reponse.Erreur(-21, "Utilisateur inconnu : " + r.P("internalID"))),
		};
		AjouteActionsMedia();
	}

	partial void AjouteActionsMedia();

	string FichierOptions => Path.Combine(dossier, etat.FichierOptions);

	Dictionary<string, string> Options() => File.Exists(FichierOptions)
		? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FichierOptions)) : new();

	static string Umid() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
		File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName)))[..16];

	static Reponse Garde(Action in_action) { in_action(); return Reponse.Ok(); }

	static IEnumerable<string> Fichiers(string in_dossier, string in_motif) => Directory.Exists(in_dossier)
		? Directory.GetFiles(in_dossier, in_motif).Select(Path.GetFileNameWithoutExtension).Order() : [];

	// Les utilisateurs sont les certificats <utilisateur>.p12 du dossier
	static IEnumerable<string> Utilisateurs(string in_dossier) => Fichiers(in_dossier, "*.p12");

	static XElement ElementUtilisateur(string in_nom) => new("user", new XElement("internalID", in_nom), new XElement("username", in_nom));

	static Reponse Existe(string in_dossier, string in_fichier) => File.Exists(Path.Combine(in_dossier, in_fichier)) ? null
		: Reponse.Erreur(-20, $"{in_fichier} introuvable dans {in_dossier}");

	Reponse EnModeProxy() => etat.ModeProxy ? null : Reponse.Erreur(-22, "Le service n'est pas en mode proxy");

	Reponse ChargePlugin(Requete r)
	{
		if (!Directory.Exists(r.P("pluginFolder"))) return Reponse.Erreur(-2, "Dossier des plugins introuvable : " + r.P("pluginFolder"));
		if (!etat.Plugins.Contains("ApicGetMedia")) etat.Plugins.Add("ApicGetMedia");
		return Reponse.Ok(new XElement("plugin", "ApicGetMedia"));
	}

	// Clef <utilisateur>_<année>.key du dossier
	Reponse InfoClef(Requete r)
	{
		string nom = r.P("keyname") + "_" + r.P("keyYear");
		return Existe(r.P("keyFolder"), nom + ".key") ?? Reponse.Ok(new XElement("name", r.P("keyname")), new XElement("year", r.P("keyYear")));
	}

	Reponse EstPrete(Requete r)
	{
		if (r.Param.ContainsKey("keyName")) return Fichiers(etat.DossierClefs, r.P("keyName") + "_*.key").Any() ? Reponse.Ok() : Reponse.Erreur(-20, "Clef introuvable : " + r.P("keyName"));
		return Existe(etat.DossierClefs, r.P("certName") + ".p12") ?? Reponse.Ok();
	}

	List<NotificationSeed> ChargeNotifications() => JsonSerializer.Deserialize<List<NotificationSeed>>(
		File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "notifications.json")));

	XElement ElementNotification(NotificationSeed n) => new("notification",
		new XElement("numero", n.numero),
		new XElement("text", n.html ? HttpUtility.UrlEncode(n.texte) : n.texte),
		new XElement("textDisplay", n.titre),
		new XElement("flagUrgent", n.urgent ? "true" : "false"),
		new XElement("flagNonLu", etat.NotifsLues.Contains(n.numero) ? "false" : "true"),
		new XElement("isHtml", n.html ? "true" : "false"),
		new XElement("isTexte", n.html ? "false" : "true"));

	static Reponse NotificationInconnue(Requete r) => Reponse.Erreur(-30, "Notification inconnue : " + r.P("notificationID"));

	Reponse MarqueNotification(Requete r, HashSet<string> io_ensemble)
	{
		if (!notifications.Any(n => n.numero == r.P("notificationID"))) return NotificationInconnue(r);
		io_ensemble.Add(r.P("notificationID"));
		return Reponse.Ok();
	}

	// ---- trace ----
	string FichierLog(string in_dossier = null, string in_nom = null) => Path.Combine(
		in_dossier is { Length: > 0 } ? in_dossier : etat.DossierLog is { Length: > 0 } d ? d : dossier, in_nom is { Length: > 0 } ? in_nom : "CompagnonService.log");

	Reponse ActiveLog(Requete r)
	{
		if (r.P("logFolder") != "" && !Directory.Exists(r.P("logFolder"))) return Reponse.Erreur(-3, "Dossier de trace introuvable : " + r.P("logFolder"));
		etat.NiveauLog = r.P("level");
		etat.DossierLog = r.P("logFolder");
		etat.TailleLog = r.P("maxLogSize");
		return Reponse.Ok();
	}

	void Trace(Requete r)
	{
		if (etat.NiveauLog is "none" or "") return;
		File.AppendAllText(FichierLog(), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{etat.NiveauLog}] {r.AppId} {r.Action} {string.Join(" ", r.Param.Select(p => p.Key + "=" + p.Value))}\n");
	}

	Reponse ExporteLog(Requete r)
	{
		string source = FichierLog(r.P("folderOfTheLog"), r.P("logname"));
		if (!Directory.Exists(r.P("destiFolder"))) return Reponse.Erreur(-3, "Dossier de destination introuvable : " + r.P("destiFolder"));
		DateTime debut = DateTime.Parse(r.P("beginDate"), CultureInfo.InvariantCulture), fin = DateTime.Parse(r.P("endDate"), CultureInfo.InvariantCulture);
		IEnumerable<string> lignes = (File.Exists(source) ? File.ReadAllLines(source) : [])
			.Where(l => l.Length >= 19 && DateTime.TryParse(l[..19], CultureInfo.InvariantCulture, out DateTime d) && d >= debut && d <= fin);
		File.WriteAllLines(Path.Combine(r.P("destiFolder"), Path.GetFileName(r.P("fileName"))), lignes);
		return Reponse.Ok();
	}

	Reponse ExporteDernieresLignes(Requete r)
	{
		string source = FichierLog(r.P("folderOfTheLog"), r.P("logname"));
		int.TryParse(r.P("numberOfLine"), out int nombre);
		string[] lignes = File.Exists(source) ? File.ReadAllLines(source) : [];
		return Reponse.Ok(lignes.TakeLast(nombre).Select(l => new XElement("line", l)).ToArray());
	}

	// ---- protocole ----
	Reponse Traite(Requete r)
	{
		lock (verrou)
		{
			Reponse reponse;
			try
			{
				reponse = actions.TryGetValue(r.Action, out var action) ? action(r) : Reponse.Erreur(-1, "Action non gérée : " + r.Action);
			}
			catch (Exception ex)
			{
				reponse = Reponse.Erreur(-9, ex.Message);
			}
			Trace(r);
			File.WriteAllText(Path.Combine(dossier, "etat.json"), JsonSerializer.Serialize(etat));
			return reponse;
		}
	}

	static int idReponse;

	public string TraiteXml(string in_xml)
	{
		DateTime debut = DateTime.Now;
		XElement racine = XDocument.Parse(in_xml).Root;
		Requete r = new()
		{
			Action = (string)racine.Element("action") ?? "",
			AppId = (string)racine.Element("applicationid") ?? "",
			Param = racine.Element("param")?.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value) ?? new(),
		};
		Reponse reponse = Traite(r);
		XElement xml = new("root", Meta(r, debut).Select(m => new XAttribute(m.Key, m.Value)),
			new XElement("errno", reponse.Errno), new XElement("error", reponse.Error), reponse.Corps);
		return xml.ToString(SaveOptions.DisableFormatting);
	}

	public string TraiteJson(string in_json)
	{
		DateTime debut = DateTime.Now;
		JsonNode racine = JsonNode.Parse(in_json);
		Requete r = new()
		{
			Action = (string)racine["action"] ?? "",
			AppId = (string)racine["applicationid"] ?? "",
			Param = racine["param"]?.AsObject().ToDictionary(p => p.Key, p => (string)p.Value ?? "") ?? new(),
		};
		Reponse reponse = Traite(r);
		JsonObject meta = new();
		foreach (var m in Meta(r, debut)) meta[m.Key] = m.Value;
		JsonObject json = new() { ["meta"] = meta, ["errno"] = reponse.Errno, ["error"] = reponse.Error, ["data"] = EnJson(reponse.Corps) };
		return json.ToJsonString();
	}

	static Dictionary<string, string> Meta(Requete r, DateTime in_debut) => new()
	{
		["idReply"] = Interlocked.Increment(ref idReponse).ToString(),
		["version"] = typeof(Service).Assembly.GetName().Version.ToString(3),
		["appName"] = "CompagnonService",
		["requestQuery"] = r.Action,
		["requestDateTime"] = in_debut.ToString("yyyy-MM-dd HH:mm:ss.fff"),
		["responseDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
		["treatmentTime"] = ((int)(DateTime.Now - in_debut).TotalMilliseconds).ToString(),
	};

	// Éléments de même nom répétés : un tableau JSON, que le compagnon relit en éléments répétés
	static JsonObject EnJson(IEnumerable<XElement> in_elements)
	{
		JsonObject objet = new();
		foreach (var groupe in in_elements.GroupBy(e => e.Name.LocalName))
		{
			List<JsonNode> valeurs = groupe.Select(e => e.HasElements ? (JsonNode)EnJson(e.Elements()) : JsonValue.Create(e.Value)).ToList();
			objet[groupe.Key] = valeurs.Count == 1 ? valeurs[0] : new JsonArray(valeurs.ToArray());
		}
		return objet;
	}
}
