// Stand-in for an Android device: it does the host's part and no more. It starts the Android
// head's MainLauncher activity, then takes commands, one a line, and after each lets the app's
// pending work finish: screen, tap N, type N TEXT, enter N, scroll N, back, rotate,
// network on|off, push HEADER|MESSAGE, quit.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Pushwoosh.Badge;
using Pushwoosh.Notification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace StandInDevice
{
	public class Handset
	{
		readonly Assembly app = Assembly.Load("WelroTro.Droid");
		readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();

		/// <summary>A link of the page a web view shows.</summary>
		class Link
		{
			public Android.Webkit.WebView View;
			public string Url;
		}

		FormsAppCompatActivity Activity => (FormsAppCompatActivity)Android.App.Activity.Current;

		public static void Main(string[] args)
		{
			var handset = new Handset(args.Length > 0 ? args[0] : "device-data");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.Write(handset.Run(line));
				if (line.Trim() == "quit")
					break;
			}
		}

		/// <summary>Starts the app as Android does, keeping its files in dataDir.</summary>
		public Handset(string dataDir)
		{
			Android.App.Activity.Current?.Finish();
			Looper.Prepare();
			Application.ClearCurrent();
			Android.Content.Context.FilesDir = dataDir;
			Forms.ScreenSize = new Size(360, 640);
			Launcher.Opened.Clear();
			Connectivity.NetworkAccess = NetworkAccess.Internet;
			PushwooshBadge.BadgeNumber = 0;
			Android.App.Activity.Start(app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
			Settle();
		}

		/// <summary>Runs one command and lets the app's work finish; returns what the device shows.</summary>
		public string Run(string line)
		{
			var words = line.Trim().Split(new[] { ' ' }, 3);
			try
			{
				Settle();
				var output = Command(words);
				Settle();
				return output;
			}
			catch (Exception e)
			{
				return $"error: {e.GetBaseException().Message}\n";
			}
		}

		string Command(string[] words)
		{
			if (words.Length > 1 && words[0] != "push")
				Screen();
			object item = words.Length > 1 && int.TryParse(words[1], out var n) && n > 0 && n <= items.Count ? items[n - 1] : null;
			switch (words[0])
			{
				case "screen":
					return Screen();
				case "tap":
					Tap(item ?? throw new ArgumentException("no element " + words.ElementAtOrDefault(1)));
					break;
				case "type":
					var entry = (Entry)item;
					// The text is set in one step, so TextChanged fires once, where typing on a
					// device changes the text and raises the event key by key.
					entry.Focus();
					entry.Text = words.Length > 2 ? words[2] : "";
					break;
				case "enter":
					((IEntryController)item).SendCompleted();
					break;
				case "scroll":
					var scroll = (ScrollView)item;
					((IScrollViewController)scroll).SetScrolledPosition(0, Math.Max(0, scroll.ContentSize.Height - scroll.Height));
					break;
				case "back":
					Activity.OnBackPressed();
					break;
				case "rotate":
					Forms.ScreenSize = new Size(Forms.ScreenSize.Height, Forms.ScreenSize.Width);
					Xamarin.Forms.Device.Info.CurrentOrientation = Forms.ScreenSize.Width > Forms.ScreenSize.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
					Activity.Refresh();
					break;
				case "network":
					Connectivity.NetworkAccess = words.ElementAtOrDefault(1) == "off" ? NetworkAccess.None : NetworkAccess.Internet;
					break;
				case "push":
					var text = (words.Length > 1 ? string.Join(" ", words.Skip(1)) : "").Split('|');
					Push(new PushMessage(text[0], text.ElementAtOrDefault(1) ?? ""));
					break;
				case "quit":
					// Only OnStop runs; Android calls OnPause before OnStop, and neither is
					// followed by OnDestroy here.
					Activity.OnStop();
					break;
				default:
					return $"unknown command: {words[0]}\n";
			}
			return "";
		}

		/// <summary>Lets the app's pending work finish, giving new elements their renderers on the way.</summary>
		void Settle()
		{
			for (var i = 0; i < 3; i++)
			{
				Looper.RunUntilIdle();
				Activity?.Refresh();
			}
			Looper.RunUntilIdle();
		}

		void Tap(object item)
		{
			switch (item)
			{
				case Link link:
					link.View.OpenLink(link.Url);
					return;
				case Entry entry:
					entry.Focus();
					return;
				case Button button:
					((IButtonController)button).SendClicked();
					return;
			}
			for (var view = item as View; view != null; view = view.Parent as View)
			{
				var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				foreach (var tap in taps)
					tap.SendTapped(view);
				if (taps.Count > 0)
					return;
			}
		}

		/// <summary>A push reaches the extension that the manifest names; opened, it starts the app.</summary>
		void Push(PushMessage message)
		{
			var manifest = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var name = manifest.Descendants("meta-data").First(m => (string)m.Attribute(android + "name") == "com.pushwoosh.notification_service_extension").Attribute(android + "value").Value;
			var type = app.GetTypes().First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name.Replace('/', '.') == name);
			((NotificationServiceExtension)Activator.CreateInstance(type)).Deliver(message);
		}

		string Screen()
		{
			var screen = new StringBuilder($"== {Activity.CurrentPage.GetType().Name} {Forms.ScreenSize.Width}x{Forms.ScreenSize.Height}\n");
			items.Clear();
			Show(Activity.CurrentPage, screen);
			screen.Append($"badge {PushwooshBadge.BadgeNumber}\n");
			foreach (var uri in Launcher.Opened)
				screen.Append($"launcher {uri}\n");
			return screen.ToString();
		}

		/// <summary>Lists the visible elements under element; origin is where its parent lies on the screen.</summary>
		void Show(Element element, StringBuilder screen, Point origin = default)
		{
			if (element is VisualElement visual)
			{
				if (!visual.IsVisible)
					return;
				origin = origin.Offset(visual.X, visual.Y);
			}
			var text = Describe(element);
			if (text != null)
			{
				items.Add(element);
				var view = (VisualElement)element;
				screen.Append($"{items.Count} {text} @{origin.X:0},{origin.Y:0} {view.Width:0}x{view.Height:0}\n");
			}
			if (element is WebView && Platform.GetRenderer((WebView)element) is WebViewRenderer renderer && renderer.Control != null)
				foreach (var link in renderer.Control.Links)
				{
					items.Add(new Link { View = renderer.Control, Url = link.Url });
					screen.Append($"{items.Count} link {link.Url} \"{link.Text}\"\n");
				}
			if (element is ScrollView scroll)
				origin = origin.Offset(-scroll.ScrollX, -scroll.ScrollY);
			foreach (var child in ((IElementController)element).LogicalChildren)
				Show(child, screen, origin);
		}

		static string Describe(Element element)
		{
			switch (element)
			{
				case Label label:
					var text = label.Text ?? "";
					return text.Length == 1 && text[0] >= '\uf000' && text[0] <= '\uf8ff' ? $"icon {(int)text[0]:x}" : $"label \"{text}\"";
				case Entry entry:
					return $"entry \"{(entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text)}\"";
				case Button button:
					return $"button \"{button.Text}\"";
				case Image image:
					return "image " + Source(image.Source);
				case FFImageLoading.Forms.CachedImage cached:
					return "image " + Source(cached.Shown);
				case ActivityIndicator spinner:
					return spinner.IsRunning ? "spinner" : null;
				case WebView web:
					return "web " + ((Platform.GetRenderer(web) as WebViewRenderer)?.Control?.Url ?? "(blank)");
				case ScrollView _:
					return "scroll";
				default:
					return null;
			}
		}

		static string Source(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri.ToString() ?? "(none)";
	}
}
