/*
 * Holds the bindable state of a key-installation screen, built on the CommunityToolkit MVVM base
 * class. Each [ObservableProperty] field makes the source generator create a public property (for
 * example _installEnCours becomes InstallEnCours) that raises PropertyChanged when its value
 * changes. The constructor then sets the starting progress, text and flag values through those
 * generated properties.
 */
using TalleNex.install;
using CommunityToolkit.Mvvm.ComponentModel;
using compagnonMac;

namespace TalleNex.Model;

public partial class ModelSetupCle : ObservableObject
{
	[ObservableProperty]
	private bool _installEnCours;

	[ObservableProperty]
	private bool _codeRenvoye;

	[ObservableProperty]
	string _debugEtat = "";

	[ObservableProperty]
	private double _valeurProgressionGlobale;

	[ObservableProperty]
	string _texteProgression = "";

	[ObservableProperty]
	string _txtSaisieCodeCourt = "";

	[ObservableProperty]
	string _txtActionSaisieCodeCourt = "";

	[ObservableProperty]
	private double _valeurProgressionChargement;
	
	[ObservableProperty]
	int _valeurIntProgressionChargement;

	[ObservableProperty]
	bool _saisieShortCode;

	[ObservableProperty]
	bool _DemandeEnvoiSms;

	[ObservableProperty]
	bool _retourPossible;
	
	[ObservableProperty]
	bool _progressActivityVisible;
	
	[ObservableProperty] 
	bool _progressBarVisible;

	[ObservableProperty] 
	bool _progressionVisible;

	[ObservableProperty]
	bool _attenteVisible;
	
	[ObservableProperty]
	ImageSource _imageSetup;

	[ObservableProperty]
	double _opaciteImage;

	[ObservableProperty]
	string _texteSetup = "";

	[ObservableProperty]
	string _titre = "Installation des clefs";

	[ObservableProperty]
	bool _enableAnimation;
	[ObservableProperty]
	bool _cancellable = true;
	[ObservableProperty]
	bool _modeDvp;

	[ObservableProperty]
	string _urlInstall = "";

	[ObservableProperty]
	bool _UrlCopiee;

	/// <summary>
	/// Plain field with no generated property, so changing it raises no PropertyChanged and no
	/// binding sees it. Code that checks it must read it directly.
	/// </summary>
	internal bool annulation = false;

	internal ModelSetupCle()
	{
		// The constructor assigns through the generated setters, which skip the notification when
		// the value is equal. Resetting TxtSaisieCodeCourt to "" therefore raises nothing, while
		// the new TexteProgression text does.
		TexteProgression = "Démarrage de l'installation des clefs";
		TxtSaisieCodeCourt = "";
		ValeurProgressionChargement = 0;
		ValeurProgressionGlobale = 0;
		InstallEnCours = false;
		EnableAnimation = true;
		RetourPossible = true;
		DemandeEnvoiSms = false;
		
		
	}
}
