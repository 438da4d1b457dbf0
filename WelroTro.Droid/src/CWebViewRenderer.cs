/*
 * Replaces the Android renderer for every Xamarin.Forms WebView so that native page loads raise
 * the element's Navigating and Navigated events. OnElementChanged installs a private WebViewClient
 * once the native control exists. That client holds the renderer and forwards each page start and
 * finish through the renderer's IWebViewController view of its element.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WelroTro.Droid.CWebViewRenderer))]
namespace WelroTro.Droid
{
    public class CWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Casts the element to the controller interface whose Send methods raise the element's
        /// navigation events.
        /// </summary>
        IWebViewController ElementController => Element;

        public CWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Control is null until the native view exists, and in that case no client is
            // attached.
            if (Control != null)
            {
                Control.SetWebViewClient(new WebClient(this));
            }
        }


        private class WebClient : Android.Webkit.WebViewClient
        {
            CWebViewRenderer _renderer;

            public WebClient(CWebViewRenderer renderer)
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
                base.OnPageStarted(view, url, favicon);
                var source = new UrlWebViewSource { Url = url };
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);

                _renderer.ElementController.SendNavigating(args);
            }
        }
    }
}
