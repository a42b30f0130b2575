using CommunityToolkit.Maui;
using LocalNotifications.Platforms.MacCatalyst;

namespace compagnonMac;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit();

		// A single instance for the app, so the permission flag and message counter are shared.
		builder.Services.AddSingleton<INotificationManagerService, NotificationManagerService>();

		return builder.Build();
	}
}
