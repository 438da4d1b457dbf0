/*
 * A WebView subclass that exposes navigation-start, navigation-finish and PDF-download events,
 * each raised by its matching public On method, so whoever holds the view can signal them;
 * navigation events carry the URL in NavigationEventArgs.
 */
using System;
using Xamarin.Forms;

namespace WelroTro
{
    public class CustomWebView : Xamarin.Forms.WebView
    {
        public event EventHandler DownloadPDF;
        public event EventHandler<NavigationEventArgs> NavigationStarted;
        public event EventHandler<NavigationEventArgs> NavigationFinished;
        public CustomWebView()
        {
        }

        /// <summary>
        /// Copies the allocated size into the size requests before base layout runs, so the
        /// requested size tracks the last allocation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            this.WidthRequest = width;
            this.HeightRequest = height;
            base.OnSizeAllocated(width, height);
        }

        public void OnNavigationStarted(NavigationEventArgs e)
        {
            NavigationStarted?.Invoke(this, e);
        }

        public void OnNavigationFinished(NavigationEventArgs e)
        {
            NavigationFinished?.Invoke(this, e);
        }

        public void OnDownloadPDF(EventArgs e)
        {
            DownloadPDF?.Invoke(this, e);
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        readonly string _url;

        public NavigationEventArgs(string url)
        {
            _url = url;
        }

        public string Url => _url;
    }
}
