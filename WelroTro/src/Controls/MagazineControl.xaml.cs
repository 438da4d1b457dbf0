/*
 * Shows one feed item as a titled cover whose image loads only when LoadImage is called, reporting
 * Position through ImageLoaded so a host can match the event to its slot. Taps open a link, push a
 * viewer page for the item, or hand the PDF address to the system launcher.
 */
using SELNONO.Apps.Core.Data;
using WelroTro.Helpers;
using WelroTro.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelroTro.Controls
{
	public partial class MagazineControl : ContentView
	{
		public event MenuClickEventHandler Clicked;
		public event MenuClickEventHandler OpenMagIssueClicked;
		public event ImageSuccesEventHandler ImageLoaded;

		public bool IsLoaded { get; set; }
		public int Position { get; set; }
		public RSSItem Item { get; set; }

		void Handle_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
		{
			try
			{
				if (ImageLoaded != null)
				{
					ImageLoaded.Invoke(this, Position);
				}
			}
			catch (System.Exception)
			{
			}
		}

		public void LoadImage()
		{
			// Repeat calls report Position at once instead of setting the source again.
			if (IsLoaded)
			{
				if (ImageLoaded != null)
				{
					ImageLoaded.Invoke(this, Position);
					return;
				}
			}
			else
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					imgCover.Source = Item.ImageUrl;
				});
				// Set before the queued main-thread assignment runs, so it means the load was
				// requested, not finished.
				IsLoaded = true;
			}
		}

		/// <summary>
		/// This overload leaves Position 0.
		/// </summary>
		public MagazineControl(RSSItem item)
		{
			InitializeComponent();
			Item = item;
			this.lblTitle.Text = item.Title;
		}

		public MagazineControl(RSSItem item, int position)
		{
			InitializeComponent();
			Item = item;
			Position = position;
			this.lblTitle.Text = item.Title;
		}

		protected void OpenUrl(object sender, System.EventArgs args)
		{
			// The tap parameter must convert to an absolute URI string.
			Launcher.OpenAsync(new System.Uri((args as TappedEventArgs).Parameter.ToString()));
		}

		protected async void OpenMagazine(object sender, System.EventArgs args)
		{
			var mag = new MagViewerPage(Item.Link, Item.PdfUrl);
			await Navigation.PushAsync(mag);
		}

		protected async void DownloadMagazine(object sender, System.EventArgs args)
		{
			await Launcher.OpenAsync(new System.Uri(Item.PdfUrl));
		}
	}
}
