// Stand-in for the OneSignalSDK.Xamarin package (not served here): OneSignal.Default keeps the
// handlers and the subscription; the host delivers pushes through DeliverNotification and
// subscribes the device through Subscribe.
using System;
using System.Threading.Tasks;
using OneSignalSDK.Xamarin.Core;

namespace OneSignalSDK.Xamarin
{
	public class OneSignalImplementation
	{
		/// <summary>Notifications shown so far and not cleared.</summary>
		public int ShownNotifications { get; private set; }

		public event NotificationWillShowDelegate NotificationWillShow;

		/// <summary>The host opens no notification, so this is never raised.</summary>
		public event NotificationActionDelegate NotificationOpened { add { } remove { } }

		/// <summary>The current subscription; a copy, as the SDK hands out a state object.</summary>
		public PushSubscriptionState PushSubscriptionState
		{
			get
			{
				lock (state)
					return new PushSubscriptionState { isSubscribed = state.isSubscribed, userId = state.userId };
			}
		}

		readonly PushSubscriptionState state = new PushSubscriptionState();

		/// <summary>No OneSignal service is reached: the host delivers the pushes itself.</summary>
		public void Initialize(string appId)
		{
		}

		/// <summary>Answers with the subscription state: true when the device is subscribed.</summary>
		public Task<bool> PromptForPushNotificationsWithUserResponse()
		{
			lock (state)
				return Task.FromResult(state.isSubscribed);
		}

		public void ClearOneSignalNotifications()
		{
			ShownNotifications = 0;
		}

		/// <summary>
		/// Host hook: a push arrives while the app runs. The handler may replace it or return null
		/// to suppress it; the notification shown is returned (null when suppressed).
		/// </summary>
		public Notification DeliverNotification(Notification n)
		{
			if (n == null)
				throw new ArgumentNullException(nameof(n));
			var handler = NotificationWillShow;
			var shown = handler == null ? n : handler(n);
			if (shown != null)
				ShownNotifications++;
			return shown;
		}

		/// <summary>Host hook: the device is subscribed under userId (no push token).</summary>
		public void Subscribe(string userId)
		{
			if (string.IsNullOrEmpty(userId))
				throw new ArgumentException("A user id is needed.", nameof(userId));
			lock (state)
			{
				state.isSubscribed = true;
				state.userId = userId;
			}
		}
	}

	public static class OneSignal
	{
		public static OneSignalImplementation Default { get; } = new OneSignalImplementation();
	}
}
