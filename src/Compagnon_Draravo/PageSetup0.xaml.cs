using Microsoft.Maui.ApplicationModel;
using System;

namespace Compagnon_Draravo;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageSetup0 : ContentPage
{
	public PageSetup0()
	{
		InitializeComponent();
	}

    private async void startInstall_Clicked(object sender, EventArgs e)
    {
        // Opens the sign-in page outside the app; this page never moves the wizard onward.
        await Launcher.OpenAsync("https://www.messagerie-sante.example/connexion");
    }
}
