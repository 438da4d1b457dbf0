/*
 * Android launcher entry that shows the splash theme, immediately opens MainActivity and then
 * closes itself.
 */
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace WelroTro.Droid
{
    /// <summary>
    /// MainLauncher makes this the app's entry point, and listing orientation and screen-size
    /// changes stops Android from recreating it when those change.
    /// </summary>
    [Android.App.ActivityAttribute(Label = "SELNONO Magazines",
        Icon = "@mipmap/ic_launcher",
        Theme = "@style/MainTheme.Splash",
        MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class LaunchScreenActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Start the main activity
            var intent = new Android.Content.Intent(this, typeof(MainActivity));
            // Finishing right after starting keeps this screen off the back stack, so Back from
            // the main screen does not return here.
            StartActivity(intent);

            // Finish this activity
            Finish();
        }
    }
}
