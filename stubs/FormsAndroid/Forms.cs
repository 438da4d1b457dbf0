// Stand-in for Xamarin.Forms' Android platform start (Forms.Init): the platform services run on
// the stand-in main thread, the screen is the device's, Application.Properties are kept in a file
// of the device, and renderers are registered from the ExportRenderer attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		/// <summary>The device's screen in device-independent units; the device swaps it when rotated.</summary>
		public static Size ScreenSize { get; set; } = new Size(360, 640);

		public static void Init(Context activity, Bundle bundle)
		{
			Device.PlatformServices = new PlatformServices();
			Device.Info = new ScreenInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, Deserializer>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		class ScreenInfo : DeviceInfo
		{
			public override Size PixelScreenSize => ScreenSize;
			public override Size ScaledScreenSize => ScreenSize;
			/// <summary>
			/// Fixed at 1 here, so pixels equal device-independent units, whereas Forms on Android
			/// takes the display's density.
			/// </summary>
			public override double ScalingFactor => 1;
		}

		class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class Deserializer : IDeserializer
		{
			static string FileName => Path.Combine(Context.FilesDir, "PropertyStore.forms");
			static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				if (!File.Exists(FileName))
					return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
				using (var stream = File.OpenRead(FileName))
					return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				Directory.CreateDirectory(Context.FilesDir);
				using (var stream = File.Create(FileName))
					serializer.WriteObject(stream, new Dictionary<string, object>(properties));
				return Task.CompletedTask;
			}
		}

		/// <summary>
		/// The timer is never enabled, so animations driven by the ticker never advance here,
		/// unlike on Android.
		/// </summary>
		class NoTicker : Ticker
		{
			protected override void EnableTimer()
			{
			}

			protected override void DisableTimer()
			{
			}
		}

		/// <summary>The app's store: a folder in its files.</summary>
		class Store : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(Context.FilesDir, "store", path);

			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}

		class PlatformServices : IPlatformServices
		{
			static readonly HttpClient client = new HttpClient();

			public bool IsInvokeRequired => !Looper.IsMainThread;
			/// <summary>
			/// Always light here, whereas Forms on Android follows the device's night-mode setting.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);
			public Ticker CreateTicker() => new NoTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
			public Color GetNamedColor(string name) => Color.Default;
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => client.GetStreamAsync(uri, cancellationToken);
			public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
			/// <summary>
			/// Throws here, whereas Forms on Android opens the URI through an intent.
			/// </summary>
			public void OpenUriAction(Uri uri) => throw new NotSupportedException();
			public void QuitApplication()
			{
			}

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Large: return 22;
					case NamedSize.Title: return 24;
					default: return 16;
				}
			}

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Looper.Post(() =>
				{
					if (!callback())
						timer.Dispose();
				}), null, interval, interval);
			}

			/// <summary>
			/// A native view's own size: a label's text in lines of its font, any other view 40 by 40.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				if (!(view is Label label))
					return new SizeRequest(new Size(40, 40));
				var width = (label.Text ?? "").Length * label.FontSize * 0.55;
				var lines = width > widthConstraint ? Math.Ceiling(width / widthConstraint) : 1;
				return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * label.FontSize * 1.3));
			}
		}
	}
}
