using Foundation;
using LocalNotifications.Platforms.MacCatalyst;
using TalleNex.Commun;
using UIKit;
using UserNotifications;

namespace compagnonMac;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

	public static string GetOsVersion()
	{
		return UIDevice.CurrentDevice.SystemName + " " + UIDevice.CurrentDevice.SystemVersion;
	}

	public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
	{
		// Les notifications locales passent par NotificationReceiver, app au premier plan ou non
		UNUserNotificationCenter.Current.Delegate = new NotificationReceiver();
		return base.FinishedLaunching(application, launchOptions);
	}

	// Liens compagnon:// donnés par macOS
	public override bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options)
	{
		return CDecodeUrl.init(url.AbsoluteString);
	}
}
