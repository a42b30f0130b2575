/*
 * Holds the app's folder paths in static fields computed once at type initialization, along with
 * helpers for tagged text, copying a packaged asset to disk, deleting JPEG files from the data
 * folder, and listing files recursively. getFiles clears the shared listeRep list and then calls
 * getDir, which fills it recursively, so two listings must not run at once. Most helpers catch
 * exceptions and report failure through a return value or a text entry.
 */
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TalleNex.Commun
{
    public  static class CStorage
    {
        // Chemins des répertoires
        public static  string dataDir = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;
        public static  string cacheDir = Microsoft.Maui.Storage.FileSystem.Current.CacheDirectory;

        public static  string documentsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        public static  string keyfolder = Path.Combine(
                                documentsDir,
                                "DRARAVO2", "Clefs2");
        public static  string keyfolderV1 = "/Applications/Draravo Service/Clefs";
        public static  string keyfolderV1Legacy = "/Library/Preferences/Draravo/Clefs";
        public static  string pluginDir = "plugin";
        public static  string logOutput = "/Applications/compagnonservice";
        public static  String pathBase = Directory.GetCurrentDirectory();
        public static string fichierDb = "logCompagnon.db";
        /// <summary>
        /// in_markup goes into the regex unescaped, so characters such as '.' or '+' act as regex
        /// operators. The greedy .* does not cross newlines. Example:
        /// "&lt;a&gt;x&lt;/a&gt;&lt;a&gt;y&lt;/a&gt;" with "a" yields "x&lt;/a&gt;&lt;a&gt;y".
        /// </summary>
        public static bool tryGetMarkup(string in_texte, string in_markup, out string out_expr)
        {
            var reg = "<"+in_markup+">(.*)</" + in_markup + ">";
            var rg = new Regex(reg);
            var matcher = rg.Match(in_texte);
            if (matcher.Success)
            {
               out_expr  =  matcher.Groups[1].ToString();
                return true;
            }
            else
            {
                out_expr = "";
                return false;
            }
        }
        /// <summary>
        /// Example: addMarkup("x", "a") gives "&lt;a&gt;x&lt;/a&gt;", which tryGetMarkup reads back
        /// as "x" as long as the text has no newline.
        /// </summary>
        public static string addMarkup(string in_text, string in_markup)
        {
            string? retour = $"<{in_markup}>{in_text}</{in_markup}>";
            return retour;
        }

        /// <summary>
        /// Copies a file packaged with the app into in_chemin under the same name, overwriting any
        /// existing copy. It returns true once written; otherwise it passes the exception to
        /// CGestionErreur.ajouteErreur and returns false.
        /// </summary>
        public static async Task<bool> LoadMauiAsset(string in_nomFichier, string in_chemin)
        {
            try
            {
                // Recherche le fichier dans les applications     
                using var stream = await FileSystem.OpenAppPackageFileAsync(in_nomFichier);
                // Copie le fichier en mémoire     
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole asset is held in memory before writing.
                    stream.CopyTo(ms);
                    data = ms.ToArray();
                    ms.Dispose();
                }
                if (!Directory.Exists(in_chemin))
                {
                    Directory.CreateDirectory(in_chemin);
                }
                if (Directory.Exists(in_chemin))
                {
                    String fileName = Path.Combine(in_chemin, in_nomFichier);
                    File.WriteAllBytes(fileName, data);
                    return true;
                }
            }
            catch (Exception ex)
            {
               CGestionErreur.ajouteErreur(ex);
            }
            return false;
        }
        /// <summary>
        /// Deletes .jpg files only at the top level of dataDir. The first failure ends the loop
        /// silently and leaves the remaining files in place.
        /// </summary>
        public static  void effaceData()
        {
            try
            {
                string[] files = Directory.GetFiles(CStorage.dataDir, "*.jpg");
                foreach (string filePath in files)
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns whether the folder exists after the call, creating it if needed; any exception
        /// gives false.
        /// </summary>
        public static bool verifieDir(string in_dir)
        {
            try
            {
                if (!Directory.Exists(in_dir))
                {
                    Directory.CreateDirectory(in_dir);
                }
                return Directory.Exists(in_dir);
            }
            catch (Exception)
            {

                return false;
            }
          
        }
        private static List<string> listeRep =  new List<string>();
        /// <summary>
        /// Recursive walk that accumulates into a static list, cleared by getFiles before each walk.
        /// An unreadable folder adds its error message in place of a path.
        /// </summary>
        private static  void getDir(string in_dir)
        {
            // Only the first call of a walk seeds the root, because later calls add just
            // subfolders. Example: root A containing A/B and A/B/C gives [A, A/B, A/B/C].
            if (listeRep.Count == 0)
            {
                listeRep.Add(in_dir);
            }
            try
            {
                List<string> listeSubDir = Directory.GetDirectories(in_dir).ToList();
                foreach (var item in listeSubDir)
                {
                    listeRep.Add(item);
                    getDir(item);
                }
            }
            catch (Exception p)
            {
                listeRep.Add(p.Message);
               
            }
        }
        /// <summary>
        /// Writes every file path under in_dir, one per line, with subfolders included. Error
        /// messages in listeRep are not directories, so they reach the output as lines of their
        /// own. An empty in_fileTxt skips the write.
        /// </summary>
        public static  void getFiles(string in_dir, string in_fileTxt)
        {
            List<FileInfo> listefiles = new List<FileInfo>();
            List<string> listeStringRetour = new List<string>();
            listeRep.Clear();
            getDir(in_dir);
            foreach (var item in listeRep)
            {
                if (Directory.Exists(item))
                {
                    try
                    {
                        // In .NET the "*.*" pattern also matches files with no extension.
                        string[] fileArray = Directory.GetFiles(item, "*.*");
                        foreach (var item2 in fileArray)
                        {
                            listefiles.Add(new FileInfo(item2));
                            listeStringRetour.Add(item2);
                        }
                    }
                    catch (Exception p)
                    {
                        // Un dossier illisible donne son message, comme dans getDir
                        listeStringRetour.Add(p.Message);
                    }
                }
                else
                {
                    listeStringRetour.Add(item);
                }
            }
            if (in_fileTxt!=string.Empty)
            {
                // WriteAllLines overwrites an existing file.
                File.WriteAllLines(in_fileTxt, listeStringRetour);
            }
           
        }



    }

}
