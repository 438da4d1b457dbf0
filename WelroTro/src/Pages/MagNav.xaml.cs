/*
 * Builds a scrolling grid of magazine covers from an RSS feed, keeping only items whose titles
 * contain a month and year. Each constructor calls ReloadData, which fetches the feed into
 * PagedResult when it holds no results, shows a message if the fetch failed, and otherwise adds a
 * MagazineControl for each matching item on the requested page. Scrolling near the bottom advances
 * PagedResult.CurrentPage and calls LoadPage for the next slice. When a control finishes loading
 * its image, OnImageLoaded starts the image of the first control not yet loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SELNONO.Apps.Core.Data;
using WelroTro.Controls;
using WelroTro.Helpers;
using WelroTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelroTro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MagNav : ContentPage
	{
		/// <summary>
		/// Holds every control added by either loader, in order. It is created in ReloadData, so
		/// LoadPage and OnImageLoaded depend on ReloadData having run first.
		/// </summary>
		protected List<MagazineControl> controls;
		/// <summary>
		/// Index given to each new control. It advances only for matching titles, so skipped feed
		/// items leave no gaps.
		/// </summary>
		private int currentPosition = 0;

		public string BaseUrl { get; set; }

		private double width;
		private double height;
		public event MenuClickEventHandler Clicked;
		public event MenuClickEventHandler OpenMagIssueClicked;
		/// <summary>
		/// Set by ReloadData and cleared at the end of both loaders; ScrollView_Scrolled loads
		/// nothing while it is true.
		/// </summary>
		private bool isBusy = false;
		public PagedResult<RSSItem> PagedResult { get; set; }

		/// <summary>
		/// Page 1 takes items 0 to 39, and page 2 skips 40 and takes the next 40.
		/// </summary>
		private int pageSize = 40;

		/// <summary>
		/// Maximum scroll offset from the last bottom hit, so staying at the same bottom does not
		/// start another load.
		/// </summary>
		private double lastScrollY;

		public MagNav()
		{
			InitializeComponent();
			BindingContext = new BaseViewModel(true, Navigation);
			ReloadData("http://feeds.example/rss.php?mp=/issues/magazine");
		}

		public MagNav(string url)
		{
			InitializeComponent();

			BindingContext = new BaseViewModel(true, Navigation);
			ReloadData(url);
		}

		protected async void OpenArchive(object sender, EventArgs args)
		{
			await Navigation.PushAsync(new MagListPage2(((args as TappedEventArgs).Parameter).ToString()));
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Reacts only to a real size change, because OnSizeAllocated can fire repeatedly with
			// the same values.
			if (this.width != width || this.height != height)
			{
				this.width = width;
				this.height = height;

				ChangeOrientation(width, height);
			}
		}

		protected void ChangeOrientation(double width, double height)
		{
			if (width > height) //landscape
			{
				if (Device.Idiom != TargetIdiom.Tablet)
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						this.Padding = new Thickness(0, 20, 0, 0);
					}
				}

				if (Device.Idiom == TargetIdiom.Tablet)
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						ResizeMenu(150);
					}
				}

				// On Android a landscape width of 420 picks 150, 520 picks 200, and 568 or more
				// makes no call.
				if (Device.RuntimePlatform == Device.Android && width < 480)
				{
					ResizeMenu(150);
				}
				else if (Device.RuntimePlatform == Device.Android && width < 568)
				{
					ResizeMenu(200);
				}
			}
			else //portrait
			{
				if (Device.Idiom != TargetIdiom.Tablet)
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						this.Padding = new Thickness(0, 47, 0, 0);
					}
				}

				// Portrait applies the same Android thresholds to height instead of width.
				if (Device.RuntimePlatform == Device.Android && height < 480)
				{
					ResizeMenu(150);
				}
				else if (Device.RuntimePlatform == Device.Android && height < 568)
				{
					ResizeMenu(200);
				}
			}
		}

		protected void ResizeMenu(int width)
		{
		}

		public void ReloadData(string url, int Page = 1)
		{
			System.Console.WriteLine("Page" + Page.ToString());
			isBusy = true;
			this.BaseUrl = url;
			var rssReader = new RssReader();

			// Later calls reuse the stored result and only slice a different page of it.
			if (PagedResult == null || PagedResult.Results.Count == 0)
				PagedResult = rssReader.GetPagedMediaFeed(url, 20);

			//Regular expression used for finding month and year in the title; only magazine issues match
			var pattern = @"\b(?:Jan(?:uary)?|Feb(?:ruary)?|Mar(?:ch)?|Apr(?:il)?|May|Jun(?:e)?|Jul(?:y)?|Aug(?:ust)?|Sep(?:tember)?|Oct(?:ober)?|(Nov|Dec)(?:ember)?) (?:19[7-9]\d|2\d{3})(?=\D|$)";
			// A single item with this title marks a failed fetch, so only the message is shown and
			// no controls are built.
			if (PagedResult.Results.Count == 1 && PagedResult.Results.First().Title == "Cannot connect to server.")
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					actIndicator.IsVisible = false;
					actLabel.Text = "Cannot connect to server.";
				});
				return;
			}

			// On the first successful load the activity area is swapped for the wrap panel.
			if (controls == null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					actWrapper.IsVisible = false;
					wrapPanel.IsVisible = true;
					scroll.IsVisible = true;
				});

				controls = new List<MagazineControl>();
			}

			foreach (var item in PagedResult.Results.Skip((Page - 1) * pageSize).Take(pageSize))
			{
				//Match Year
				var matches = Regex.Matches(item.Title, pattern);
				if (matches.Count > 0)
				{
					// The title is replaced by the matched text, so "Issue March 2021 edition"
					// becomes "March 2021".
					item.Title = matches[0].Value;
					var control = new MagazineControl(item, currentPosition);
					controls.Add(control);
					control.OpenMagIssueClicked += OpenMagazineIssue;
					control.ImageLoaded += OnImageLoaded;
					control.LoadImage();

					// The view change is queued on the main thread, while the control list is
					// updated at once.
					Device.BeginInvokeOnMainThread(() =>
					{
						wrapPanel.Children.Add(control);
					});

					currentPosition++;
				}
			}

			isBusy = false;
		}

		private async Task LoadPage(int page)
		{
			System.Console.WriteLine("Page" + page.ToString());

			//Regular expression used for finding month and year in the title; only magazine issues match
			var pattern = @"\b(?:Jan(?:uary)?|Feb(?:ruary)?|Mar(?:ch)?|Apr(?:il)?|May|Jun(?:e)?|Jul(?:y)?|Aug(?:ust)?|Sep(?:tember)?|Oct(?:ober)?|(Nov|Dec)(?:ember)?) (?:19[7-9]\d|2\d{3})(?=\D|$)";

			foreach (var item in PagedResult.Results.Skip((page - 1) * pageSize).Take(pageSize))
			{
				//Match Year
				var matches = Regex.Matches(item.Title, pattern);
				if (matches.Count > 0)
				{
					// Takes the current index and advances the counter in one step.
					var pos = currentPosition++;
					item.Title = matches[0].Value;
					var control = new MagazineControl(item, pos);
					controls.Add(control);
					control.OpenMagIssueClicked += OpenMagazineIssue;
					control.ImageLoaded += OnImageLoaded;
					control.LoadImage();

					// Awaiting each add appends the children in feed order before the next item is
					// processed.
					await Device.InvokeOnMainThreadAsync(() =>
					{
						wrapPanel.Children.Add(control);
					});
				}
			}

			isBusy = false;
		}

		private void OpenMagazineIssue(object sender, string url)
		{
			// Passes the issue url from a control on to this page's subscribers; with no
			// subscribers it does nothing.
			if (OpenMagIssueClicked != null)
				OpenMagIssueClicked(this, url);
		}

		private void OnImageLoaded(object sender, int id)
		{
			try
			{
				// Any exception from the search or the load is swallowed.
				var show = controls.FirstOrDefault(a => a.IsLoaded == false);

				if (show != null)
					show.LoadImage();
			}
			catch (Exception)
			{
			}
		}

		private async void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
		{
			var scrolled = sender as ScrollView;

			// Gives the largest possible scroll offset. For example, with content 2000 high and a
			// viewport of 800 it is 1200, so loading goes on only once ScrollY reaches 1170.
			var height = scrolled.ContentSize.Height - scrolled.Height;

			//used to detect WHILE scrolling to the bottom of the screen
			if (height > e.ScrollY +30 || lastScrollY == height)
				return;

			lastScrollY = height;

			// The handler is detached while a page loads, so scroll events raised meanwhile cannot
			// start another load.
			scroll.Scrolled -= ScrollView_Scrolled;

			// Loads only while CurrentPage is below PageCount.
			if (isBusy == false && PagedResult.CurrentPage < PagedResult.PageCount)
			{
				PagedResult.CurrentPage += 1;
				await LoadPage(PagedResult.CurrentPage);
			}

			scroll.Scrolled += ScrollView_Scrolled;
		}
	}
}
