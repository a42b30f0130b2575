using System.Diagnostics;
using Microsoft.Maui.ApplicationModel;

namespace compagnonMac
{
    /// <summary>
    /// Accès complet au disque : lu dans la base TCC de macOS.
    /// </summary>
    public static class CAccesComplet
    {
        public const string pathApimail = "/Applications/apimailv4.app";
        public const string baseTcc = "/Library/Application Support/com.apple.TCC/TCC.db";

        public static bool presenceApimail()
        {
            return Directory.Exists(pathApimail);
        }

        /// <summary>
        /// All out flags start false and only ever turn true. out_cmdResult holds stderr, stdout or
        /// the exception text.
        /// </summary>
        public static void verifAccesComplet(bool in_installedApimail, out bool out_accesService, out bool out_accesIhm, out bool out_permApimail, out bool out_hasPermission, out string out_cmdResult)
        {
            out_accesService = false;
            out_accesIhm = false;
            out_permApimail = false;
            out_hasPermission = false;
            try
            {
                // Opened -readonly so the query cannot change the database.
                ProcessStartInfo info = new ProcessStartInfo("/usr/bin/sqlite3", ["-readonly", baseTcc])
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                using Process process = Process.Start(info);
                // The service name is passed as a bound parameter instead of being written into
                // the SQL text.
                process.StandardInput.WriteLine(".parameter set @service 'kTCCServiceSystemPolicyAllFiles'");
                process.StandardInput.WriteLine("SELECT client, auth_value FROM access WHERE service = @service;");
                // Closing stdin ends the sqlite3 session, which lets ReadToEnd return.
                process.StandardInput.Close();
                string sortie = process.StandardOutput.ReadToEnd();
                string erreur = process.StandardError.ReadToEnd();
                process.WaitForExit();
                out_cmdResult = erreur.Length > 0 ? erreur : sortie;

                foreach (string ligne in sortie.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] champs = ligne.Split('|');
                    // Rows look like "client|auth_value", and only an auth_value of 2 counts as
                    // granted.
                    bool autorise = champs.Length > 1 && champs[1].Trim() == "2";
                    // The service is matched by substring and the interface by exact package name.
                    // Several rows for one client combine with OR.
                    if (champs[0].Contains(LoginItemHelper.nomService))
                    {
                        out_accesService |= autorise;
                    }
                    else if (champs[0] == AppInfo.Current.PackageName)
                    {
                        out_accesIhm |= autorise;
                    }
                    else if (in_installedApimail && champs[0].Contains(LoginItemHelper.nomApimail))
                    {
                        // Apimail rows count only when it is installed. Any such row sets
                        // out_hasPermission, granted or not.
                        out_hasPermission = true;
                        out_permApimail |= autorise;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure all four flags stay false.
                out_cmdResult = ex.Message;
            }
        }
    }
}
