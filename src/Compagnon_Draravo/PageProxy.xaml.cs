/*
 * Lets the user choose between a direct connection, the system's default proxy or a custom proxy,
 * and applies that choice to the companion. The page's bindings read and write the shared
 * MyData.options object, and the button handlers change its state. Settings are first sent one by
 * one through CTaskDraravo.updateOption, and only after that succeeds are they persisted with
 * CTaskDraravo.saveOptions. The proxy paths go through testConnexionProxy, which checks the
 * settings, sends them, pings, and then saves and returns to the main page when the ping succeeds
 * or the user chooses to save anyway. The Entry handlers keep the numeric fields within range as
 * the user types.
 */
using TalleNex.appdata;
using TalleNex.tacheLib;
using System.Net.NetworkInformation;
using compagnonMac.libdraravo;
using CommunityToolkit.Maui.Behaviors;

namespace Compagnon_Draravo;

public partial class PageProxy : ContentPage
{

	public PageProxy()
	{
		InitializeComponent();
		// The options are reinitialised on every appearance, not only at construction, so
		// returning to the page resets any unsaved edits.
		Appearing += PageProxy_Appearing;
        // Every handler mutates this same shared object, so changes made through the setters are
        // what the bindings display.
        BindingContext = MyData.options;
	}
    private void PageProxy_Appearing(object sender, EventArgs e)
    {
        MyData.options.initOptions();
    }

    private void retour_Clicked(object sender, EventArgs e)
    {

    }

    private async void annuler_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//MainPage");
    }

    private void proxy_Clicked(object sender, EventArgs e)
    {
        // This only changes state in the options object; nothing is sent or saved here.
        MyData.options.setConnexionProxy();  
    }

    private async void direct_Clicked(object sender, EventArgs e)
    {
        MyData.options.setConnexionDirect();
        // Each helper shows its own error alert, so this handler stops silently on failure: no
        // save without a successful send, and no navigation without a successful save.
        bool retour=await updateOptions();
        if (retour)
        {
            bool retourSave = await sauvegardeOptions();
            if (retourSave)
            {
                await Shell.Current.GoToAsync("//MainPage");
            }
        }
    }

    private async void proxyDefaut_Clicked(object sender, EventArgs e)
    {
        MyData.options.setProxyDefaut();
        // Sending, pinging and saving are all handled inside testConnexionProxy.
        await testConnexionProxy();
    }

    private void proxyCustom_Clicked(object sender, EventArgs e)
    {
        MyData.options.setProxyCustom();
	}

	private async void testProxyCustom_Clicked(object sender, EventArgs e)
	{
		// Vérifier les données saisies
		if(MyData.options.ProxyUser == string.Empty)
		{
            await DisplayAlert("Erreur de saisie", "Veuillez saisir un nom d'utilisateur", "Ok");
            return;
        }
		if (MyData.options.ProxyMdp == string.Empty)
		{
            await DisplayAlert("Erreur de saisie", "Veuillez saisir un mot de passe", "Ok");
            return;
        }
        if (!MyData.options.setIp())
		{
			await DisplayAlert("Erreur de saisie", "Veuillez saisir l'adresse IP du Proxy", "Ok");
			return;
        }
        if (!MyData.options.setPort(	))
        {
            await DisplayAlert("Erreur de saisie", "Veuillez saisir le port du Proxy", "Ok");
            return;
        }
        await testConnexionProxy();
    }


    /// <summary>
    /// The log level and useProxy are sent in every case. useSystemProxy is sent only when the
    /// proxy is enabled, and the four custom fields only when the system proxy is not used. The
    /// result is true only if every call that was made returned eRetour_ok. Any exception makes it
    /// false, and the alert is shown here rather than by callers.
    /// </summary>
    private async Task<bool> updateOptions()
    {
        // Envoyer les options à l'draravo
        bool paramOption = false;
        bool paramProxyOk = false;

        try
        {
            ackNonQuery retourLogLevel = CTaskDraravo.updateOption("activeLog", MyData.options.LogLevel);
            ackNonQuery retourUseProxy = CTaskDraravo.updateOption("useProxy", MyData.options.ProxyEnabled);
            paramOption = retourLogLevel.entete.Errno == CConstanteErreur.eRetour_ok && retourUseProxy.entete.Errno == CConstanteErreur.eRetour_ok;
            if (MyData.options.ProxyEnabled)
            {
                ackNonQuery retourUseSystemProxy = CTaskDraravo.updateOption("useSystemProxy", MyData.options.ProxyDefault);
                if (!MyData.options.ProxyDefault)
                {
                    ackNonQuery retourIP = CTaskDraravo.updateOption("proxyURL", MyData.options.ProxyIP);
                    ackNonQuery retourPort = CTaskDraravo.updateOption("proxyPort", MyData.options.ProxyPort);
                    ackNonQuery retourUser = CTaskDraravo.updateOption("username", MyData.options.ProxyUser);
                    ackNonQuery retourPassword = CTaskDraravo.updateOption("password", MyData.options.ProxyMdp);

                    paramProxyOk = ((retourUseSystemProxy.entete.Errno == CConstanteErreur.eRetour_ok) && (retourIP.entete.Errno == CConstanteErreur.eRetour_ok)  && (retourPort.entete.Errno == CConstanteErreur.eRetour_ok) && (retourUser.entete.Errno == CConstanteErreur.eRetour_ok) && (retourPassword.entete.Errno == CConstanteErreur.eRetour_ok));
                }
                else
                {
                    paramProxyOk = retourUseSystemProxy.entete.Errno == CConstanteErreur.eRetour_ok;
                }
            }
            else
            {
                // With the proxy disabled, nothing proxy-related was sent, so there is nothing
                // more to check.
                paramProxyOk = true;
            }
        }
        catch(Exception) 
        {
            paramOption = false;
            paramProxyOk = false;
        }
        if (!paramOption || !paramProxyOk)
        {
            await DisplayAlert("Erreur d'envoi des paramètres", "Le paramétrage du compagnon a échoué", "Ok");
        }
        return (paramOption && paramProxyOk);
    }

    /// <summary>
    /// An exception from saveOptions is treated the same as a non-ok Errno: an alert is shown and
    /// the method returns false.
    /// </summary>
    private async Task<bool> sauvegardeOptions()
    {
        // Sauvegarder les paramètres

        bool resSave = false;

        try 
        {
            ackNonQuery retourBdd = CTaskDraravo.saveOptions();
            resSave = retourBdd.entete.Errno == CConstanteErreur.eRetour_ok;

        }
        catch (Exception) 
        {
            resSave = false;
        }
        if (!resSave) 
        {
            await DisplayAlert("Erreur de sauvegarde des paramètres", "L'enregistrement des paramètres compagnon a échoué", "Ok");
        }
        return resSave;
    }
    /// <summary>
    /// The return value tells whether a save was attempted, not whether it succeeded; a failed save
    /// leaves the user on this page.
    /// </summary>
    private async Task<bool> testConnexionProxy()
    {
        // Sauvegarde / Ne pas sauvegarder
        bool sauver = false;
        bool tester = false;

        // Vérifier les paramètres en cas d'un proxy perso
        if (MyData.options.ProxyEnabled && !MyData.options.ProxyDefault)
        {
            // For a custom proxy, parametresChanges must return true, otherwise the method alerts
            // and returns false without sending anything.
            if (!MyData.options.parametresChanges())
            {
                await DisplayAlert("Erreur de paramètres", "Les paramètres de proxy sont incorrects", "Ok");
            }
            else
            {
                tester = true;
            }
        }
        else
        {
            tester = true;
        }
        // Envoyer les paramètres à l'draravo
        if (tester)
        {
            bool res = await updateOptions();
            if (res)
            {
                // Tester la connectivité

                MyData.options.SelectChoixConnexion = false;
                MyData.options.SelectTypeProxy = false;
                MyData.options.SelectParamCustomProxy = false;
                MyData.options.SelectTestConnexion = true;

                await Task.Delay(100);
                bool connexion = MyData.options.testPing(out string info);
                // All four panel flags are cleared once the ping has finished, whatever its
                // outcome.
                MyData.options.SelectChoixConnexion = false;
                MyData.options.SelectTypeProxy = false;
                MyData.options.SelectParamCustomProxy = false;
                MyData.options.SelectTestConnexion = false;

                if (connexion)
                {
                    // On success the one-second pause comes before saving.
                    await Task.Delay(1000);
                    sauver = true;
                }
                else
                {
                    // DisplayAlert returns true for the accept button, "Modifier". In that case
                    // the options are reloaded, nothing is saved and the method returns false.
                    // Choosing "Enregistrer quand même" saves despite the failed ping.
                    bool res2 = await DisplayAlert("Erreur de connexion", info, "Modifier", "Enregistrer quand même");
                    if (res2)
                    {
                        MyData.options.initOptions();
                        CTaskDraravo.loadOptions();
                    }
                    else
                    {
                        sauver = true;
                    }
                }
            }
        }
        // Sauvegarder les paramètres
        if (sauver)
        {
            bool resSave = await sauvegardeOptions();
            if (resSave)
            {
                // Réinititialiser la connexion en Bdd
                MyData.data.appInitialisee = false;
                await Task.Delay(1000);
                await Shell.Current.GoToAsync("//MainPage");
            }
        }
        return sauver;
    }
    private void ip_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Text that does not parse as an integer, including an empty field, is kept. A parsed
        // value outside 0–255 is reverted; for example, typing "2567" after "256" restores "256".
        if (int.TryParse(e.NewTextValue, out int newInt))
        {
            // if a value of something like 4243 is entered newInt would be 4243
            if ((newInt < 0) || (newInt > 255))
            {
                // Revenir à la valeur précédente
                Entry entry = (Entry)sender;
                entry.Text = e.OldTextValue;
            }
        }
    }

    private void port_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The valid range is 1–65535, so "0" or "65536" reverts to the previous text while an
        // empty field is accepted.
        if (int.TryParse(e.NewTextValue, out int newInt))
        {
            // if a value of something like 4243 is entered newInt would be 4243
            if ((newInt < 1) || (newInt > 65535))
            {
                // Revenir à la valeur précédente
                Entry entry = (Entry)sender;
                entry.Text = e.OldTextValue;
            }
        }
    }

    private void hidePassword_Clicked(object sender, EventArgs e)
    {
        MyData.options.togglePwd();
    }

    private async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // The IsLoaded check keeps change events raised before the page has loaded from saving the
        // preference or showing the alert.
        if (IsLoaded)
        {
            MyData.pref.webSocket.save(e.Value);
            MyData.pref.webSocket.save();
            await DisplayAlert("Attention", "Ce paramètre prend effet au redémarrage du compagnon", "Ok");
        }
    }
}
