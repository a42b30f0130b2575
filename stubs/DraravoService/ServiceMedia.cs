// Le plugin ApicGetMedia : téléchargement des clefs d'un média (lien d'installation).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace CompagnonService;

public class Telechargement
{
	public string MediaId { get; set; } = "";
	public string Etat { get; set; } = "";
	public int Bloc { get; set; }
	public string DossierV1 { get; set; } = "";
	public string DossierV2 { get; set; } = "";
}

public partial class Service
{
	const int nombreBlocs = 2;

	partial void AjouteActionsMedia()
	{
		actions["plugin_ApicGetMedia_downloadKey"] = r => Plugin() ?? DemandeTelechargement(r);
		actions["plugin_ApicGetMedia_setInstallCode"] = r => Plugin() ?? Travail() ?? CodeInstallation(r);
		actions["plugin_ApicGetMedia_getDownloadKeyInfo"] = r => Plugin() ?? Travail() ?? Avance();
		actions["plugin_ApicGetMedia_getPostInstallURL"] = r => Plugin() ?? Travail()
			?? Reponse.Ok(new XElement("url", "https://www.service.example/questionnaire?media=" + etat.Telechargement.MediaId));
		actions["plugin_ApicGetMedia_cancelDemat"] = r => Plugin() ?? Travail() ?? Garde(() => etat.Telechargement = null);
	}

	// Les médias, lus une fois dans le fichier partagé avec le serveur des codes courts
	static readonly List<JsonObject> medias = JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "medias.json")));

	static JsonObject Media(string in_id) => medias.FirstOrDefault(m => (string)m["mediaid"] == in_id);

	Reponse Plugin() => etat.Plugins.Contains("ApicGetMedia") ? null : Reponse.Erreur(-2, "Plugin ApicGetMedia non chargé");

	Reponse Travail() => etat.Telechargement != null ? null : Reponse.Erreur(-42, "Aucun téléchargement en cours");

	// Un OTP faux laisse le travail dans l'état InvalideDLOTP
	Reponse DemandeTelechargement(Requete r)
	{
		JsonObject media = Media(r.P("mediaID"));
		if (media == null) return Reponse.Erreur(-40, "Média inconnu : " + r.P("mediaID"));
		etat.Telechargement = new Telechargement
		{
			MediaId = r.P("mediaID"),
			Etat = (string)media["otp"] == r.P("otpInstall") ? "WaitForOTP" : "InvalideDLOTP",
			DossierV1 = r.P("keyFolderV1"),
			DossierV2 = r.P("keyFolderV2"),
		};
		return Reponse.Ok();
	}

	Reponse CodeInstallation(Requete r)
	{
		if ((string)Media(etat.Telechargement.MediaId)["codeLong"] != r.P("installCode")) return Reponse.Erreur(-41, "Code d'installation refusé");
		if (etat.Telechargement.Etat == "WaitForOTP") etat.Telechargement.Etat = "requestSentWaiting";
		return Reponse.Ok();
	}

	// Chaque lecture avance le travail ; à la fin, certificat et clef de l'année écrits en V2 et V1
	Reponse Avance()
	{
		Telechargement t = etat.Telechargement;
		Reponse reponse = Reponse.Ok(new XElement("state", t.Etat), new XElement("stateAsString", t.Etat == "Downloading" ? $"Téléchargement {t.Bloc}/{nombreBlocs}" : t.Etat),
			new XElement("numberOfBloc", t.Etat == "Downloading" ? nombreBlocs : 0), new XElement("currentBloc", t.Bloc));
		switch (t.Etat)
		{
			case "requestSentWaiting":
				t.Etat = "Downloading";
				t.Bloc = 1;
				break;
			case "Downloading" when t.Bloc < nombreBlocs:
				t.Bloc++;
				break;
			case "Downloading":
				JsonObject media = Media(t.MediaId);
				string utilisateur = (string)media["utilisateur"];
				int annee = DateTime.Now.Year + (int)media["decalageAnnee"];
				foreach (string dossierClefs in new[] { t.DossierV2, t.DossierV1 }.Where(d => d != ""))
				{
					Directory.CreateDirectory(dossierClefs);
					File.WriteAllText(Path.Combine(dossierClefs, utilisateur + ".p12"), $"certificat de {utilisateur}");
					File.WriteAllText(Path.Combine(dossierClefs, $"{utilisateur}_{annee}.key"), $"clef {annee} de {utilisateur}");
				}
				t.Etat = "EndOfWork";
				break;
		}
		return reponse;
	}
}
