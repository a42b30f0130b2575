/*
 * Drives macOS from the app in two ways: it runs AppleScript through osascript, and it manages a
 * launchd plist in /Library/LaunchDaemons. The login-item and window methods pass one of the
 * script constants to execOsaScript. That method writes a bash wrapper to the temp folder, runs it
 * and returns its combined output, and checkOuvertureSession searches that output for the app
 * name. installLaunchAgent copies the packaged plist into place and loads it with launchctl,
 * stopLaunchAgent unloads it and may delete it, and checkAutoStart tests either the plist file or
 * the process list.
 */
using Microsoft.Maui.Storage;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

public static class LoginItemHelper
{

    public static bool checkOuvertureSession()
    {
        bool ret = false;
        string res = execOsaScript(scriptGetLogin);
        // This is a plain, case-sensitive substring test on the text osascript prints, so any
        // login item whose name contains "compagnon" counts.
        ret = res.Contains(nomAppliCompagnon);
        return ret;
    }

    public static bool registerOuvertureSession()
    {
        bool ret = false;
        execOsaScript(scriptLogin);
        // Success is judged by reading the login items back, because the output of the add script
        // is not used.
        ret = checkOuvertureSession();
        return ret;
    }

    public static bool unregisterOuvertureSession()
    {
        bool ret = false;
        // The script output is discarded, and this method and the two below return false whatever
        // the script did.
        execOsaScript(scriptDeleteLogin);
        return ret;
    }

    public static bool minimize()
    {
        bool ret = false;
        execOsaScript(scriptMinimize);
        return ret;
    }
    public static bool bringToFront()
    {
        bool ret = false;
        execOsaScript(scriptBringToFront);
        return ret;
    }

    /// <summary>
    /// Copies a file bundled in the app package to dirLibrary under the same name, overwriting any
    /// existing file through File.Create. On any exception it returns the exception message instead
    /// of a path, and installLaunchAgent does not look at the returned string.
    /// </summary>
    static async Task<string> CopyFileToAppDataDirectory (string filename)
    {
        try
        {
            using (Stream inputStream = await FileSystem.Current.OpenAppPackageFileAsync (filename))
            {
                string targetFile = Path.Combine (dirLibrary, filename);
                using (FileStream outputStream = File.Create (targetFile))
                {
                    await inputStream.CopyToAsync (outputStream);
                    return targetFile;
                }
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }


    public static string execOsaScript (string in_script)
    {
        string ret = "";
        // in_script is appended after -e without added quoting, so each script constant carries
        // its own single quotes and uses only double quotes inside the AppleScript.
        String script = "#!/bin/bash" + Environment.NewLine +
                        "/usr/bin/osascript -e " + in_script;

        // Every call writes to the same temp file name, so each run overwrites the previous
        // wrapper.
        string tempScript = Path.Combine(Path.GetTempPath(), "add_to_login_items.sh");
        File.WriteAllText(tempScript, script);

        // Vérifier que le fichier existe avant d'accorder les permissions
        if (File.Exists(tempScript))
        {
            // Ajouter les permissions d'exécution au fichier shell script
            Process.Start("chmod", "+x " + tempScript).Dispose();

            // execut scrip!t
            using Process process = new Process();

            process.StartInfo.FileName = "bash";
            process.StartInfo.Arguments = tempScript;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            // La sortie d'osascript (le résultat du script) puis ses erreurs sont rendues ; tout
            // est lu avant WaitForExit pour ne pas bloquer sur un tube plein.
            StreamReader stderr = process.StandardError;
            ret = process.StandardOutput.ReadToEnd() + stderr.ReadToEnd();

            process.WaitForExit();
        }
        else
        {
            // This message is returned like script output, so checkOuvertureSession searches it as
            // well.
            ret = "Le fichier " + tempScript + " n'existe pas";
        }
        return ret;
    }

    /// <summary>
    /// The service's plist lives at /Library/LaunchDaemons/org.draravo.compagnon.plist.
    /// checkAutoStart and the launchctl calls all use this one path.
    /// </summary>
    public const string nomFichierPList = "org.draravo.compagnon.plist";
    /// <summary>
    /// Both the copy destination and the plist path derive from this folder, and writing there
    /// needs the admin rights requested in installLaunchAgent.
    /// </summary>
    static string dirLibrary = "/Library/LaunchDaemons";
    public static string pathLaunchAgentsPlist = Path.Combine(dirLibrary, nomFichierPList);
    public const string nomAppliCompagnon = "compagnon";
    public const string pathService = "compagnonservice";
    public const string nomService = "CompagnonService";
    public const string nomApimail = "apimailv4";
    /// <summary>
    /// Selector values for checkAutoStart; any other string leaves its result false.
    /// </summary>
    public const string VerifLaunchDaemon = "VERIFLAUNCHDAEMON";
    public const string VerifRunningDaemon = "VERIFRUNNINGDAEMON";

    //************ scripts ************* //
    public const string scriptLogin =
    @"'tell application ""System Events"" to make login item at end with properties {name:""compagnon.app"", path:""/Applications/compagnon.app"", kind:""Application"", hidden:true}'";
    public const string scriptDeleteLogin =
    @"'tell application ""System Events"" to delete login item ""compagnon""'";
    public const string scriptGetLogin =
    @"'tell application ""System Events"" to get the name of every login item'";
    public const string scriptMinimize =
    @"'tell application ""System Events"" to set visible of process ""compagnon"" to false'";
    public const string scriptBringToFront =
    @"'tell application ""System Events"" to set visible of process ""compagnon"" to true'";
    public const string scriptRestart =
        @"'tell application ""System Events"" to restart'";


    //***************** AutoStart *******************
    public static bool checkAutoStart (string in_numVerif)
    {
        bool ret = false;
        try
        {
            switch (in_numVerif)
            {
                case VerifLaunchDaemon:
                    ret = File.Exists (pathLaunchAgentsPlist);
                    break;
                case VerifRunningDaemon:
                    Process process = new Process();
                    process.StartInfo.WorkingDirectory = dirLibrary;
                    process.StartInfo.FileName = "ps";
                    process.StartInfo.Arguments = "ax";
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();

                    StreamReader stdout = process.StandardOutput;
                    string output = stdout.ReadToEnd();
                    process.WaitForExit();
                    process.Dispose();

                    // Matches "CompagnonService" anywhere in the ps ax listing, command-line
                    // arguments included, and the match is case-sensitive.
                    ret = output.Contains (nomService);
                    break;
                default:
                    break;
            }

        }

        catch (Exception)
        {
        }
        return ret;
    }




    /// <summary>
    /// Only when the privilege request returns true does it copy and load the plist. The copy
    /// result is not checked, so success means only that the plist file exists afterwards.
    /// </summary>
    public async static Task<bool> installLaunchAgent ()
    {
        bool res = false;
        // Droits d'administrateur pour écrire dans /Library/LaunchDaemons
        if (new ClientDraravo.Platforms.MacCatalyst.MacOSAdminPrivileges().RequestAdminPrivileges())
        {
            await CopyFileToAppDataDirectory (nomFichierPList);
            // launchctl is not waited for here, so the file check below does not show whether the
            // load finished.
            startLaunchAgent();
            res = File.Exists (pathLaunchAgentsPlist);
        }
        // The delay runs on both branches, including when privileges are refused.
        await Task.Delay (100);
        return res;
    }

    public static void startLaunchAgent()
    {
        // -w makes launchctl persist the enabled state, so the job is loaded again at later boots.
        String arguments = " load -w " + pathLaunchAgentsPlist;
        Process.Start("launchctl" , arguments);
    }

    public static void stopLaunchAgent(bool in_deletePList = false)
    {
        // launchctl is waited for, so the plist is deleted only once the unload has read it.
        string arguments = " unload -w " + pathLaunchAgentsPlist;
        // -w on unload records the job as disabled, so it stays off at later boots until it is
        // loaded again with -w.
        Process.Start("launchctl", arguments).WaitForExit();
        if (in_deletePList && File.Exists(pathLaunchAgentsPlist))
        {
            File.Delete (pathLaunchAgentsPlist);
        }
    }

}
