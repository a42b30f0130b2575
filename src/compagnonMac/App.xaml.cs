using CommunityToolkit.Mvvm.Messaging;
using Compagnon_Draravo;
using TalleNex.appdata;
using TalleNex.Commun;

namespace compagnonMac;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		// Installation demandée par un lien ou pour l'année suivante
		WeakReferenceMessenger.Default.Register<CInstall>(this, async (r, m) =>
		{
			MyData.startFromUrl.install = m;
			await Shell.Current.GoToAsync(nameof(PageSetup1Select));
		});

		// Lien sendmessage : le courrier est composé avec ses pièces jointes
		WeakReferenceMessenger.Default.Register<CMessageFromUrl>(this, async (r, m) =>
		{
			EmailMessage message = new EmailMessage
			{
				To = new List<string> { m.to },
				Subject = m.sujet,
				Body = m.data,
				Attachments = m.listePj.Where(pj => pj != string.Empty).Select(pj => new EmailAttachment(pj)).ToList()
			};
			await Email.Default.ComposeAsync(message);
		});

		// Titre d'une notification touchée
		WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
		{
			await Shell.Current.GoToAsync(nameof(PageNotifListe));
		});
	}

	protected override Window CreateWindow(IActivationState activationState)
	{
		return new Window(new AppShell());
	}
}
