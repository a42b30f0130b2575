/*
 * A MAUI page whose tap handler runs the macOS open command on a System Settings URL.
 */
namespace Compagnon_Draravo.GestionInstall;
using System.Diagnostics;
public partial class PageAideStart : Microsoft.Maui.Controls.ContentPage
{
	public PageAideStart()
	{
		InitializeComponent();
	}

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        
#pragma warning disable CA1416 // Valider la compatibilité de la plateforme
        // CA1416 is suppressed around this call because Process.Start is not supported on every
        // MAUI target; it needs the macOS open command.
        Process.Start("open", "x-apple.systempreferences:com.apple.LoginItems-Settings.extension");
#pragma warning restore CA1416 // Valider la compatibilité de la plateforme
    }
}
