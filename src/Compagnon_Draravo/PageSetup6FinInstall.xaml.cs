using TalleNex.appdata;

namespace Compagnon_Draravo;

public partial class PageSetup6FinInstall : ContentPage
{
	public PageSetup6FinInstall()
	{
		InitializeComponent();
	}

	// Adresse donnée par le service à la fin du téléchargement (étape 8)
	private async void questionnaire_Clicked(object sender, EventArgs e)
	{
		if (Uri.TryCreate(MyData.startFromUrl.install.urlQuestionnaire, UriKind.Absolute, out Uri url))
		{
			await Launcher.Default.OpenAsync(url);
		}
	}

	private async void retour_Clicked(object sender, EventArgs e)
	{
		// La page principale relit les utilisateurs installés
		MyData.data.appInitialisee = false;
		await Shell.Current.GoToAsync("//MainPage");
	}
}
