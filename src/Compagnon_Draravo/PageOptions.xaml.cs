/*
 * Shows and edits the app's options through the shared appdata.MyData.options object, which is the
 * page's binding context. Each time the page appears it polls for communication readiness, then
 * copies proxy and logging settings from the loaded XML options into that shared object. The trace
 * button flips logging between "debug" and "none", applies it and saves it. The proxy button asks
 * for a code and opens the proxy page only when the expected value is typed.
 */
using appdata = TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.tacheLib;
using compagnonMac.libdraravo;
using System;

namespace Compagnon_Draravo;

public partial class PageOptions : ContentPage
{
    public PageOptions()
    {
        InitializeComponent();
        // Hooked to Appearing rather than run once, so the options reload every time the page is
        // shown.
        this.Appearing += PageOptions_Appearing;

    }

    private async void PageOptions_Appearing(object sender, EventArgs e)
    {
        int cpt = 0;

        this.BindingContext = appdata.MyData.options;

        appdata.MyData.options.AttenteInit = !appdata.MyData.data.comPrete;

        appdata.MyData.options.FinInit = appdata.MyData.data.comPrete;

        // Polls once per second and gives up after 20 waits (cpt reaches 21), so this waits about
        // 20 seconds at most.
        while (!appdata.MyData.data.comPrete) 
        {
            cpt++;

            if (cpt > 20) break;

            await Task.Delay(1000);
        
        }

        appdata.MyData.options.AttenteInit = false;
        // When the wait timed out, AttenteInit and FinInit both end false.
        appdata.MyData.options.FinInit = appdata.MyData.data.comPrete;


        if ( appdata.MyData.data.comPrete)
        {
            CXmlOptions xmlOptions = CTaskDraravo.loadOptions();

            // When loading fails, the bound values keep whatever they held before.
            if ((xmlOptions != null) && (xmlOptions.entete.Errno == CConstanteErreur.eRetour_ok))
            {
                appdata.MyData.options.ProxyEnabled = xmlOptions.useProxy();
                appdata.MyData.options.ProxyDefault = xmlOptions.useSystemProxy();
                appdata.MyData.options.ProxyCustom  = !xmlOptions.useSystemProxy();

                appdata.MyData.options.ProxyIP = xmlOptions.proxyURL;
                appdata.MyData.options.ProxyPort = xmlOptions.proxyPort;
                appdata.MyData.options.ProxyUser = xmlOptions.username;
                appdata.MyData.options.ProxyMdp = xmlOptions.password;

                appdata.MyData.options.LogLevel = xmlOptions.logLevel;
                appdata.MyData.options.LogFolder = xmlOptions.logFolder;
                appdata.MyData.options.ActiveTrace = xmlOptions.isActive();

            }
        }
       


    }

    private void trace_Clicked(object sender, EventArgs e)
    {
        appdata.MyData.options.ActiveTrace = !appdata.MyData.options.ActiveTrace;

        appdata.MyData.options.LogFolder = CStorage.logOutput;
        // The folder is always reset to CStorage.logOutput, whatever was loaded.
        appdata.MyData.options.LogLevel = appdata.MyData.options.ActiveTrace ? "debug" : "none";

        CTaskDraravo.activeLog(appdata.MyData.options.LogLevel,
                                appdata.MyData.options.LogFolder,
                                appdata.MyData.options.MaxLogSize);



        // All three values are staged before saveOptions is called.
        CTaskDraravo.updateOption("logLevel", appdata.MyData.options.LogLevel);
        CTaskDraravo.updateOption("logFolder", appdata.MyData.options.LogFolder);
        CTaskDraravo.updateOption("maxLogSize", appdata.MyData.options.MaxLogSize);
        CTaskDraravo.saveOptions();
    }

    private async void proxy_Clicked(object sender, EventArgs e)
    {
        string result = await DisplayPromptAsync("Accès réservé", "Saisissez le code", "Valider", "Annuler");

        // Any other entry, or null from Annuler, matches no case and does nothing.
        switch (result)
        {
            case "33700" :
                await Shell.Current.GoToAsync("PageProxy");
                break;
        }
    }

  
}
