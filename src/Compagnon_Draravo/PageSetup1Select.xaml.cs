using System;

namespace Compagnon_Draravo;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageSetup1Select : ContentPage
{
	public PageSetup1Select()
	{
		InitializeComponent();
	}
    /// <summary>
    /// Button and frame-tap handlers must pass the same sendsms value for the same answer, or the
    /// result depends on where the user taps.
    /// </summary>
    private async void smsRecu_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageSetup2Install?sendsms=false");
    }

    private async void smsNonRecu_Clicked(object sender, EventArgs e)
    {
        // true asks the install step to request a new SMS.
        await Shell.Current.GoToAsync("PageSetup2Install?sendsms=true");
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        
    }

    private async void TapsmsRecu_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("PageSetup2Install?sendsms=false");
    }

    private async void TapsmsNonRecu_Tapped(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("PageSetup2Install?sendsms=true");
    }
}
