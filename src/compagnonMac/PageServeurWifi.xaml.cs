/*
 * Serves the files of the key folder over HTTP to a phone that scans a QR code. When the page
 * appears, DemarreServeur starts an HttpListener on a URL built by the model, retrying with new
 * URLs, and then runs TaskServeurHTTP on a background task. That loop reads each request's query:
 * appid must match, liste returns file names and sizes, download returns a file's bytes, and stop
 * ends the transfer and returns to the main page. Leaving the page or pressing redo cancels the
 * shared token source, and redo waits for Listening to drop before it restarts.
 */
using System.Net;
using System.Text;
using System.Web;
using TalleNex.Commun;
using Microsoft.Maui.ApplicationModel;

namespace compagnonMac
{
    public partial class PageServeurWifi : ContentPage
    {
        public ModelTransfert mTransfert = new();
        private const string AppId = "<APP_ID>";
        /// <summary>
        /// Becomes true only once Start succeeds, and decides whether the background loop is
        /// launched.
        /// </summary>
        private bool listenerOk = false;
        private HttpListener? listener;
        private CancellationTokenSource? cts;

        public PageServeurWifi()
        {
            InitializeComponent();
            BindingContext = mTransfert;

            Appearing += PageServeurWifi_Appearing;
            Disappearing += PageServeurWifi_Disappearing;
            Loaded += PageServeurWifi_Loaded;
        }

        private void PageServeurWifi_Appearing(object? sender, EventArgs e) => DemarreServeur();

        /// <summary>
        /// Cancels the running loop through its token and drops the reference, so a second call
        /// does nothing until DemarreServeur creates a new source.
        /// </summary>
        private void AnnuleCts()
        {
            if (cts != null)
            {
                cts.Cancel();
                cts = null;
            }
        }

        private void DemarreServeur()
        {
            // The first attempt calls genereUrl(false) and later ones call genereUrl(true). After
            // 100 failures the loop stops with an error message and listenerOk stays false, so no
            // server task starts.
            int retry = 0;
            bool encore = true;

            mTransfert.Listening = false;
            listenerOk = false;
            while (encore)
            {
                mTransfert.genereUrl(retry > 0);
                try
                {
                    listener = new HttpListener();
                    listener.Prefixes.Add(mTransfert.UrlServeur);
                    listener.Start();
                    listenerOk = true;
                    encore = false;
                    mTransfert.Message = "Depuis votre smartphone, scannez ce QR Code";
                }
                catch (Exception ex)
                {
                    listener.Close();
                    mTransfert.Message = ex.Message;
                    retry++;
                    if (retry == 100)
                    {
                        encore = false;
                        mTransfert.Message = "Le serveur ne peut pas démarrer. Vérifiez vos connexions.";
                    }
                }
            }

            if (listenerOk && listener != null)
            {
                mTransfert.genereQrcode();
                cts = new CancellationTokenSource();
                // The loop receives its own token source and listener as arguments, so it keeps
                // working on that pair even if a restart replaces the fields.
                _ = Task.Run(async () => await TaskServeurHTTP(cts, listener));
            }
        }

        private void PageServeurWifi_Disappearing(object? sender, EventArgs e)
        {
            // Clearing Listening ends the loop after the current request, and cancelling the token
            // interrupts a pending wait for a request.
            mTransfert.Listening = false;
            AnnuleCts();
        }

        private void PageServeurWifi_Loaded(object? sender, EventArgs e)
        {
        }

        private async Task TaskServeurHTTP(CancellationTokenSource in_cts, HttpListener in_listener)
        {
            bool finTransfert = false;
            mTransfert.Listening = true;
            mTransfert.WaitScan = true;
            // This is a deferred query, so it reads the directory again each time it is
            // enumerated, and liste and download see the folder's current contents.
            var fichiersClefs = System.IO.Directory.EnumerateFiles(CStorage.keyfolder).Select(f => new System.IO.FileInfo(f));

            try
            {
                while (mTransfert.Listening && !finTransfert)
                {
                    // Cancelling the token ends this wait with an exception, which leaves the loop
                    // through the catches below.
                    var context = await in_listener.GetContextAsync().WaitAsync(in_cts.Token);

                    var request = context.Request;
                    var response = context.Response;
                    byte[] buffer = [];

                    mTransfert.Message = "Traitement requête";

                    UriBuilder myUri = new(request.Url!);
                    var query = HttpUtility.ParseQueryString(myUri.Query);
                    string responseString = "";
                    bool appvalide = false;
                    bool requeteinvalide = false;

                    // Every parameter is handled in order, so one request can combine several, and
                    // a later parameter's text replaces an earlier one's.
                    foreach (var param in query)
                    {
                        string nom = param.ToString()!;
                        var valeur = query[nom] ?? string.Empty;

                        switch (nom)
                        {
                            case "appid":
                                // Exact, case-sensitive match.
                                appvalide = valeur.Equals(AppId, StringComparison.Ordinal);
                                break;

                            case "liste":
                                // For example, files a.key of 120 bytes and b.key of 64 bytes give
                                // "a.key:120;b.key:64".
                                responseString = string.Join(";", fichiersClefs.Select(f => $"{f.Name}:{f.Length}"));
                                break;

                            case "download":
                                {
                                    string nomFichier = valeur;
                                    mTransfert.Message = "Transfert " + nomFichier;

                                    // Only names found in the folder listing are served, so a name
                                    // that contains path parts matches no entry.
                                    var fichierValable = fichiersClefs.FirstOrDefault(f => f.Name.Equals(nomFichier, StringComparison.Ordinal));
                                    if (fichierValable != null && System.IO.File.Exists(fichierValable.FullName))
                                        buffer = await System.IO.File.ReadAllBytesAsync(fichierValable.FullName);
                                    else
                                        responseString = $"{nomFichier} n'existe pas";
                                }
                                break;

                            case "stop":
                                responseString = "OK";
                                mTransfert.Message = "Terminé";
                                finTransfert = true;
                                break;

                            default:
                                requeteinvalide = true;
                                break;
                        }
                    }

                    // A missing or wrong appid, or any unknown parameter, replaces the whole reply
                    // with an error text.
                    if (!appvalide || requeteinvalide)
                        responseString = $"{request.RawUrl} incorrecte";

                    // Non-empty text takes precedence over file bytes read by download. If the
                    // text is empty, the downloaded bytes or an empty body are sent.
                    if (!responseString.Equals(string.Empty))
                        buffer = Encoding.UTF8.GetBytes(responseString);

                    response.ContentLength64 = buffer!.Length;
                    var output = response.OutputStream;
                    output.Write(buffer!, 0, buffer!.Length);
                    output.Close();

                    mTransfert.WaitScan = false;
                    mTransfert.Message = "Merci de laisser le Compagnon sur cette page pendant le transfert." + Environment.NewLine + "Vous pouvez travailler normalement sur votre ordinateur.";
                }
            }
            catch (TaskCanceledException) { /* arrêt normal */ }
            catch (Exception ex) { mTransfert.Message = ex.Message; }

            // Seul le serveur courant est oublié : un redémarrage a pu en lancer un autre
            in_listener.Close();
            // A restart may already have put a new listener in the field, so the field and
            // Listening are cleared only when they still belong to this loop.
            if (listener == in_listener) { listener = null; mTransfert.Listening = false; }

            if (finTransfert)
            {
                mTransfert.Message = "Fin du transfert, retour au menu principal";
                // The pause keeps the message visible. The loop runs on a pool thread, so
                // navigation is sent to the main thread.
                await Task.Delay(2000);
                MainThread.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync("//MainPage"));
            }
        }

        /// <summary>
        /// Polls every 500 ms, up to 20 times (10 seconds), for the old loop to clear Listening,
        /// then restarts whether or not it has.
        /// </summary>
        private async void redo_Clicked(object? sender, EventArgs e)
        {
            int cptAttente = 0;
            AnnuleCts();
            mTransfert.Message = "Redémarrage...";
            while (mTransfert.Listening && cptAttente < 20)
            {
                await Task.Delay(500);
                cptAttente++;
            }
            DemarreServeur();
        }
    }
}
