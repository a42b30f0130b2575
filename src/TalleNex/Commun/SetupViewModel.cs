/*
 * Declares an error code valued 1000 and the setup steps, from plugin loading through SMS code
 * entry and download wait to success or failure.
 */
using System.Runtime.CompilerServices;
using System.Net.Http;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalleNex.Data;
using TalleNex.Commun;

namespace TalleNex.Commun
{
    public enum enumErreur { 
		ErreurLibDraravoNonTrouvee=1000
	};
}

namespace TalleNex.ViewModel
{
	/// <summary>
	/// Implicit values run 0 to 9 in declaration order, so inserting or reordering steps changes
	/// them.
	/// </summary>
	enum etatSetup
	{
		etape1ChargementPlugin,
	    etape2ChargementCle,
	    etape3DemandeEnvoiSms,
        etape4ShortCode,
	    etape5AttenteSaisieCode,
	    etape6LongCode,
	    etape7InstallCode,
	    etape8AttenteFinTelechargement,
	    etapeFinReussi,
	    etapeFinEchec
	}
}
