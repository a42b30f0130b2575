using Compagnon_Draravo;
using TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.tacheLib;

namespace compagnonMac;

public partial class MainPage : ContentPage
{
	public MainPage()
	{
		InitializeComponent();
		BindingContext = MyData.mVm;
		// Appearing fires on every return to the page, so the appInitialisee flag keeps this work
		// to a single successful run.
		Appearing += MainPage_Appearing;
	}

	// Initialisation avec le service, refaite tant qu'elle n'a pas abouti
	private void MainPage_Appearing(object sender, EventArgs e)
	{
		if (MyData.data.appInitialisee)
		{
			return;
		}
		MyData.options.WebSocket = MyData.pref.webSocket.get();
		MyData.data.comPrete = CTaskDraravo.initDraravo(CStorage.keyfolder, CStorage.keyfolderV1, MyData.appInfo.AppId, MyData.pref.webSocket.get());
		if (MyData.data.comPrete)
		{
			CTaskDraravo.getLibVersion(out string version);
			MyData.appInfo.libversion = version;
			// Cleared first, so a re-initialisation (PageSetup6FinInstall resets appInitialisee)
			// does not duplicate users.
			MyData.mVm.Items.Clear();
			foreach (string nom in CTaskDraravo.initUserInstall())
			{
				MyData.mVm.Items.Add(new Ccertificat { Nom = nom });
			}
			MyData.notif = CTaskDraravo.getNotificationList().notification;
			MyData.mVm.CptNotification = CTaskDraravo.notifications_notificationUnreadCount();
			// The badge shows only when at least one notification is unread.
			MyData.mVm.NotificationActive = MyData.mVm.CptNotification > 0;
			MyData.data.installedApimail = CAccesComplet.presenceApimail();
			MyData.mVm.Titre = "Utilisateurs";
			MyData.mVm.InitErr = false;
			// Set only after every step above has succeeded. If any of them throws, the next
			// appearance retries.
			MyData.data.appInitialisee = true;
		}
		else
		{
			// Un nouvel essai refera la connexion
			CTaskDraravo.delDraravo();
			MyData.mVm.Titre = "Compagnon";
			MyData.mVm.InitErreurTexte = "La communication avec le service est impossible";
			MyData.mVm.InitErr = true;
		}
	}

	private async void utilisateur_Tapped(object sender, TappedEventArgs e)
	{
		if (sender is BindableObject b && b.BindingContext is Ccertificat certificat)
		{
			await Shell.Current.GoToAsync(nameof(DetailPage), new Dictionary<string, object> { { "Username", certificat.Nom } });
		}
	}

	private async void notifications_Tapped(object sender, TappedEventArgs e)
	{
		await Shell.Current.GoToAsync(nameof(PageNotifListe));
	}

	private async void support_Clicked(object sender, EventArgs e)
	{
		await Shell.Current.GoToAsync(nameof(PageSupport));
	}
}
