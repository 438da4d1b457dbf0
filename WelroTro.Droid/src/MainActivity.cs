using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace WelroTro.Droid
{
    /// <summary>
    /// The Forms activity that LaunchScreenActivity starts: it initialises what the app uses,
    /// registers for push notifications and loads the app.
    /// </summary>
    [Activity(Label = "SELNONO Magazines",
        Icon = "@mipmap/ic_launcher",
        Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            NotificationServiceExtension.CurrentActivity = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Pushwoosh.PushManager.Instance.RegisterForPushNotifications(new CallbackWrapper { Callback = result => { } });

            LoadApplication(new App());
        }
    }
}
