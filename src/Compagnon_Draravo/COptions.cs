using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Compagnon_Draravo;

public partial class COptions : ObservableObject
{
	// 1 : choix connexion
	// 2 : choix type proxy
	// 3 : paramètres proxy custom
	// 4 : tester la connexion Norretro
	// 5 : enregistrer les paramètres
	// 6 : fin de la saisie
	private int etape = 1;

	[ObservableProperty] bool attenteInit = true;
	[ObservableProperty] bool finInit = false;
	[ObservableProperty] bool changement;
	[ObservableProperty] bool activeTrace;
    [ObservableProperty] string logLevel = "";
	[ObservableProperty] string logFolder = "";
	[ObservableProperty] string maxLogSize = "5";
	[ObservableProperty] int logLevelIndex = 1;
	[ObservableProperty] System.Collections.Generic.List<string> optionsLog = ["alert", "all", "critical", "debug", "error", "warn", "verbose", "notice", "info", "fatal"];
	[ObservableProperty] bool proxyEnabled;
	[ObservableProperty] bool proxyDefault = true;
	[ObservableProperty] bool proxyCustom;
	[ObservableProperty] string proxyIP = "";
	[ObservableProperty] string proxyPort = "";
	[ObservableProperty] string proxyUser = "";
	[ObservableProperty] string proxyMdp = "";
	[ObservableProperty] string proxyIp1 = "";
	[ObservableProperty] string proxyIp2 = "";
	[ObservableProperty] string proxyIp3 = "";
	[ObservableProperty] string proxyIp4 = "";
	[ObservableProperty] bool hidePwd = true;
	[ObservableProperty] bool canGoBack;
	// sélection détail panneau "Choix de la connexion"
	[ObservableProperty] bool selectChoixConnexion;
	// sélection détail panneau "Choix du type de proxy"
	[ObservableProperty] bool selectTypeProxy;
	// sélection détail panneau "Paramètres du proxy custom"
	[ObservableProperty] bool selectParamCustomProxy;
	// sélection détail panneau "Test de la connexion Draravo"
	[ObservableProperty] bool selectTestConnexion;
	// sélection détail panneau "Enregistrer les paramètres"
	[ObservableProperty] bool selectEnregistrer;
	// sélection détail panneau "Fin de la saisie"
	[ObservableProperty] bool selectFin;
	[ObservableProperty] bool webSocket;
	[ObservableProperty] bool webSocketSsl;


	// constructeur
	public COptions()
	{
	}

	internal void initOptions()
	{
		// initialisation des options
		SelectChoixConnexion = true;
		SelectTypeProxy = false;
		SelectParamCustomProxy = false;
	}


	// sélection d'une connexion directe
	public void setConnexionDirect()
	{
		// connexion direct sans proxy
		ProxyEnabled = false;
		// Neither proxy mode stays selected when the connection is direct.
		ProxyDefault = false;
		ProxyCustom = false;
	}

	// sélection d'une connexion indirecte via proxy
	internal void setConnexionProxy()
	{
		// connexio via proxy
		ProxyEnabled = true;
		// affiche le panneau de choix du type de proxy
		SelectChoixConnexion = false;
		SelectTypeProxy = true;
		SelectParamCustomProxy = false;
	}

	// sélection d'une connexion indirecte via proxy windows
	public void setProxyDefaut()
	{
		// connexio via proxy
		ProxyEnabled = true;
		ProxyDefault = true;
		ProxyCustom = false;
	}

	internal void setProxyCustom()
	{
		// Picking a custom proxy masks the password again and fills the four address fields from
		// the stored address before its panel is shown.
		ProxyEnabled = true;
		ProxyDefault = false;
		ProxyCustom = true;
		HidePwd = true;
		getIp();
		// initalisation affichage
		SelectChoixConnexion = false;
		SelectTypeProxy = false;
		SelectParamCustomProxy = true;
	}

	public void getIp()
	{
		// Empty parts are dropped, so "10..0.1" yields only three parts. A part missing from the
		// address keeps its previous value in its field instead of being cleared.
		string[] spliter = ProxyIP.Split(['.'], StringSplitOptions.RemoveEmptyEntries);
		if (spliter.Length > 0)
		{
			ProxyIp1 = spliter[0];
			if(spliter.Length > 1)
			{
				ProxyIp2 = spliter[1];
				if (spliter.Length > 2)
				{
					ProxyIp3 = spliter[2];
					if (spliter.Length > 3)
					{
						ProxyIp4 = spliter[3];
					}
				}
			}
		}
    }

    public bool setIp()
    {
        bool res = valideIp(ProxyIp1) && valideIp(ProxyIp2) && valideIp(ProxyIp3) && valideIp(ProxyIp4);
        // ProxyIP is rewritten only when all four parts are valid. On any failure it keeps its old
        // value, so a later ping still targets the last accepted address.
        if (res) ProxyIP = string.Join(".", ProxyIp1, ProxyIp2, ProxyIp3, ProxyIp4);
        return res;
    }

    private bool valideIp(string in_ip)
    {
        bool res = false;
        // Each part must be digits only, from 0 to 255: no sign and no spaces, since the part is
        // joined into ProxyIP unchanged.
        if (int.TryParse(in_ip, System.Globalization.NumberStyles.None, null, out int ip))
        {
            res = ip >= 0 && ip < 256;
        }
        return res;
    }

    public bool setPort()
    {
        bool valeurOk = false;
        if (int.TryParse(ProxyPort, out int resInt))
        {
            // Port 0 passes this range check, which accepts 0 to 65535. The port is only checked
            // here and never stored or converted.
            valeurOk = resInt >= 0 && resInt < 65536;
        }
        return valeurOk;
    }

    internal bool parametresChanges()
    {
		// Both checks run before they are combined, so the address is rebuilt even when the port
		// is invalid.
		bool valideIp = setIp();
		bool valeurOk = setPort();
        Changement = valideIp && valeurOk;
        return Changement;
    }

    internal bool testPing(out string out_res)
    {
        out_res = "Test en cours";
        try
        {
            using Ping pingSender = new();
            PingOptions options = new()
            {
                DontFragment = true
            };
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 10000; // Timeout in milliseconds
            // Ping uses ICMP and goes to the proxy host only, not to its port. Send blocks the
            // caller for up to the 10-second timeout.
            PingReply reply = pingSender.Send(ProxyIP, timeout, buffer, options);
            // A non-success status is reported by name, such as TimedOut. A ping exception, such
            // as an unresolvable host, is reported by its message instead.
            out_res = reply.Status.ToString();
            return reply.Status == IPStatus.Success;
        }
        catch(Exception ex)
        {
            out_res = ex.Message;
            return false;
        }
    }

	internal void togglePwd()
	{
		HidePwd = !HidePwd;
	}
}
