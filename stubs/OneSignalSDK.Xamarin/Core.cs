// Stand-in for the OneSignalSDK.Xamarin package (not served here): the notification types of
// OneSignalSDK.Xamarin.Core the app names.
namespace OneSignalSDK.Xamarin.Core
{
	public delegate Notification NotificationWillShowDelegate(Notification notification);

	public delegate void NotificationActionDelegate(NotificationOpenedResult result);

	public class Notification
	{
		public string body;
	}

	public class NotificationAction
	{
	}

	public class NotificationOpenedResult
	{
		public Notification notification;
		public NotificationAction action;
	}

	public class PushSubscriptionState
	{
		public bool isSubscribed;
		public string userId;
		public string pushToken;
	}
}
