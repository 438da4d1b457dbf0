// Stand-in for Android's WebView (Android.Webkit, Android.Net): it loads pages over HTTP for real.
// As on Android, LoadUrl returns at once and the page loads afterwards, reporting to the client:
// OnPageStarted, then OnLoadResource for each resource the page names and OnPageFinished, or
// OnReceivedError, OnReceivedHttpError or OnReceivedSslError on failure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Android.Net
{
	public class Uri
	{
		readonly string value;

		public Uri(string value)
		{
			this.value = value;
		}

		public override string ToString() => value;
	}
}

namespace Android.Net.Http
{
	public class SslError
	{
		public string Url { get; }

		public SslError(string url)
		{
			Url = url;
		}
	}
}

namespace Android.Webkit
{
	public interface IWebResourceRequest
	{
		Net.Uri Url { get; }
	}

	public class WebResourceError
	{
		public string Description { get; }

		public WebResourceError(string description)
		{
			Description = description;
		}
	}

	public class WebResourceResponse
	{
		public int StatusCode { get; }

		public WebResourceResponse(int statusCode)
		{
			StatusCode = statusCode;
		}
	}

	public class SslErrorHandler
	{
		public bool Cancelled { get; private set; }

		public void Cancel() => Cancelled = true;
	}

	public class WebSettings
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

		public virtual void OnLoadResource(WebView view, string url)
		{
		}

		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
		}

		public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
		{
		}

		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Net.Http.SslError error) => handler.Cancel();
	}

	public class WebView : Java.Lang.Object
	{
		static readonly HttpClient client = new HttpClient();

		class Request : IWebResourceRequest
		{
			public Net.Uri Url { get; set; }
		}

		WebViewClient webViewClient = new WebViewClient();
		bool stopped;

		public WebSettings Settings { get; } = new WebSettings();

		/// <summary>The page shown, and the links on it with their text.</summary>
		public string Url { get; private set; }
		public IList<(string Url, string Text)> Links { get; private set; } = new List<(string, string)>();

		public WebView(Content.Context context)
		{
		}

		public void SetWebViewClient(WebViewClient client) => webViewClient = client;

		/// <summary>Stops the load whose OnPageStarted is running: the page is not fetched or shown.</summary>
		public void StopLoading() => stopped = true;

		public async void LoadUrl(string url)
		{
			await Task.Yield();
			var request = new Request { Url = new Net.Uri(url) };
			stopped = false;
			webViewClient.OnPageStarted(this, url, null);
			if (stopped)
				return;
			string html;
			try
			{
				var response = await client.GetAsync(url);
				if (!response.IsSuccessStatusCode)
				{
					webViewClient.OnReceivedHttpError(this, request, new WebResourceResponse((int)response.StatusCode));
					return;
				}
				html = await response.Content.ReadAsStringAsync();
			}
			catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
			{
				webViewClient.OnReceivedSslError(this, new SslErrorHandler(), new Net.Http.SslError(url));
				return;
			}
			catch (Exception e)
			{
				webViewClient.OnReceivedError(this, request, new WebResourceError(e.Message));
				return;
			}
			Url = url;
			var page = new System.Uri(url);
			foreach (Match resource in Regex.Matches(html, @"<(?:img|script|iframe|embed)\b[^>]*?\bsrc=""([^""]*)""", RegexOptions.IgnoreCase))
				webViewClient.OnLoadResource(this, new System.Uri(page, resource.Groups[1].Value).ToString());
			Links = Regex.Matches(html, @"<a\b[^>]*?\bhref=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
				.Select(m => (new System.Uri(page, m.Groups[1].Value).ToString(), Regex.Replace(m.Groups[2].Value, "<[^>]*>", "").Trim()))
				.ToList();
			webViewClient.OnPageFinished(this, url);
		}

		/// <summary>Follows a link of the page as a tap does: the client may take it over, else it loads.</summary>
		public void OpenLink(string url)
		{
			if (!webViewClient.ShouldOverrideUrlLoading(this, new Request { Url = new Net.Uri(url) }))
				LoadUrl(url);
		}
	}
}
