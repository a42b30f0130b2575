// Remplaçant des délégués MAUI de Mac Catalyst : ce que MAUI fait au lancement et à la connexion
// d'une scène, joué par l'hôte (stubs/MacCatalyst/Hote.cs).
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using UIKit;

namespace Microsoft.Maui
{
	public abstract class MauiUIApplicationDelegate : NSObject, IPlatformApplication
	{
		public static MauiUIApplicationDelegate Current { get; private set; }

		public IServiceProvider Services { get; protected set; }

		public IApplication Application { get; protected set; }

		protected abstract MauiApp CreateMauiApp();

		public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
		{
			Current = this;
			IPlatformApplication.Current = this;
			MauiApp mauiApp = CreateMauiApp();
			Services = mauiApp.Services;
			Application = Services.GetRequiredService<IApplication>();
			return true;
		}

		/// <summary>
		/// Always false here; MAUI passes the URL to the app's OpenUrl lifecycle handlers.
		/// </summary>
		public virtual bool OpenUrl(UIApplication application, NSUrl url, NSDictionary options) => false;
	}

	public class MauiUISceneDelegate : NSObject
	{
		public virtual void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions)
		{
			MacCatalyst.Hote.CreeFenetre(MauiUIApplicationDelegate.Current);
			UIApplication.SharedApplication.ConnectedScenes.Add(scene);
		}

		public virtual void DidDisconnect(UIScene scene)
			=> UIApplication.SharedApplication.ConnectedScenes.Remove(scene);

		public virtual void WillEnterForeground(UIScene scene)
			=> (MacCatalyst.Hote.Fenetre as IWindow)?.Resumed();

		public virtual void DidEnterBackground(UIScene scene)
			=> (MacCatalyst.Hote.Fenetre as IWindow)?.Stopped();
	}
}
