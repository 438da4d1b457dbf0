// Stand-in for FFImageLoading's CachedImage (FFImageLoading.Forms), which no registry here serves:
// only what MagazineControl.xaml sets and handles. It downloads a URI source for real, shows it
// and raises Success, or shows ErrorPlaceholder when the download fails.
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	public enum CacheType
	{
		Memory,
		Disk,
		All
	}

	public static class CachedImageEvents
	{
		public class SuccessEventArgs : EventArgs
		{
		}
	}

	public class CachedImage : View
	{
		static readonly HttpClient client = new HttpClient();

		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
			propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).Load((ImageSource)newValue));

		public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public Aspect Aspect { get; set; }
		public CacheType? CacheType { get; set; }
		public double DownsampleHeight { get; set; }
		public bool DownsampleUseDipUnits { get; set; }
		public ImageSource LoadingPlaceholder { get; set; }
		public ImageSource ErrorPlaceholder { get; set; }

		/// <summary>
		/// What the image shows now: the loading placeholder, the loaded source or the error placeholder.
		/// </summary>
		public ImageSource Shown { get; private set; }

		async void Load(ImageSource source)
		{
			Shown = LoadingPlaceholder;
			try
			{
				if (source is UriImageSource uri)
				{
					var response = await client.GetAsync(uri.Uri);
					response.EnsureSuccessStatusCode();
					await response.Content.ReadAsByteArrayAsync();
				}
				Shown = source;
				Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs());
			}
			catch (Exception)
			{
				Shown = ErrorPlaceholder;
			}
		}
	}
}
