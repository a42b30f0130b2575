using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using TalleNex.Commun;

namespace compagnonMac.libdraravo
{
    /// <summary>
    /// Une notification du service ; propriétés, car le XAML les lie.
    /// </summary>
    public class Notification
    {
        [XmlElement(ElementName = "numero")]
        public string numero { get; set; } = "";

        [XmlElement(ElementName = "text")]
        public string text { get; set; } = "";

        [XmlElement(ElementName = "textDisplay")]
        public string textDisplay { get; set; } = "";

        [XmlElement(ElementName = "flagUrgent")]
        public bool flagUrgent { get; set; }

        [XmlElement(ElementName = "flagNonLu")]
        public bool flagNonLu { get; set; }

        [XmlElement(ElementName = "isHtml")]
        public bool isHtml { get; set; }

        [XmlElement(ElementName = "isTexte")]
        public bool isTexte { get; set; }

        [XmlIgnore]
        public string fichierCacheHtml { get; set; } = "";

        /// <summary>
        /// Écrit le texte décodé dans un fichier du cache nommé d'après le numéro.
        /// </summary>
        public async Task<bool> genereFichierHtml()
        {
            string fichier = Path.Combine(CStorage.cacheDir, "notification" + numero + ".html");
            await File.WriteAllTextAsync(fichier, HttpUtility.UrlDecode(text));
            fichierCacheHtml = fichier;
            return File.Exists(fichier);
        }
    }
}
