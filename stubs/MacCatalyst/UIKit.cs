// Remplaçant de UIKit (Mac Catalyst) : l'application, ses scènes et l'appareil.
using Foundation;

namespace UIKit
{
	public class UIApplication : NSObject
	{
		public static UIApplication SharedApplication { get; } = new UIApplication();

		public NSSet<UIScene> ConnectedScenes { get; } = new NSSet<UIScene>();

		// Sur un Mac, UIKit lance ici la boucle de l'application ; l'hôte joue ce rôle
		public static void Main(string[] args, string principalClassName, Type delegateType)
			=> MacCatalyst.Hote.Main(args, delegateType);
	}

	public class UIScene : NSObject
	{
		public UISceneSession Session { get; } = new UISceneSession();
	}

	public class UISceneSession : NSObject
	{
		public string PersistentIdentifier { get; } = Guid.NewGuid().ToString();
	}

	public class UISceneConnectionOptions : NSObject
	{
	}

	public class UIDevice : NSObject
	{
		public static UIDevice CurrentDevice { get; } = new UIDevice();

		// Identifiant stable pour ce Mac et cet éditeur : dérivé de la machine
		public NSUuid IdentifierForVendor { get; } = new NSUuid(new Guid(System.Security.Cryptography.MD5.HashData(
			System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/compagnon"))));

		public string SystemName => "macOS";

		public string SystemVersion => Microsoft.Maui.Devices.DeviceInfo.Current.VersionString;
	}
}
