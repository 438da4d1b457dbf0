// Stand-in for Xamarin.Essentials on the stand-in device: the launcher records each URI it is
// handed, and connectivity answers from the device's network state.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
	public enum NetworkAccess
	{
		Unknown = 0,
		None = 1,
		Local = 2,
		ConstrainedInternet = 3,
		Internet = 4
	}

	public static class Platform
	{
		public static void Init(Activity activity, Bundle bundle)
		{
		}
	}

	public static class Launcher
	{
		/// <summary>Every URI handed to the launcher, oldest first.</summary>
		public static List<Uri> Opened { get; } = new List<Uri>();

		public static Task OpenAsync(Uri uri)
		{
			Opened.Add(uri);
			return Task.CompletedTask;
		}
	}

	public static class Connectivity
	{
		public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
	}
}
