/*
 * Hosts a web view that loads a magazine URL and hands any PDF link to the system launcher instead
 * of showing it in-page. The URL constructor shows a spinner, attaches the web view event handlers
 * only when internet access is reported, and then sets the source. A load-finished event from the
 * browser hides the spinner and shows the view. Size changes feed ChangeOrientation, which adjusts
 * iOS padding and picks a menu width from the screen size.
 */
using System;
using WelroTro.ViewModels;
using WelroTro.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelroTro.Pages
{
    public partial class MagViewerPage : ContentPage
    {
        bool browserLoaded = false;
        /// <summary>
        /// The last allocated size, so that layout is adjusted only when the size actually changes;
        /// starting at zero makes the first real allocation count as a change.
        /// </summary>
        double width = 0;
        double height = 0;

        public MagViewerPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public string PdfUrl { get; set; }

        /// <summary>
        /// The url is loaded into the web view, while pdfUrl is kept for the download handlers that
        /// open it outside the app.
        /// </summary>
        public MagViewerPage(string url, string pdfUrl = "")
        {
            InitializeComponent();
            this.BindingContext = new BaseViewModel(true, this.Navigation);

            ShowActivity();

            PdfUrl = pdfUrl;

            // When offline, no handlers are attached and no source is set, so the spinner area
            // stays up with this message and the browser stays hidden.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                actLabel.Text = "No internet connection detected." + Environment.NewLine + "Please check internet connection";
            }
            else
            {
                browser.DownloadPDF += async (s, e) =>
                {
                    await Launcher.OpenAsync(new Uri(this.PdfUrl));
                };

                // This is a case-sensitive substring test, so any URL containing "pdf" anywhere is
                // opened externally; this handler does not cancel the in-view load.
                browser.NavigationStarted += async (object sender, NavigationEventArgs e) =>
                {
                    if(e.Url.Contains("pdf"))
                    {
                        await Launcher.OpenAsync(new Uri(e.Url));
                    }
                };
                // Both this and the Navigated handler reveal the browser, so whichever finish
                // event fires first swaps out the spinner.
                browser.NavigationFinished += (object sender, NavigationEventArgs e) =>
                {
                    browserLoaded = true;
                    ShowBrowser();
                };
                browser.Navigating += async (object sender, WebNavigatingEventArgs e) =>
                {
                    // Setting Cancel stops the web view from loading the PDF itself before the
                    // same URL is passed to the launcher.
                    if(e.Url.Contains("pdf"))
                    {
                        e.Cancel = true;
                        await Launcher.OpenAsync(new Uri(e.Url));
                    }
                };
                browser.Navigated += (object sender, WebNavigatedEventArgs e) =>
                {
                    browserLoaded = true;
                    ShowBrowser();
                };
                browser.Source = new UrlWebViewSource
                {
                    Url = url
                };
            }
        }

        protected async void DownloadMagazine(object sender, EventArgs args)
        {
            await Launcher.OpenAsync(new Uri(this.PdfUrl));
        }

        protected void CloseMagazine(object sender, EventArgs args)
        {
            // The returned task is not awaited, so the handler returns before the pop animation
            // completes.
            this.Navigation.PopModalAsync(true);
        }

        void ShowActivity()
        {
            actWrapper.IsVisible = true;
            actIndicator.IsRunning = true;
            actIndicator.IsVisible = true;
            browser.IsVisible = false;
        }

        void ShowBrowser()
        {
            actWrapper.IsVisible = false;
            actIndicator.IsRunning = false;
            actIndicator.IsVisible = false;
            browser.IsVisible = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // Layout events can repeat with the same size, and this check skips them.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                ChangeOrientation(width, height);
            }
        }

        protected void ChangeOrientation(double width, double height)
        {
            // A square size counts as portrait.
            bool isLandscape = width > height;
            if (isLandscape)
            {
                if (Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                {
                    this.Padding = new Thickness(0, 20, 0, 0);
                }

                if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                {
                    ResizeMenu(150);
                }

                // On Android the landscape width picks the menu size: for example, a width of 500
                // is not below 480 but is below 568, so 200 is used, and 600 matches neither
                // branch.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (width < 480)
                    {
                        ResizeMenu(150);
                    }
                    else if (width < 568)
                    {
                        ResizeMenu(200);
                    }
                }
            }
            else
            {
                if (Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                {
                    this.Padding = new Thickness(0, 47, 0, 0);
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (height < 480)
                    {
                        ResizeMenu(150);
                    }
                    else if (height < 568)
                    {
                        ResizeMenu(200);
                    }
                }
            }
        }

        protected void ResizeMenu(int width)
        {
        }

        protected async void OpenUrl(object sender, EventArgs args)
        {
            // The tap parameter is appended to the itms-books scheme.
            await Launcher.OpenAsync(new Uri("itms-books://" + ((args as TappedEventArgs).Parameter).ToString()));
        }
    }
}
