/*
 * Wraps one shared library object behind static methods. Most methods build a string-to-string
 * parameter dictionary, call fctGenerique<T> with a fixed order name, and return the typed reply
 * or just its Errno or count field. initDraravo has to run first: it creates that object and
 * records the V1 and V2 key folders that initUserInstall, getListeCertificats and
 * plugin_ApicGetMedia_downloadKey read later. delDraravo drops the object so that the next
 * initDraravo builds a new one. Only getLibVersion and initUserInstall call the object through a
 * null-conditional, and only initDraravo2 catches exceptions.
 */
using TalleNex.Commun;
using TalleNex.libdraravo;
using compagnonMac.libdraravo;
using Compagnon_Draravo;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace TalleNex.tacheLib
{
    public static class CTaskDraravo
    {
        // Provider Draravo

        static CComLibDraravo? comLibDraravo = null;

        // Liste de la boite de dialogue certificat

        public static List<string> listeCertificats = new List<string>();

        /// <summary>
        /// Both folders are set only by the initDraravo call that creates the object. Later calls
        /// with other folders leave them unchanged until delDraravo clears the object; before that
        /// first call both are empty strings.
        /// </summary>
        static string keyFolderV1 = "";
        static string keyfolderV2 = "";


        public static ackNonQuery ackInitLib;

        /// <summary>
        ///  Initialisation de l'accessword, création object comLibDraravo
        /// </summary>
        /// <param name="in_keyfolderV2"></param>
        /// <param name="in_keyfolderV1"></param>
        /// <returns></returns>
        public static bool initDraravo(string in_keyfolderV2, string in_keyfolderV1, string in_appId,
            bool in_webSocket = false)
        {
            // The object is created only once. A second call with other folders, appId or
            // webSocket flag keeps the first object and only reports its connection state.
            if (comLibDraravo == null)
            {
                keyFolderV1 = in_keyfolderV1;
                keyfolderV2 = in_keyfolderV2;
                // The library constructor takes the V2 folder before the V1 folder, the same order
                // as this method's own parameters.
                comLibDraravo = new CComLibDraravo(in_appId, in_keyfolderV2, in_keyfolderV1, in_webSocket);
            }

            // The status comes from the object whether it was just built or reused. A false result
            // still leaves the object in place, so building it again with new settings needs
            // delDraravo first.
            return comLibDraravo.statusConnecte();
        }

        /// <summary>
        /// Clearing the reference lets a later initDraravo build a fresh object with new folders;
        /// every other method here dereferences comLibDraravo, so they must not run until
        /// initDraravo has been called again.
        /// </summary>
        public static void delDraravo()
        {
            if (comLibDraravo != null)
            {
                comLibDraravo = null;

            }
        }

        /// <summary>
        /// Fonction générique pour l'accès à l'API Draravo
        /// </summary>
        /// <param name="in_ordre"></param>
        /// <param name="in_param"></param>
        /// <returns></returns>
        public static string genericFonction(string in_ordre, Dictionary<string, string>? in_param = null)
        {
            // Passes the order and the optional parameters straight through and returns the
            // library's raw string, unlike the typed fctGenerique calls used by the other methods.
            return comLibDraravo.genericFonction(in_ordre, in_param);
        }

        /// <summary>
        /// Nombre de client connecté
        /// </summary>
        /// <returns></returns>
        public static CConnexionsActives getnbClients()
        {
            // Sends the same order as getConnectedClients and returns the reply unchanged.
            CConnexionsActives res = comLibDraravo.fctGenerique<CConnexionsActives>("global_connectedClientCount");
            return res;
        }

        /// <summary>
        /// Sélection de la clé à utiliser
        /// </summary>
        /// <param name="in_key"></param>
        /// <returns></returns>
        public static int selectKey(string in_key)
        {
            // The one argument fills both the keyName and the certName entries. The caller gets
            // only Errno, to compare with CConstanteErreur.eRetour_ok as getLibVersion does.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "keyName", in_key }, { "certName", in_key } };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("draravo_selectKey", param);
            return res.entete.Errno;
        }

        /// <summary>
        /// Utilisé dans WS
        /// </summary>
        /// <returns></returns>
        public static CXmlNotificationList getNotificationList()
        {
            // Sends no parameters and returns the whole typed list reply.
            CXmlNotificationList notificationList = comLibDraravo.fctGenerique<CXmlNotificationList>("notifications_notificationList");
            return notificationList;
        }

        public static CXmlApicNotification getNotification(string in_notificationID)
        {
            // The ID is passed as text under notificationID, the same key that
            // notifications_setDisplayed and notifications_SetRead use.
            CXmlApicNotification json = comLibDraravo.fctGenerique<CXmlApicNotification>("notifications_getNotification", new Dictionary<string, string>() { { "notificationID", in_notificationID } });
            return json;
        }

        public static int notifications_load()
        {
            // Only the header's error number is returned; the rest of the reply is dropped.
            CXmlNotificationLoadSave res = comLibDraravo.fctGenerique<CXmlNotificationLoadSave>("notifications_load");
            return res.entete.Errno;
        }

        public static int notifications_save()
        {
            // Same shape as notifications_load, with the save order; only Errno comes back.
            CXmlNotificationLoadSave res = comLibDraravo.fctGenerique<CXmlNotificationLoadSave>("notifications_save");
            return res.entete.Errno;
        }

        public static int notifications_notificationCount()
        {
            // Returns the count field without looking at the header's error number.
            CXmlNotificationCount res = comLibDraravo.fctGenerique<CXmlNotificationCount>("notifications_notificationCount");
            return res.count;
        }

        public static int notifications_notificationUnreadCount()
        {
            // Same as notifications_notificationCount, with the unread order; again only the count
            // field is read.
            CXmlNotificationCount res = comLibDraravo.fctGenerique<CXmlNotificationCount>("notifications_notificationUnreadCount");
            return res.count;
        }

        public static int notifications_setDisplayed(string in_notificationID)
        {
            // Returns only Errno from the acknowledgement.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("notifications_setDisplayed", new Dictionary<string, string>() { { "notificationID", in_notificationID } });
            return res.entete.Errno;
        }

        public static int notifications_SetRead(string in_notificationID)
        {
            // Same parameter key as notifications_setDisplayed; the order name is sent exactly as
            // written, capital S included.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("notifications_SetRead", new Dictionary<string, string>() { { "notificationID", in_notificationID } });

            return res.entete.Errno;
        }



        public static ackNonQuery initDraravo2(string in_user, string in_pwd, string in_keyFolder)
        {
            // The user name, password and key folder go to the library as three text entries in
            // one dictionary.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "username", in_user }, { "password", in_pwd }, { "keyfolder", in_keyFolder } };
            // Any exception raised inside this block is caught, including one caused by a missing
            // library object. A newly constructed ackNonQuery is returned instead, so the caller
            // gets no exception and must inspect the returned header.
            try
            {
                ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("draravo_initDraravo2", param);
                return res;
            }
            catch (Exception ex)
            {
                return new compagnonMac.libdraravo.ackNonQuery();
            }
        }

        public static ackNonQuery initProxy(bool in_proxyEnabled, bool in_proxyDefault = false, string in_proxyIP = "",
            int in_proxyPort = 0, string in_proxyUser = "", string in_proxyMdp = "")
        {
            // useProxy is always sent, as the text that bool.ToString gives, "True" or "False".
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"useProxy",in_proxyEnabled.ToString()}
            };

            // The other entries are added only when the proxy is enabled. For example,
            // initProxy(false, true, "h", 8080) sends just useProxy=False and ignores the address,
            // port and system-proxy flag.
            if (in_proxyEnabled)
            {
                param.Add("useSystemProxy", in_proxyDefault.ToString());
                param.Add("proxyURL", in_proxyIP);
                // The port is sent as text, so the default 0 becomes "0" when the proxy is enabled
                // without a port.
                param.Add("proxyPort", in_proxyPort.ToString());
                param.Add("username", in_proxyUser);
                param.Add("password", in_proxyMdp);
            }

            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("global_useHTTPProxy", param);
            return res;
        }


        public static ackNonQuery proxy_getAuthorisedKey()
        {
            // Passes null explicitly as the parameter dictionary; the reply is returned unchanged.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("proxy_getAuthorisedKey", null);
            return res;
        }

        public static ackNonQuery proxy_getAuthorisedCert()
        {
            // Same call shape as proxy_getAuthorisedKey, with the certificate order.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("proxy_getAuthorisedCert", null);
            return res;
        }

        public static CXmlProxyMode proxy_isInProxyMode()
        {
            // Sends no parameters; the caller reads the proxy mode from the typed reply.
            CXmlProxyMode res = comLibDraravo.fctGenerique<CXmlProxyMode>("proxy_isInProxyMode", null);
            return res;
        }


        public static ackNonQuery proxy_disableProxy(int in_forAllSessions = 1)
        {
            // The int is sent as text, so the default 1 becomes "1". The key is forAllSession,
            // without the final s of the parameter name.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
               { "forAllSession", in_forAllSessions.ToString() },
             };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("proxy_disableProxy", param);
            return res;
        }

        public static ackNonQuery proxy_activate(string in_keyFolder = "", string in_username = "", string in_password = "", string in_cert = "",
            string in_certpassword = "")
        {
            // All five entries are always sent, each defaulting to an empty string, so an omitted
            // argument reaches the library as an empty value rather than a missing key.
            Dictionary<string, string> param = new Dictionary<string, string>()
             {
               { "keyfolder", in_keyFolder },
               { "username", in_username },
               { "password", in_password },
               { "cert", in_cert },
               { "certPassword", in_certpassword }
             };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("proxy_activate", param);
            return res;
        }

        public static CXmlProxyDownloadUser proxyUser_downloadUser()
        {
            // Sends no parameters and returns the typed reply as is.
            CXmlProxyDownloadUser res = comLibDraravo.fctGenerique<CXmlProxyDownloadUser>("proxyUser_downloadUser");
            return res;
        }

        // proxy mode seulement
        public static CXmlProxyGetOneUser proxyUser_getOneUser(string in_internalId)
        {

            // The mode entry is fixed to "full"; only the internal ID varies between calls.
            Dictionary<string, string> param = new Dictionary<string, string>()
             {
               { "internalID", in_internalId },  { "mode", "full" },

             };
            CXmlProxyGetOneUser res = comLibDraravo.fctGenerique<CXmlProxyGetOneUser>("proxyUser_getOneUser", param);
            return res;
        }

        public static int getLibVersion(out string out_version)
        {
            // Also works before initDraravo: with no library object a default result is used
            // instead of throwing.
            CXmlVersionLib res = comLibDraravo?.fctGenerique<CXmlVersionLib>("global_getDraravo2Version") ?? new compagnonMac.libdraravo.CXmlVersionLib();
            // On success the text is the version, one space, then the architecture, so values A
            // and B give "A B". Otherwise out_version carries the header's error text instead.
            if (res.entete.Errno == CConstanteErreur.eRetour_ok)
            {
                out_version = res.draravo2version + " " + res.ProcessArchitecture;
            }
            else
            {
                out_version = res.entete.Error;
            }

            // Errno is returned in both branches, so callers must test it before trusting
            // out_version.
            return res.entete.Errno;
        }


        public static CXmlProxyGetAllUsers proxyUser_getAllUsers()
        {
            // Always asks for full mode; there are no other parameters.
            Dictionary<string, string> param = new Dictionary<string, string>()
             {
               {"mode","full"},
             };

            CXmlProxyGetAllUsers res = comLibDraravo.fctGenerique<CXmlProxyGetAllUsers>("proxyUser_getAllUsers", param);
            return res;
        }

        public static List<string> initUserInstall()
        {
            // Reads certificates from the V2 key folder set by initDraravo, so before
            // initialisation the folder is an empty string.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "folder", keyfolderV2 } };
            compagnonMac.libdraravo.CListeCertificats? listeCertificat = comLibDraravo?.fctGenerique<compagnonMac.libdraravo.CListeCertificats>("draravo_getCertificatList", param);
            return listeCertificat.listeCertificats;
        }

        /// <summary>
        /// Fonction privée, utilisée par le fichier de settings
        /// uniquement
        /// </summary>
        /// <param name="in_folder"></param>
        /// <param name="in_logFolder"></param>
        /// <returns></returns>
        internal static CXmlInfoPlugin global_loadPlugin(string in_folder, string in_logFolder)
        {
            // Sends the plugin folder and the log folder under pluginFolder and logFolder, and
            // returns the plugin information reply.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "pluginFolder", in_folder }, { "logFolder", in_logFolder } };
            CXmlInfoPlugin res = comLibDraravo.fctGenerique<compagnonMac.libdraravo.CXmlInfoPlugin>("global_loadPlugin", param);

            return res;
        }

        // used By plugin apicGetMedia seulement
        internal static CXmlPostInstallUrl plugin_ApicGetMedia_getPostInstallURL()
        {
            // Sends no parameters; the URL is read from the typed reply.
            CXmlPostInstallUrl fcomm = comLibDraravo.fctGenerique<CXmlPostInstallUrl>("plugin_ApicGetMedia_getPostInstallURL");
            return fcomm;
        }

        /// <summary>
        /// PLUGIN, utilisé dans Draravo Media seulement
        /// </summary>
        internal static ackNonQuery plugin_ApicGetMedia_downloadKey(string in_mediaId, string in_otp)
        {
            // The key folders come from the values stored by initDraravo, not from arguments, so
            // they are empty before initialisation. eraseOldKey and downloadKeyV1 are always the
            // text "True", and callers cannot change them.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                { "mediaID", in_mediaId},
                { "keyFolderV1",keyFolderV1 },
                { "keyFolderV2",keyfolderV2},
                { "otpInstall", in_otp },
                { "eraseOldKey", true.ToString() },
                {"downloadKeyV1", true.ToString() + "" }
            };

            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("plugin_ApicGetMedia_downloadKey", param);

            return res;
        }

        /// <summary>
        /// PLUGIN, utilisé dans Draravo Media seulement
        /// </summary>
        /// <param name="in_longCode"></param>
        /// <returns></returns>
        internal static ackNonQuery plugin_ApicGetMedia_setInstallCode(string in_longCode)
        {
            // The install code is passed under installCode and the acknowledgement is returned as
            // is.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("plugin_ApicGetMedia_setInstallCode", new Dictionary<string, string>() { { "installCode", in_longCode } });
            return res;
        }

        /// <summary>
        /// Plugin, utilisé principalement dans Draravo Media (PD1,2,3)
        /// </summary>
        /// <returns></returns>
        internal static CXmlkeyDownloadInfo plugin_ApicGetMedia_getDownloadKeyInfo()
        {
            // Sends no parameters and returns the download information reply.
            CXmlkeyDownloadInfo res = comLibDraravo.fctGenerique<CXmlkeyDownloadInfo>("plugin_ApicGetMedia_getDownloadKeyInfo");
            return res;
        }

        internal static ackNonQuery setOptionFilename(string in_filename)
        {
            // The file name goes under the key param_in_optionFileName.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "param_in_optionFileName", in_filename } };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("option_setOptionFileName", param);
            return res;
        }

        internal static ackNonQuery updateOption(string in_option, object in_valeur)
        {
            // The value is turned into text with ToString, which uses the current culture for
            // numbers: 1.5 becomes "1,5" under a French culture, and true becomes "True". A null
            // value throws before anything is sent.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "name", in_option }, { "value", in_valeur.ToString() } };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("option_updateOptionItem", param);
            return res;
        }

        internal static CXmlOptions loadOptions()
        {
            // Sends no parameters and returns the typed options reply.
            CXmlOptions res = comLibDraravo.fctGenerique<CXmlOptions>("option_load");
            return res;
        }

        internal static ackNonQuery saveOptions()
        {
            // Sends no parameters and returns the acknowledgement unchanged.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("option_save");
            return res;
        }

        internal static ackNonQuery activeLog(string in_logLevel, string in_logFolder, string in_maxLogSize)
        {
            // The three values are passed through as given; maxLogSize is already text and is not
            // checked here.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
            {"logFolder",in_logFolder}, {"level",in_logLevel}, {"maxLogSize", in_maxLogSize}
            };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("global_activateLog", param);
            return res;
        }

        internal static CXmlKeyInfo getKeyInfo(string in_keyName, string in_keyFolder, string in_keyYear)
        {
            // The key name entry is spelled keyname here, unlike keyName in selectKey and
            // getEtatCle, and is sent exactly as written.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                { "keyname",in_keyName }, { "keyFolder", in_keyFolder},
                {"keyYear",in_keyYear}
              };

            CXmlKeyInfo? res = comLibDraravo.fctGenerique<CXmlKeyInfo>("draravo_getKeyInfo", param);
            return res;
        }

        internal static CXmlUmid getUmid()
        {
            CXmlUmid res = comLibDraravo.fctGenerique<CXmlUmid>("global_getUMID");
            return res;
        }

        internal static CListeCles? getListeClesInstallees(string in_folder)
        {
            Dictionary<string, string> param = new Dictionary<string, string>() { { "folder", in_folder } };
            // Uses the folder given by the caller, unlike initUserInstall and getListeCertificats,
            // which read the stored V2 folder.
            CListeCles? res = comLibDraravo.fctGenerique<CListeCles>("draravo_getKeyList", param);
            return res;
        }

        /// <summary>
        /// Utilisé dans Erreurs seulement
        /// </summary>
        /// <returns></returns>
        internal static CListeCertificats? getListeCertificats()
        {
            // Same order and key as initUserInstall, but returns the whole reply rather than only
            // its list.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "folder", CTaskDraravo.keyfolderV2 } };
            CListeCertificats? res = comLibDraravo.fctGenerique<CListeCertificats>("draravo_getCertificatList", param);
            return res;
        }

        /// <summary>
        /// Vérif présence de la clé, utilisé seulement dans verifAccessword
        /// </summary>
        /// <param name="in_nomCert"></param>
        internal static ackNonQuery getEtatCertificat(string in_nomCert)
        {
            // Uses the same draravo_IsReady order as getEtatCle; only the key differs, certName
            // here.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "certName", in_nomCert } };
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("draravo_IsReady", param);
            return res;
        }

        /// <summary>
        /// Vérif du mot de passe, utilisé seulement dans verifAccessword
        /// </summary>
        internal static ackNonQuery getEtatCle(string in_nomCle)
        {
            Dictionary<string, string> param = new Dictionary<string, string>() { { "keyName", in_nomCle } };
            // Same order as getEtatCertificat, with the name sent under keyName instead.
            ackNonQuery res = comLibDraravo.fctGenerique<ackNonQuery>("draravo_IsReady", param);
            return res;
        }

        internal static CSelectedKey? getSelectedKey()
        {
            // Sends no parameters; the current key name is read from the typed reply.
            CSelectedKey res = comLibDraravo.fctGenerique<CSelectedKey>("draravo_getCurrentKeyName");
            return res;
        }


        /// <summary>
        /// utilisé dans Pagesettings
        /// </summary>
        /// <param name="in_nomCert"></param>
        /// <returns></returns>
        internal static ackNonQuery? selectCert(string in_nomCert, string in_pwd = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>() { { "cert", in_nomCert } };
            // certPassword is added only when a password is given. selectCert("c") sends only
            // cert, while selectCert("c", "") still sends an empty certPassword.
            if (in_pwd != null)
                param.Add("certPassword", in_pwd);
            ackNonQuery? res = comLibDraravo.fctGenerique<ackNonQuery>("draravo_selectCert", param);
            return res;
        }

        internal static CSelectedCert? getSelectedCert()
        {
            // Sends no parameters; the current certificate is read from the typed reply.
            CSelectedCert res = comLibDraravo.fctGenerique<CSelectedCert>("draravo_getCurrentCert");
            return res;
        }


        internal static CConnexionsActives getConnectedClients()
        {
            // Same order as getnbClients and the same reply type.
            CConnexionsActives res = comLibDraravo.fctGenerique<CConnexionsActives>("global_connectedClientCount");
            return res;
        }

        /// <summary>
        /// Utilisé dans PageSetting seulement
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        internal static CXmlInfoFunctions getFunctionList(string fn = "")
        {
            CXmlInfoFunctions res = comLibDraravo.fctGenerique<CXmlInfoFunctions>("global_functionList");
            return res;
        }

        internal static CXmlEntete getExportLog(string in_nomfichier, string in_dossier, DateTime in_dtDebut, DateTime in_dtfin, string in_fullpathDb = "")
        {
            // Both dates use the pattern yyyy-MM-dd HH:mm:ss; HH gives 24-hour time, so 2 PM
            // appears as 14.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"destiFolder", in_dossier },
                {"beginDate", in_dtDebut.ToString("yyyy-MM-dd HH:mm:ss") },
                {"endDate", in_dtfin.ToString("yyyy-MM-dd HH:mm:ss") },
                {"fileName", in_nomfichier}
             };

            // Only a non-empty path adds the log entries, split into folder and file name:
            // "/a/b/log.db" gives folderOfTheLog "/a/b" and logname "log.db". With the empty
            // default, neither entry is sent.
            if (in_fullpathDb != "")
            {
                string folderdb = Path.GetDirectoryName(in_fullpathDb);
                string nomfichierdb = Path.GetFileName(in_fullpathDb);

                param.Add("logname", nomfichierdb);
                param.Add("folderOfTheLog", folderdb);
            }

            var res = comLibDraravo.fctGenerique<CXmlEntete>("global_exportLog", param);

            return res;
        }

        internal static CXmlLogExport getLastExport(int in_nbLignes, string in_nomfichier = "", string in_dossier = "")
        {
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                 {"numberOfLine", in_nbLignes.ToString() },
             };

            // folderOfTheLog is sent only when both the file name and the folder are non-empty. A
            // folder given without a file name is dropped, and only numberOfLine is sent.
            if (in_nomfichier != "")
            {
                param.Add("logname", in_nomfichier);
                if (in_dossier != "")
                    param.Add("folderOfTheLog", in_dossier);
            }


            // The line count goes as text, so 50 is sent as "50".
            var res = comLibDraravo.fctGenerique<CXmlLogExport>("global_exportLastLog", param);
            return res;
        }

        internal static CXmlInfoPlugin global_pluginList()
        {
            // Returns the same reply type as global_loadPlugin, with no parameters.
            CXmlInfoPlugin res = comLibDraravo.fctGenerique<CXmlInfoPlugin>("global_pluginList");
            return res;
        }

        internal static CPingService ping()
        {
            // Sends the global_tic order with no parameters and returns the typed reply.
            CPingService res = comLibDraravo.fctGenerique<CPingService>("global_tic");
            return res;
        }

        /// <summary>
        /// PLUGIN, utilisé dans Draravo Media seulement
        /// </summary>
        /// <returns></returns>
        internal static ackNonQuery plugin_ApicGetMedia_cancelDemat()
        {
            // Sends no parameters and returns the acknowledgement unchanged.
            ackNonQuery fcomm = comLibDraravo.fctGenerique<ackNonQuery>("plugin_ApicGetMedia_cancelDemat");
            return fcomm;
        }
    }


}
