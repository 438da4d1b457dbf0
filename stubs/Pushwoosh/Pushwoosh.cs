// Stand-in for the Pushwoosh push service and its Android binding: registration answers at once on
// the device, and a push handed to the device reaches the app's notification service extension.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Pushwoosh
{
	public class PushManager
	{
		public static PushManager Instance { get; } = new PushManager();

		public void RegisterForPushNotifications(Function.ICallback callback) => callback.Process(new Function.Result(true));
	}
}

namespace Pushwoosh.Function
{
	public class Result
	{
		public bool IsSuccess { get; }

		public Result(bool isSuccess)
		{
			IsSuccess = isSuccess;
		}
	}

	public interface ICallback
	{
		void Process(Result result);
	}
}

namespace Pushwoosh.Badge
{
	public static class PushwooshBadge
	{
		public static int BadgeNumber { get; set; }
	}
}

namespace Pushwoosh.Notification
{
	public class PushMessage
	{
		public string Header { get; }
		public string Message { get; }

		public PushMessage(string header, string message)
		{
			Header = header;
			Message = message;
		}
	}

	public class NotificationServiceExtension : Java.Lang.Object
	{
		/// <summary>
		/// A push arrives: the extension sees it first, and unless it handled it the notification
		/// shows and, opened, starts the app.
		/// </summary>
		public void Deliver(PushMessage message)
		{
			if (!OnMessageReceived(message))
				StartActivityForPushMessage(message);
		}

		protected virtual bool OnMessageReceived(PushMessage message) => false;

		/// <summary>Starts the app's launcher activity.</summary>
		protected virtual void StartActivityForPushMessage(PushMessage message)
		{
			Activity.Start(GetType().Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
		}
	}
}
