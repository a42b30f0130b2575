/*
 * Gathers device and app facts once, in the constructor: platform flags, app name, version and
 * build, OS version, a device description, the vendor identifier, the process architecture and the
 * main display size. Static fields hold service URLs built from baseUrl at type initialization, so
 * changing baseUrl later does not update them.
 */
using compagnonMac;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TalleNex.Commun
{
    public class appInfo
    {
        public bool isWindows;
        public bool isAndroid;
        public bool isiOS;
        public bool isMacOS;
        public bool isSimulateur;
        public int versionInt;
        DevicePlatform platform;
        public double screenH;
        public double screenW;
        public double densite;
        public static string phoneBrilalin = "+33100000000";

        public string package { get; set; }
        public string appName { get; set; }
        public string version { get; set; }
        public string versionUpdate { get; set; }
        public string build { get; set; }
        public string versionOS = "";
        public string? libversion { get; set; } ="";
        public string? infoversion { get; set; } = "";
        public string Umid { get; set; }  = "UMID";
        public string OS { get; set; }
        public string dev { get; set; }
        public string uuid { get; set; }
        public string numberOS = "0";
        internal string versionApi = "1";
        public string runtimeMode = "";
        public string arch = "";
        public static string baseUrl = "https://www.service.example";
        public static string baseUrlApi = baseUrl + "/api/";
        public static string urlAssistance = baseUrl + "/assistance";
        public static string urlEspaceUtilisateur = baseUrl + "/connexion";
        public static string urlEspaceUtilisateurInstallClefOS = baseUrl+"/espace-utilisateur/mes-clefs";
        public string AppId = "YOUR_APP_ID";
        public appInfo()
        {
            platform = DeviceInfo.Current.Platform;
            isWindows = (platform == DevicePlatform.WinUI);
            isAndroid = (platform == DevicePlatform.Android);
            isiOS = (platform == DevicePlatform.iOS);
            // Both macOS and Mac Catalyst count as Mac.
            isMacOS = (platform == DevicePlatform.macOS || platform == DevicePlatform.MacCatalyst);
            // True when the device model string contains "x86".
            isSimulateur = DeviceInfo.Current.Model.Contains("x86");
            package = AppInfo.Current.PackageName;
            appName = AppInfo.Current.Name;
            build = AppInfo.Current.BuildString;
            versionUpdate = AppInfo.Current.VersionString;
            // runtimeMode is still "" here, so the string ends in a space. Example: version "2.1"
            // and build "45" give "2.1-45 ".
            version = AppInfo.Current.VersionString + "-" + AppInfo.Current.BuildString+" "+runtimeMode;
            versionOS = Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;
            // On Mac, the fixed word "Mac" replaces the device name.
            dev = string.Join(" ", DeviceInfo.Current.Manufacturer, isMacOS?"Mac":DeviceInfo.Name, DeviceInfo.Current.Model);
            // UIKit is available only on iOS and Mac Catalyst targets.
            uuid = UIKit.UIDevice.CurrentDevice.IdentifierForVendor.AsString();
            OS = AppDelegate.GetOsVersion();
            arch = RuntimeInformation.ProcessArchitecture.ToString().ToLower();
            // Split always returns at least one element. Example: "14.2.1" gives versionInt 14,
            // while a non-numeric first part leaves it 0.
            string[] versionlistTmp = versionOS.Split('.');
            if (versionlistTmp.Length >= 1)
            {
                int.TryParse(versionlistTmp[0], out versionInt);
            }

            // MainDisplayInfo reports Height and Width in pixels; Density is the scale factor
            // between pixels and device-independent units.
            screenH = DeviceDisplay.Current.MainDisplayInfo.Height; 
            screenW = DeviceDisplay.Current.MainDisplayInfo.Width; 
            densite = DeviceDisplay.Current.MainDisplayInfo.Density;
        }
    }
}
