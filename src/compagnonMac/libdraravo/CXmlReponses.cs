using System.Collections.Generic;
using System.Xml.Serialization;

namespace compagnonMac.libdraravo
{
    /// <summary>
    /// Réponses du service lues par CComLibDraravo.fctGenerique : l'entête y est recopiée après
    /// lecture, les éléments portent le nom des membres.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class ackNonQuery
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    /// <summary>
    /// Only the header is read from these answers. XmlSerializer skips any other elements without
    /// failing.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class CXmlInfoPlugin
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CListeCertificats
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        /// <summary>
        /// With XmlElement on a list, each repeated &lt;listeCertificats&gt; element becomes one
        /// string, with no wrapper element. If there are none, the list is empty.
        /// </summary>
        [XmlElement(ElementName = "listeCertificats")]
        public List<string> listeCertificats { get; set; } = new List<string>();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlPostInstallUrl
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        [XmlElement(ElementName = "url")]
        public string url { get; set; } = "";
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlkeyDownloadInfo
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        [XmlElement(ElementName = "state")]
        public string state { get; set; } = "";

        [XmlElement(ElementName = "stateAsString")]
        public string stateAsString { get; set; } = "";

        /// <summary>
        /// A missing numberOfBloc or currentBloc leaves 0.
        /// </summary>
        [XmlElement(ElementName = "numberOfBloc")]
        public int numberOfBloc { get; set; }

        [XmlElement(ElementName = "currentBloc")]
        public int currentBloc { get; set; }
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlNotificationList
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        /// <summary>
        /// Repeated &lt;notification&gt; elements sit directly under root. If there are none, the
        /// list stays empty.
        /// </summary>
        [XmlElement(ElementName = "notification")]
        public List<Notification> notification { get; set; } = new List<Notification>();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlNotificationCount
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        [XmlElement(ElementName = "count")]
        public int count { get; set; }
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlNotificationLoadSave
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    /// <summary>
    /// Ce que le service dit d'une clef : son nom et son année ; errno 0 quand elle est trouvée.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class CXmlKeyInfo
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        [XmlElement(ElementName = "name")]
        public string name { get; set; } = "";

        [XmlElement(ElementName = "year")]
        public string year { get; set; } = "";
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlOptions
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();

        [XmlElement(ElementName = "proxyURL")]
        public string proxyURL { get; set; } = "";

        [XmlElement(ElementName = "proxyPort")]
        public string proxyPort { get; set; } = "";

        [XmlElement(ElementName = "username")]
        public string username { get; set; } = "";

        [XmlElement(ElementName = "password")]
        public string password { get; set; } = "";

        [XmlElement(ElementName = "logLevel")]
        public string logLevel { get; set; } = "";

        [XmlElement(ElementName = "logFolder")]
        public string logFolder { get; set; } = "";

        // Textes "True"/"False" enregistrés par CTaskDraravo.updateOption
        [XmlElement(ElementName = "useProxy")]
        public string texteUseProxy { get; set; } = "";

        [XmlElement(ElementName = "useSystemProxy")]
        public string texteUseSystemProxy { get; set; } = "";

        public bool useProxy()
        {
            // TryParse ignores case and surrounding spaces. "true" or "TRUE" gives true, while "",
            // "yes" and "1" give false.
            return bool.TryParse(texteUseProxy, out bool res) && res;
        }

        public bool useSystemProxy()
        {
            return bool.TryParse(texteUseSystemProxy, out bool res) && res;
        }

        // La trace est active dès qu'un niveau autre que "none" est enregistré
        public bool isActive()
        {
            return !string.IsNullOrEmpty(logLevel) && logLevel != "none";
        }
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlInfoFunctions
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlApicNotification
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlProxyMode
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlProxyDownloadUser
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlProxyGetOneUser
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlProxyGetAllUsers
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CListeCles
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CSelectedKey
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CSelectedCert
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CConnexionsActives
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CXmlLogExport
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    [XmlRoot(ElementName = "root")]
    public class CPingService
    {
        public CXmlEntete entete { get; set; } = new CXmlEntete();
    }

    /// <summary>
    /// Réponse XML du serveur des codes courts.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class CXmlSendShortCode
    {
        /// <summary>
        /// Unlike the service replies, errno sits directly under root, with no entete.
        /// </summary>
        [XmlElement(ElementName = "errno")]
        public int errno { get; set; }

        [XmlElement(ElementName = "stringToDisplay")]
        public string stringToDisplay { get; set; } = "";
    }

    public static class CConstanteErreur
    {
        /// <summary>
        /// The errno value for success, as checked by CInfoClef.
        /// </summary>
        public const int eRetour_ok = 0;
    }
}
