/*
 * Renders CustomWebView on Android with JavaScript and DOM storage turned on, and with a private
 * WebViewClient that carries native page events back to the shared element. Page starts and
 * finishes are forwarded as Navigating and Navigated events, and a start whose Navigating handler
 * sets Cancel stops loading. Any requested or loaded address that contains "save", in any letter
 * case, calls the element's OnDownloadPDF through the caller field set in OnElementChanged.
 * Certificate errors cancel the load.
 */
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;
using WelroTro;
using WelroTro.Droid;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WelroTro.CustomWebView), typeof(WelroTro.Droid.CustomWebViewRenderer))]
namespace WelroTro.Droid
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        IWebViewController ElementController => Element;
        /// <summary>
        /// Set from the new element in OnElementChanged, and read by the client whenever an address
        /// contains save.
        /// </summary>
        public CustomWebView caller;
        public CustomWebViewRenderer(Context context) : base(context)
        {
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Stays null if the new element is not a CustomWebView.
                caller = e.NewElement as CustomWebView;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
                // Replaces the default client, so the events below are raised only through this
                // one.
                Control.SetWebViewClient(new WebClient(this));
            }
        }

        private class WebClient : Android.Webkit.WebViewClient
        {
            CustomWebViewRenderer _renderer;

            public WebClient(CustomWebViewRenderer renderer)
            {
                _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                var arg = new UrlWebViewSource { Url = url };

                // Each finished page is reported as a successful new-page navigation.
                var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, arg, url, WebNavigationResult.Success);

                _renderer.ElementController.SendNavigated(args);
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                System.Console.WriteLine("PageStarting");
                base.OnPageStarted(view, url, favicon);

                var source = new UrlWebViewSource { Url = url };
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                
                _renderer.ElementController.SendNavigating(args);
                // A handler that cancels the navigation keeps the address out of the web view.
                if (args.Cancel)
                    view.StopLoading();
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                if (request.Url.ToString().ToLower().Contains("save"))
                {
                    _renderer.caller.OnDownloadPDF(new System.EventArgs());
                }
                return base.ShouldOverrideUrlLoading(view, request);
            }

            public override void OnLoadResource(Android.Webkit.WebView view, string url)
            {
                // Runs for each resource a page loads, so a subresource whose address contains
                // save also triggers the callback.
                if (url.ToLower().Contains("save"))
                {
                    _renderer.caller.OnDownloadPDF(new System.EventArgs());
                }
                base.OnLoadResource(view, url);
            }

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                
            }

            public override void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
            {
                base.OnReceivedHttpError(view, request, errorResponse);
               
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
            {
                // Cancelling the handler stops the load for any certificate error rather than
                // proceeding.
                handler.Cancel();
            }
        }
    }
}
