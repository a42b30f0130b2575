/*
 * Parses an incoming URL, keeps its query parameters in a static dictionary, and treats the URL's
 * host as a command name that decides which request to build. CDecodeUrl.init fills url,
 * urlValide, methode and dicParam. StartFromUrl methods then read those static fields through
 * getParamValue, so init must run before them. The install, installauth and sendmessage hosts fill
 * a CInstall or CMessageFromUrl and publish it through WeakReferenceMessenger.Default to
 * recipients registered for that type. When in_qrcode is true nothing is dispatched, and only the
 * parse result is returned.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace TalleNex.Commun
{
    /// <summary>
    /// Carries an install request as a message: a mediaId, otp and annee trio for the current year,
    /// plus a second trio for the following year held until startInstallAnneeSuivante swaps it in.
    /// </summary>
    public class CInstall
    {
        public bool canStart = false;
        /// <summary>
        /// In both startInstall overloads this is true only when mediaId and otp are both
        /// non-empty; startInstallAuth sets it true regardless. It differs from
        /// CDecodeUrl.urlValide, which only means the URL parsed.
        /// </summary>
        public bool urlValide = false;
        public bool isHandled = false;
        /// <summary>
        /// setAnneeSuivante sets this to true, and the three-argument startInstall resets it to
        /// false.
        /// </summary>
        public bool installAnneeSuiv = false;
        public string urlString = "";
        public string urlQuestionnaire = "";
        public string mediaId = "";
        public string otp = "";
        public string annee = "";
        public bool qrcode=false;
        public bool auth = false;
        public string mediaId2 = "";
        public string otp2 = "";
        public string annee2 = "";
        public CInstall()
        {
           
        }
    }
    /// <summary>
    /// Message request built by StartFromUrl.sendMessage; sendMessageFromUrl repeats that method's
    /// return value.
    /// </summary>
    public class CMessageFromUrl
    {
        public bool sendMessageFromUrl = false;
        public bool isHandled = false;
        public string to = "";
        public string sujet = "";
        public string data = "";
        public List<string> listePj = new List<string>();
        public CMessageFromUrl() { }
    }
    public class CIntentAttached
    {
        /// <summary>
        /// Stays false from the constructor until StartFromUrl.intentAttached sets it.
        /// </summary>
        public  bool isAttached = false;
        public string pathAttached= "";
        public CIntentAttached(string in_pathAttached)
        {
            this.pathAttached = in_pathAttached;
        }
    }
    public static class CDecodeUrl
    {
        /// <summary>
        /// Holds the last string passed to init, kept even when parsing fails.
        /// </summary>
        public  static string url = "";
        public static bool urlValide = false; 
        
        /// <summary>
        /// Lookups use the default ordinal comparer, so they are case-sensitive: a URL key written
        /// "MediaId" is not found by getParamValue("mediaid"). It is cleared only after UriBuilder
        /// accepts the new URL.
        /// </summary>
        private static Dictionary<string, string> dicParam = new Dictionary<string, string>();
        /// <summary>
        /// Holds the URL host, used as the command name, and is reset to "" at the start of each
        /// init call.
        /// </summary>
        public static string methode = "";

        public const string hostUrlSendMessage = "sendmessage";
        public const string hostUrlInstallCle = "install";
        public const string hostUrlInstallCleAuth= "installauth";
        /// <summary>
        /// Matched exactly like hostUrlInstallCle and dispatched to the same install path.
        /// </summary>
        public const string hostUrlInstallCleOld = "dlkey.php";
        public static bool init(string in_url, bool in_qrcode = false)
        {
            url = in_url;
            urlValide = false;
            methode = "";
            try
            {
                // UriBuilder throws for a string it cannot parse, and the empty catch then leaves
                // urlValide false and methode "".
                System.UriBuilder builder = new System.UriBuilder(in_url);
               // ParseQueryString decodes escapes and merges repeated keys into one
               // comma-separated value, and iterating the result yields keys rather than pairs.
               System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);

                dicParam.Clear();
                foreach (var item in query)
                {
                    string keyTmp = item.ToString();
                    // Dictionary.Add throws on a duplicate key, but the keys arrive already merged
                    // by ParseQueryString.
                    dicParam.Add(keyTmp, query[keyTmp]);
                }
               methode = builder.Host;
                // True means only that the URL parsed, not that any expected parameter is present.
                urlValide = true;
            }
            catch (Exception)
            {
            }

            if (!in_qrcode)
            {
                // After a parse failure methode is empty, so nothing is dispatched.
                switch (methode)
                {
                    case hostUrlInstallCle:
                    case hostUrlInstallCleOld:
                        // A fresh StartFromUrl per request keeps each published CInstall separate
                        // from earlier ones.
                        StartFromUrl startFromUrl = new  StartFromUrl();
                        if (startFromUrl.startInstall(in_url, in_qrcode))
                        {
                            WeakReferenceMessenger.Default.Send(startFromUrl.install);
                        }
                        break;
                     case hostUrlSendMessage:
                        StartFromUrl startFromUrlMessage = new StartFromUrl();
                        // The message is published only when to, subject and data all come out
                        // non-empty.
                        if(startFromUrlMessage.sendMessage())
                        {
                            WeakReferenceMessenger.Default.Send(startFromUrlMessage.messageFromUrl);

                        }
                        break;  
                    case hostUrlInstallCleAuth:
                        StartFromUrl startFromUrlAuth = new StartFromUrl();
                        // The return value is ignored and the install is published
                        // unconditionally; urlValide is already true whenever methode matched.
                        startFromUrlAuth.startInstallAuth();
                        WeakReferenceMessenger.Default.Send(startFromUrlAuth.install);
                        break;
                }
            }
            
           
            return urlValide;
        }
        
        /// <summary>
        /// Returns "" both for an absent key and for a key given with an empty value, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static string getParamValue(string in_nomParam)
        {
            string valeur;
            if (dicParam.TryGetValue(in_nomParam, out valeur))
            {
                return valeur;
            }
            else
            {
                return string.Empty;
            }
        }
    }
    /// <summary>
    /// Builds one request, either from CDecodeUrl's static state or from explicit arguments, and
    /// owns one CInstall, one CMessageFromUrl and one CIntentAttached per instance.
    /// </summary>
    public class StartFromUrl
    {
        public CInstall install = new CInstall();
        public CMessageFromUrl messageFromUrl = new CMessageFromUrl();
        public CIntentAttached attached = new CIntentAttached("");
        /// <summary>
        /// Returns true whenever the last URL parsed, even with parameters missing, so callers must
        /// check install.urlValide. Example: "?mediaid=12" returns true with urlValide false
        /// because otp is "". Unlike the other overload, this one leaves qrcode and
        /// installAnneeSuiv as they were.
        /// </summary>
        public bool startInstall(string in_url=null,bool in_qrcode=false)
        {
            bool retour = false;
            if (CDecodeUrl.urlValide)
            {
                install.canStart = true;
                install.isHandled = false;
                install.urlQuestionnaire = "";
                install.urlString = CDecodeUrl.url;
                install.mediaId = CDecodeUrl.getParamValue("mediaid");
                install.otp = CDecodeUrl.getParamValue("otp");
                string anneeBase64Encoded = CDecodeUrl.getParamValue("yearinmedia");
                // An absent yearinmedia leaves annee "" without calling
                // CStringManipulation.Base64Decode.
                if (anneeBase64Encoded == string.Empty)
                {
                    install.annee = "";
                }
                else
                {
                    install.annee = CStringManipulation.Base64Decode(anneeBase64Encoded);
                }
                install.urlValide = (install.mediaId != string.Empty) && (install.otp != string.Empty);
                retour = true;
            }
            return retour;
        }
        /// <summary>
        /// Ignores CDecodeUrl entirely and always returns true. It clears installAnneeSuiv, so any
        /// pending following-year trio is no longer flagged.
        /// </summary>
        public bool startInstall( string in_annee, string in_mediaId, string in_otp)
        {
            bool retour = false;
            install.annee = in_annee;
            install.canStart = true;
            install.isHandled = false;
            install.urlQuestionnaire = "";
            install.urlString = "";
            install.mediaId =  in_mediaId;
            install.otp = in_otp;
            install.qrcode = false;
            install.urlValide = (install.mediaId != string.Empty) && (install.otp != string.Empty);
            install.installAnneeSuiv = false;
            retour = true;
            return retour;
        }
        /// <summary>
        /// Reads annee from the "annee" parameter as it stands, with no Base64Decode call. It
        /// empties mediaId, leaves otp untouched and marks the install valid without checking any
        /// parameter.
        /// </summary>
        public bool startInstallAuth()
        {
            bool retour = false;
            if (CDecodeUrl.urlValide)
            {
                install.canStart = true;
                install.isHandled = false;
                install.urlQuestionnaire = "";
                install.auth = true;
                install.annee = CDecodeUrl.getParamValue("annee");
                install.urlString = CDecodeUrl.url;
                install.mediaId = "";
                install.urlValide = true;
                retour = true;
            }
            return retour;
        }
        /// <summary>
        /// Only stores the following-year trio; nothing starts until startInstallAnneeSuivante is
        /// called.
        /// </summary>
        public void setAnneeSuivante(string in_anneeSuivante, string in_mediaIdAnneeSuivant, string in_otpAnneeSuivant)
        {
            install.annee2 = in_anneeSuivante;
            install.mediaId2 = in_mediaIdAnneeSuivant;
            install.otp2 = in_otpAnneeSuivant;
            install.installAnneeSuiv = true;
        }
        internal void startInstallAnneeSuivante()
        {
            // The current trio is overwritten with the stored one; annee2, mediaId2 and otp2 keep
            // their values.
            this.startInstall(install.annee2, install.mediaId2, install.otp2);
        }
        /// <summary>
        /// Does not check CDecodeUrl.urlValide and relies on init having parsed the URL. subject
        /// and data are passed to Base64Decode even when absent, as "".
        /// </summary>
        public bool sendMessage()
        {
            messageFromUrl.to = CDecodeUrl.getParamValue("to");
            string subjectBase64Encoded = CDecodeUrl.getParamValue("subject");
            string dataBase64Encoded = CDecodeUrl.getParamValue("data");
            string pjBase64Encoded = CDecodeUrl.getParamValue("pj");

            messageFromUrl.sujet = CStringManipulation.Base64Decode( subjectBase64Encoded);
            messageFromUrl.data = CStringManipulation.Base64Decode(dataBase64Encoded);
            // getParamValue returns "" for an absent "pj": the list then stays empty.
            if(pjBase64Encoded != string.Empty)
            {
                string pj =CStringManipulation.Base64Decode(pjBase64Encoded);
                // Example: a decoded "a.pdf,b.pdf" gives ["a.pdf", "b.pdf"]. Nothing is trimmed,
                // and "a,,b" yields three entries, one of them empty.
                messageFromUrl.listePj = pj.Split(',').ToList();
            }
            
            // Attachments are optional; only to, subject and data decide whether the message may
            // be sent.
            bool retour = (messageFromUrl.to != string.Empty && messageFromUrl.sujet != string.Empty && messageFromUrl.data != string.Empty);
            messageFromUrl.sendMessageFromUrl = retour;
            messageFromUrl.isHandled = false;
            return retour;
        }
        public void intentAttached(string in_pathAttached )
        {
            attached.isAttached = true;
            attached.pathAttached = in_pathAttached;
        }
        public void stop()
        {
            // Only these two flags change; the rest of the request data stays in place.
            install.canStart = false;
            install.urlValide = false;
        }
    }
}
