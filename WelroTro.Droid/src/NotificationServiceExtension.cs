/*
 * Hooks into Pushwoosh notification handling: each received push increments the app badge count
 * and is left for the library to display, since OnMessageReceived returns false. When a
 * notification is opened, HandlePush starts PushMessage with a title taken from the message.
 * Because HandlePush returns false, the library's default activity launch then always runs.
 * CallbackWrapper adapts a .NET delegate to the library's ICallback interface.
 */
using Android.App;
using Android.Runtime;
using AndroidX.Annotations;
using Java.Interop;
using Pushwoosh.Badge;
using Pushwoosh.Notification;
using System;
using System.Threading.Tasks;

namespace WelroTro.Droid
{
    [Register("org/selnono/magazines/android/NotificationServiceExtension")]
    public class NotificationServiceExtension : Pushwoosh.Notification.NotificationServiceExtension
    {
        public static Activity CurrentActivity { get; set; }

        protected override bool OnMessageReceived(PushMessage message)
        {
            PushwooshBadge.BadgeNumber++;
            return false;
        }

        protected override void StartActivityForPushMessage(PushMessage message)
        {
            if (!HandlePush(message))
                base.StartActivityForPushMessage(message);
        }

        [MainThread]
        private bool HandlePush(PushMessage message)
        {
            try
            {
                // Uses the message body as the title when the header equals the fixed string, and
                // otherwise uses the header itself.
                PushMessage(message.Header == "SELNONO Magazines" ? message.Message : message.Header);
            }
            catch (Exception)
            {
            }
            return false;
        }

        async Task PushMessage(string title)
        {
            await Task.Delay(1000);
        }
    }


    class CallbackWrapper : Java.Lang.Object, Pushwoosh.Function.ICallback
    {
        public Action<Pushwoosh.Function.Result> Callback { get; set; }

        public void Process(Pushwoosh.Function.Result result)
        {
            Callback(result);
        }
    }
}
