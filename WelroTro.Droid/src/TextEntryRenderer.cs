using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WelroTro.Droid;

[assembly: ExportRenderer(typeof(WelroTro.Controls.TextEntry), typeof(TextEntryRenderer))]
namespace WelroTro.Droid
{
	/// <summary>
	/// Renders every TextEntry with its native Android control; only the background colour is
	/// changed.
	/// </summary>
	public class TextEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
	{
        public TextEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            // Control is null until the platform view exists; the transparent background is set
            // once that view is present.
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }

	}
}
