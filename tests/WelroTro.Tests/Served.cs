using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelroTro.Tests
{
	/// <summary>
	/// The magazine server stand-in on the sample folder as the HTTP proxy, and a second one on a
	/// folder of the test's own that is reached directly.
	/// </summary>
	public abstract class Served : IDisposable
	{
		protected static readonly string Root = FindRoot(AppContext.BaseDirectory);
		protected static readonly MagazineServer.MagazineServer Server = Start();
		readonly string ownFolder = Directory.CreateTempSubdirectory().FullName;
		MagazineServer.MagazineServer ownServer;

		protected Served()
		{
			Assert.NotNull(Server);
		}

		static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "WelroTro.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir));

		static MagazineServer.MagazineServer Start()
		{
			var server = new MagazineServer.MagazineServer(Path.Combine(Root, "stubs/MagazineServer/sample"), 0);
			HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{server.Port}", true);
			return server;
		}

		/// <summary>Writes a file into the test's own folder and gives its URL.</summary>
		protected string Own(string name, string text)
		{
			File.WriteAllText(Path.Combine(ownFolder, name), text);
			ownServer ??= new MagazineServer.MagazineServer(ownFolder, 0);
			return $"http://127.0.0.1:{ownServer.Port}/{name}";
		}

		public void Dispose()
		{
			ownServer?.Stop();
			Directory.Delete(ownFolder, true);
		}
	}
}
