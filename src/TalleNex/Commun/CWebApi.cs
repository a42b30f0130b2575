/*
 * Declares the shapes of the web API's JSON responses. Each response pairs a message string and an
 * errno code with a typed data payload, and CWebApiJwtHeader holds the alg and typ fields of a JWT
 * header. The payload classes declare no members, so a deserialized data object keeps none of the
 * fields the JSON held.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using QRCoder;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace TalleNex.Commun
{
    #region classes Json Api

    #region ApiRequest
    internal class CWebApiJwtHeader
    {
        public string alg { get; set; }
        public string typ { get; set; }
    }
   
    #endregion
    #region reponse
    #region auth
    internal class CWebApiReponseAuth
    {
        public string message { get; set; } = "";
        public int errno { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null when the response omits data; CWebApiReponsePing
        /// and CWebApiReponseInfos behave the same way.
        /// </summary>
        public CDataAuth data { get; set; }
    }
    
    #endregion
    #region ping
    internal class CWebApiReponsePing
    {
        public string message { get; set; } = "";
        public int errno { get; set; }
        public CDataPing data { get; set; }
       
    }
    internal class CDataPing
    {
        public string response { get; set; } = "";
    }
    #endregion
    #region otp
    internal class CWebApiReponseOtp
    {
        public string message { get; set; } = "";
        public int errno { get; set; }

        /// <summary>
        /// The initializer makes data non-null even when the response omits it;
        /// CWebApiReponseClefsDispo does the same.
        /// </summary>
        public CDataOtpMediaId data { get; set; } = new CDataOtpMediaId();
    }
    #endregion
    #region infos
    internal class CWebApiReponseInfos
    {
        public string message { get; set; } = "";
        public int errno { get; set; }
        public CDataInfos data { get; set; }

    }
    #endregion

    #region clefdispo
    internal class CWebApiReponseClefsDispo
    {
        public string message { get; set; } = "";
        public int errno { get; set; }
        public CWebApiCodeInstall data { get; set; } = new CWebApiCodeInstall();
    }
    #endregion
    #endregion
    #endregion
}

namespace TalleNex.Commun
{
    // Données des réponses de l'API : rien ne les lit
    internal class CDataAuth { }
    internal class CDataInfos { }
    internal class CDataOtpMediaId { }
    internal class CWebApiCodeInstall { }
}
