using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using StandInDevice;
using WelroTro.Droid;
using WelroTro.Pages;
using WelroTro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace WelroTro.Tests
{
	/// <summary>The app on the stand-in device, driven by the device's own commands.</summary>
	public class AppTests : Served
	{
		const string Rifleman = "http://www.nxtbook.com/nxtbooks/selnono/americanrifleman/2021-03/";
		/// <summary>
		/// Each test instance gets one temporary folder, and every Start in that test reuses it,
		/// which is how a later Start sees the login remembered after quit.
		/// </summary>
		readonly string data = Directory.CreateTempSubdirectory().FullName;
		Handset device;

		AppTests Start()
		{
			device = new Handset(data);
			return this;
		}

		string Screen => device.Run("screen");

		Page Page => ((FormsAppCompatActivity)Activity.Current).CurrentPage;

		/// <summary>Runs a command on the first element whose screen line holds text.</summary>
		AppTests Do(string command, string text, string typed = null)
		{
			// Only the first matching line is taken, so the text must pick out the wanted element:
			// "cover.png" picks the first tile's cover. First throws when no line matches, which
			// fails the test at that step.
			var line = Screen.Split('\n').First(l => l.Contains(text));
			Assert.Equal("", device.Run($"{command} {line.Split(' ')[0]} {typed}"));
			return this;
		}

		/// <summary>
		/// Tapping the password entry clears its placeholder, so the entry showing empty text is
		/// the one typed into. The typed password then shows as asterisks, which the callers match
		/// with entry "****.
		/// </summary>
		AppTests LogIn(string password = "your_password") => Do("type", "entry \"USER NAME\"", "your_user_name").Do("tap", "entry \"PASSWORD\"").Do("type", "entry \"\"", password);

		/// <summary>
		/// Pressing enter in the masked password entry logs in with the return key rather than the
		/// button.
		/// </summary>
		AppTests OpenMagazine(string logo) => Start().LogIn().Do("enter", "entry \"****").Do("tap", logo);

		/// <summary>
		/// Tiles are counted by their month-and-year labels: label "March 2021" matches, while
		/// label "Cannot connect to server." does not, so the error item counts as zero.
		/// </summary>
		int Tiles => Regex.Matches(Screen, "label \"[A-Z][a-z]+ \\d{4}\"").Count;

		[Fact]
		public void Start_ShowsTheLoginPage()
		{
			Start();

			Assert.IsType<MainActivity>(Activity.Current);
			Assert.StartsWith("== LoginPage 360x640\n1 image login_bckgrnd_dark.png", Screen);
			Assert.Contains("entry \"USER NAME\"", Screen);
			Assert.Contains("entry \"PASSWORD\"", Screen);
		}

		[Fact]
		public void Login_PlaceholdersClearOnFocus_AndReturnWhenLeftEmpty()
		{
			Start().Do("tap", "entry \"USER NAME\"");
			Assert.DoesNotContain("USER NAME", Screen);

			Do("tap", "entry \"PASSWORD\"");
			Assert.Contains("entry \"USER NAME\"", Screen);
			Assert.DoesNotContain("PASSWORD", Screen);

			Do("tap", "entry \"USER NAME\"");
			Assert.Contains("entry \"PASSWORD\"", Screen);
		}

		[Fact]
		public void Login_WithTheButton_OpensTheMagazines_AndIsRemembered()
		{
			Start().LogIn();
			// With both entries filled, the background changes from login_bckgrnd_dark.png to
			// login_bckgrnd.png.
			Assert.Contains("image login_bckgrnd.png", Screen);

			Do("tap", "button");
			Assert.StartsWith("== MainNav", Screen);
			device.Run("quit");

			// A fresh Handset on the same data folder acts as a restart, and it opens straight on
			// MainNav because the login was stored.
			Assert.StartsWith("== MainNav", Start().Screen);
		}

		[Fact]
		public void Login_WithTheReturnKey_OpensTheMagazines()
		{
			Start().LogIn().Do("enter", "entry \"****");

			Assert.StartsWith("== MainNav", Screen);
		}

		[Fact]
		public void Login_Wrong_ShowsTheError_WhoseTapMailsSupport()
		{
			Start().LogIn("YOUR_PASSWORD").Do("enter", "entry \"****");
			Assert.StartsWith("== LoginPage", Screen);

			// The error label itself is tappable, and tapping it hands a mailto URI to the
			// launcher.
			Do("tap", "Invalid login");
			Assert.Equal(new Uri("mailto:support@magazines.example"), Launcher.Opened.Single());
		}

		[Fact]
		public void Rotate_ReLaysTheLoginPageAndTheMagazines()
		{
			Start().device.Run("rotate");
			// In landscape the 300-wide image is centred across 640: (640 - 300) / 2 = 170. Back
			// in portrait it is (360 - 300) / 2 = 30.
			Assert.Contains("image login_bckgrnd_dark.png @170,63 300x84", Screen);
			device.Run("rotate");
			Assert.Contains("image login_bckgrnd_dark.png @30,228 300x84", Screen);

			LogIn().Do("enter", "entry \"****");
			Assert.Contains("image siLogo.png @300,40", Screen);
			device.Run("rotate");
			// After the rotation the logo moves to the left edge; the assertion fixes only its x.
			Assert.Contains("image siLogo.png @0,", Screen);
		}

		[Fact]
		public void Magazines_EachLogoOpensItsIssueList()
		{
			Start().LogIn().Do("enter", "entry \"****");
			// Each logo is paired with the title of its newest issue, which must be the first tile
			// of its list.
			var firsts = new[] { ("arLogo", "March 2021"), ("siLogo", "April 2021"), ("freedomLogo", "February 2021"), ("ahLogo", "June 2021") };
			foreach (var (logo, first) in firsts)
			{
				Do("tap", logo);
				// Assert.Matches reads the text as a regular expression. The list shows the f053
				// icon at the top left, then the scroll view, then the first tile's label.
				Assert.Matches($"== MagNav 360x640\n1 icon f053 @10,5 12x29\n2 scroll @0,40 360x600\n3 label \"{first}\"", Screen);
				device.Run("back");
				Assert.StartsWith("== MainNav", Screen);
			}
		}

		[Fact]
		public void IssueList_ShowsFortyTiles_AndTheRestAfterScrolling()
		{
			OpenMagazine("ahLogo");
			// This feed holds 42 issues. The list shows 40 at first, and scrolling the scroll
			// element adds the last two, down to January 2018.
			Assert.Equal(40, Tiles);

			Do("scroll", "scroll");
			Assert.Equal(42, Tiles);
			Assert.Contains("label \"January 2018\"", Screen);
		}

		[Fact]
		public void IssueList_TitleWithoutMonthAndYear_MakesNoTile()
		{
			OpenMagazine("freedomLogo");

			// An issue whose title has no month and year gets no tile, so only two tiles remain.
			Assert.Equal(2, Tiles);
			Assert.DoesNotContain("Collector", Screen);
		}

		[Fact]
		public void IssueList_UnreachableFeed_SaysCannotConnect()
		{
			// Port 1 on the loopback is expected to have no listener, so fetching the feed fails
			// and the page shows the error item instead of tiles.
			Start().Page.Navigation.PushAsync(new MagNav("http://127.0.0.1:1/rss.php?mp=/gone"));

			Assert.Contains("label \"Cannot connect to server.\"", Screen);
			Assert.Equal(0, Tiles);
		}

		[Fact]
		public void WrapLayout_WrapsTilesIntoRowsSpacingApart()
		{
			OpenMagazine("arLogo");

			// Tiles are 150 wide with a 5 pixel gap, so the second column starts at 0 + 150 + 5 =
			// 155. The third issue wraps to a new row at y 280.
			Assert.Contains($"image {Rifleman}cover.png @0,67 150x138", Screen);
			Assert.Contains("americanrifleman/2021-02/cover.png @155,67 150x138", Screen);
			Assert.Contains("americanrifleman/2021-01/cover.png @0,280 150x138", Screen);
		}

		[Fact]
		public void Tile_CoverOrPlayOpensTheViewer_DownloadHandsOnThePdf()
		{
			// The f381 icon hands the PDF URL to the launcher instead of opening a page.
			OpenMagazine("arLogo").Do("tap", "icon f381");
			Assert.Equal(new Uri(Rifleman + "issue.pdf"), Launcher.Opened.Single());

			Do("tap", "cover.png");
			Assert.Contains($"web {Rifleman}index.html", Screen);
			device.Run("back");
			// The f144 icon on the tile opens the same viewer page as the cover.
			Do("tap", "icon f144");
			Assert.StartsWith("== MagViewerPage", Screen);
		}

		[Fact]
		public void Viewer_ShowsTheIssue_AndHandsPdfAndSaveLinksToTheLauncher()
		{
			OpenMagazine("arLogo").Do("tap", "cover.png");
			Assert.DoesNotContain("Loading Magazine", Screen);

			Do("tap", "Save this issue");
			Assert.Equal(new Uri(Rifleman + "issue.pdf"), Launcher.Opened.Single());
			Do("tap", "Read the PDF");
			// Both links hand the same PDF URL to the launcher, so it is counted twice, while the
			// web view stays on the issue page.
			Assert.Equal(2, Launcher.Opened.Count(u => u == new Uri(Rifleman + "issue.pdf")));
			Assert.Contains($"web {Rifleman}index.html", Screen);
			device.Run("back");
			Assert.StartsWith("== MagNav", Screen);
		}

		[Fact]
		public void Viewer_ShowsLoadingMagazine_UntilThePageLoads()
		{
			// The test expects this issue's page never to finish loading, so the label stays and
			// no web element appears.
			OpenMagazine("ahLogo").Do("tap", "2021-04/cover.png");

			Assert.Contains("label \"Loading Magazine\"", Screen);
			Assert.DoesNotContain("web ", Screen);
		}

		[Fact]
		public void Viewer_Offline_ShowsTheNotice()
		{
			// The network goes off only after the issue list has loaded, so only the viewer sees
			// it offline.
			OpenMagazine("arLogo").device.Run("network off");
			Do("tap", "cover.png");

			Assert.Contains("No internet connection detected.", Screen);
			Assert.DoesNotContain("web ", Screen);
		}

		[Fact]
		public void WebViews_RaiseFormsNavigationEvents_AndTheSaveLinkDownloadsThePdf()
		{
			OpenMagazine("arLogo").Do("tap", "cover.png");
			var browser = Page.FindByName<CustomWebView>("browser");
			Assert.True(((CustomWebViewRenderer)Platform.GetRenderer(browser)).Control.Settings.JavaScriptEnabled);
			string started = null, finished = null;
			var downloads = 0;
			// The handlers are attached after the page has loaded, so they record only what the
			// save tap causes.
			browser.Navigating += (s, e) => started = e.Url;
			browser.Navigated += (s, e) => finished = e.Url;
			browser.DownloadPDF += (s, e) => downloads++;

			Do("tap", "Save this issue");
			Assert.Equal(1, downloads);
			// The save link navigates to the issue page with ?action=save, which is expected to
			// raise Navigating and Navigated with the same URL and DownloadPDF once.
			Assert.Equal(Rifleman + "index.html?action=save", started);
			Assert.Equal(started, finished);

			var web = new Xamarin.Forms.WebView { Source = Rifleman + "index.html" };
			web.Navigated += (s, e) => finished = e.Url;
			Page.Navigation.PushAsync(new ContentPage { Content = web });
			Assert.Contains($"web {Rifleman}index.html", Screen);
			// A plain Forms WebView also gets CWebViewRenderer, which still raises Navigated with
			// the loaded URL.
			Assert.IsType<CWebViewRenderer>(Platform.GetRenderer(web));
			Assert.Equal(Rifleman + "index.html", finished);
		}

		[Fact]
		public void TextEntry_ControlIsTransparent()
		{
			var entry = Start().Page.FindByName<Entry>("userName");

			var renderer = Assert.IsType<TextEntryRenderer>(Platform.GetRenderer(entry));
			Assert.Equal(Android.Graphics.Color.Transparent, renderer.Control.BackgroundColor);
		}

		[Fact]
		public void Push_RaisesTheBadge_AndOpeningStartsTheApp()
		{
			var before = Start().Page;

			// Two pushes add up to badge 2. Opening them restarts MainActivity, so the current
			// page is a new LoginPage rather than the one seen before.
			device.Run("push SELNONO Magazines|New issue");
			device.Run("push Hello|World");

			Assert.Contains("badge 2", Screen);
			Assert.IsType<MainActivity>(Activity.Current);
			Assert.NotSame(before, Page);
			Assert.IsType<LoginPage>(Page);
		}

		[Fact]
		public void PublicCalls_OpenUrls_GoBack_AndOpenMagListPage2()
		{
			OpenMagazine("arLogo");
			new BaseViewModel(false, Page.Navigation).OpenUrlCommand.Execute("http://magazines.example/a");
			new BasePage().OpenUrlCommand.Execute("http://magazines.example/b");
			// OpenUrlCommand on both BaseViewModel and BasePage hands the URL to the launcher, and
			// Opened keeps the order of the calls.
			Assert.Equal(new[] { "http://magazines.example/a", "http://magazines.example/b" }, Launcher.Opened.Select(u => u.ToString()));

			Do("tap", "icon f053");
			Assert.StartsWith("== MainNav", Screen);

			// MagListPage2 is pushed directly with a string argument, since the test reaches it
			// without any tap.
			Page.Navigation.PushAsync(new MagListPage2("param"));
			Assert.StartsWith("== MagListPage2", Screen);
		}
	}
}
