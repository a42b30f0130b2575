// Remplaçant de UserNotifications (Mac Catalyst) : le centre de notifications affiche la bannière
// dans la console et la remet au délégué, comme macOS pour une app au premier plan.
using Foundation;

namespace UserNotifications
{
	[Flags]
	public enum UNAuthorizationOptions : ulong
	{
		None = 0, Badge = 1, Sound = 2, Alert = 4,
	}

	[Flags]
	public enum UNNotificationPresentationOptions : ulong
	{
		None = 0, Badge = 1, Sound = 2, Alert = 4, List = 8, Banner = 16,
	}

	public class UNNotificationContent : NSObject
	{
		public string Title { get; protected set; } = "";
		public string Body { get; protected set; } = "";
	}

	public class UNMutableNotificationContent : UNNotificationContent
	{
		public new string Title { get => base.Title; set => base.Title = value; }
		public new string Body { get => base.Body; set => base.Body = value; }
	}

	public abstract class UNNotificationTrigger : NSObject
	{
		internal abstract TimeSpan Delai { get; }
	}

	public class UNTimeIntervalNotificationTrigger : UNNotificationTrigger
	{
		public double TimeInterval { get; private set; }
		public bool Repeats { get; private set; }
		internal override TimeSpan Delai => TimeSpan.FromSeconds(TimeInterval);

		public static UNTimeIntervalNotificationTrigger CreateTrigger(double timeInterval, bool repeats)
			=> new UNTimeIntervalNotificationTrigger { TimeInterval = timeInterval, Repeats = repeats };
	}

	public class UNNotificationRequest : NSObject
	{
		public string Identifier { get; private set; } = "";
		public UNNotificationContent Content { get; private set; }
		public UNNotificationTrigger Trigger { get; private set; }

		public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger trigger)
			=> new UNNotificationRequest { Identifier = identifier, Content = content, Trigger = trigger };
	}

	public class UNNotification : NSObject
	{
		internal UNNotification(UNNotificationRequest in_request) { Request = in_request; }
		public UNNotificationRequest Request { get; }
		public DateTime Date { get; } = DateTime.Now;
	}

	public class UNNotificationResponse : NSObject
	{
		internal UNNotificationResponse(UNNotification in_notification) { Notification = in_notification; }
		public UNNotification Notification { get; }
		public string ActionIdentifier => "com.apple.UNNotificationDefaultActionIdentifier";
	}

	public class UNUserNotificationCenterDelegate : NSObject
	{
		public virtual void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
			=> completionHandler(UNNotificationPresentationOptions.None);

		public virtual void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
			=> completionHandler();
	}

	public class UNUserNotificationCenter : NSObject
	{
		public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter();

		public UNUserNotificationCenterDelegate Delegate { get; set; }

		// Notifications remises, dans l'ordre d'arrivée
		public List<UNNotification> Delivered { get; } = new();

		public nint BadgeCount { get; private set; }

		// Autorisation accordée, comme après le premier accord de l'utilisateur
		public void RequestAuthorization(UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
			=> completionHandler?.Invoke(true, null);

		public void SetBadgeCount(nint newBadgeCount, Action<NSError> completionHandler)
		{
			BadgeCount = newBadgeCount;
			MacCatalyst.Hote.Trace($"badge : {newBadgeCount}");
			completionHandler?.Invoke(null);
		}

		/// <summary>
		/// Requests sharing an identifier are each delivered here; the real center replaces a
		/// pending request with that identifier.
		/// </summary>
		public void AddNotificationRequest(UNNotificationRequest request, Action<NSError> completionHandler)
		{
			completionHandler?.Invoke(null);
			TimeSpan delai = request.Trigger?.Delai ?? TimeSpan.Zero;
			// Delivers once even when the trigger repeats; the real center fires a repeating
			// trigger again after each interval.
			Task.Delay(delai).ContinueWith(_ => MacCatalyst.Hote.SurFilUi(() => Remet(request)));
		}

		void Remet(UNNotificationRequest in_request)
		{
			UNNotification notification = new UNNotification(in_request);
			Delivered.Add(notification);
			MacCatalyst.Hote.Trace($"notification {Delivered.Count} : {in_request.Content.Title} | {in_request.Content.Body}");
			Delegate?.WillPresentNotification(this, notification, _ => { });
		}

		// Clic de l'utilisateur sur une notification remise
		public void Clique(int in_numero)
		{
			UNNotification notification = Delivered[in_numero - 1];
			Delegate?.DidReceiveNotificationResponse(this, new UNNotificationResponse(notification), () => { });
		}
	}
}
