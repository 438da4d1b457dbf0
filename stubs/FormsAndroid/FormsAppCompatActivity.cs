// Stand-in for Xamarin.Forms' Android activity and renderer lookup (Xamarin.Forms.Platform.Android):
// it shows the application's page in front, laid out at the screen size, and gives each element
// whose type has a registered renderer its renderer.
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : Activity
	{
		public Application Application { get; private set; }
		public Page CurrentPage { get; private set; }

		public void LoadApplication(Application application)
		{
			Application = application;
			// As on Android, a navigation page shows the top of its stack.
			var navigation = application.MainPage as NavigationPage;
			if (navigation != null)
			{
				navigation.Pushed += (sender, e) => Show(navigation.Navigation.NavigationStack.Last());
				navigation.Popped += (sender, e) => Show(navigation.Navigation.NavigationStack.Last());
				navigation.PoppedToRoot += (sender, e) => Show(navigation.Navigation.NavigationStack.Last());
			}
			application.SendStart();
			Show(navigation?.Navigation.NavigationStack.Last() ?? application.MainPage);
		}

		void Show(Page page)
		{
			CurrentPage?.SendDisappearing();
			CurrentPage = page;
			Refresh();
			page.SendAppearing();
		}

		/// <summary>
		/// Gives the elements of the page in front that have none yet their renderers, and lays the
		/// page out at the screen size.
		/// </summary>
		public void Refresh()
		{
			foreach (var element in CurrentPage.Descendants().Prepend(CurrentPage).OfType<VisualElement>())
				Platform.Attach(element, this);
			CurrentPage.Layout(new Rectangle(Point.Zero, Forms.ScreenSize));
			CurrentPage.ForceLayout();
		}

		public void OnBackPressed() => Application.MainPage.SendBackButtonPressed();

		public override void OnStop() => Application?.SendSleep();
	}

	public static class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

		public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

		internal static void Attach(VisualElement element, global::Android.Content.Context context)
		{
			((IVisualElementController)element).IsPlatformEnabled = true;
			if (GetRenderer(element) != null)
				return;
			var renderer = Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
			if (renderer == null)
				return;
			renderers.Add(element, renderer);
			renderer.SetElement(element);
		}
	}
}
