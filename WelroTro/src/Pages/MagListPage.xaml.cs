/*
 * Shows magazine issues from a feed as a grid of MagazineControl items, filled 40 feed items at a
 * time as the user scrolls near the bottom. The constructor calls ReloadData, which reads the feed
 * into PagedResult when it is missing or empty and renders the first slice. The scroll handler
 * then advances PagedResult.CurrentPage and calls LoadPage for later slices. Only items whose
 * title holds a month and year are shown, with the title cut down to that text. Each finished
 * image load starts the next unloaded image, and issue clicks are passed on through
 * OpenMagIssueClicked.
 */
using SELNONO.Apps.Core.Data;
using WelroTro.Controls;
using WelroTro.Helpers;
using WelroTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelroTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MagListPage : ContentPage
    {
        public event MenuClickEventHandler Clicked;

        public event MenuClickEventHandler OpenMagIssueClicked;

        protected List<MagazineControl> controls;

        /// <summary>
        /// Running index given to each new control; it keeps counting across pages rather than
        /// restarting at zero.
        /// </summary>
        private int currentPosition;

        private bool isBusy = false;
        /// <summary>
        /// Holds the largest scroll offset at which the last load was triggered, so one bottom
        /// position starts only one load.
        /// </summary>
        private double lastScrollY = 0;

        public string BaseUrl { get; set; }
        public PagedResult<RSSItem> PagedResult { get; set; }

        int pageSize = 40;

        public MagListPage(string url)
        {
            InitializeComponent();
            BindingContext = new BaseViewModel(true, Navigation);
            ReloadData(url);
        }

        public void ReloadData(string url, int Page = 1)
        {
            Console.WriteLine("Page"+ Page);
            isBusy = true;
            BaseUrl = url;

            var reader = new RssReader();

            // The feed is only fetched when nothing is cached, so a later call reuses the existing
            // PagedResult instead of reading again.
            if (PagedResult == null || PagedResult.Results.Count == 0)
                PagedResult = reader.GetPagedMediaFeed(url,20);

            // Matches a month name or its short form followed by a year from 1970 to 2999, such as
            // "March 2021" or "Jan 1985".
            string exp = @"\b(?:Jan(?:uary)?|Feb(?:ruary)?|Mar(?:ch)?|Apr(?:il)?|May|Jun(?:e)?|Jul(?:y)?|Aug(?:ust)?|Sep(?:tember)?|Oct(?:ober)?|(Nov|Dec)(?:ember)?) (?:19[7-9]\d|2\d{3})(?=\D|$)";

            // The reader returns a single item with this exact title when it cannot reach the
            // server, so that case shows a message instead of the grid.
            if (PagedResult.Results.Count == 1 && PagedResult.Results.First().Title == "Cannot connect to server.")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                actIndicator.IsVisible = false;
                actLabel.Text = "Cannot connect to server.";
            });
            }
            else
            {
                if (controls == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    actWrapper.IsVisible = false;
                    wrapPanel.IsVisible = true;
                    scroll.IsVisible = true;
                });
                    controls = new List<MagazineControl>();
                }

               // Page is 1-based, so with a page size of 40, Page 2 skips 40 items and takes items
               // 40 through 79.
               var results = PagedResult.Results.Skip((Page -1)* pageSize).Take(pageSize);
                foreach (RSSItem item in results)
                {
                    MatchCollection matches = Regex.Matches(item.Title, exp);
                    if (matches.Count > 0)
                    {
                        // This overwrites the title on the cached RSSItem itself, not on a copy.
                        item.Title = matches[0].Value;
                        MagazineControl control = new MagazineControl(item, currentPosition);
                        controls.Add(control);
                        control.OpenMagIssueClicked += OpenMagazineIssue;
                        control.ImageLoaded += OnImageLoaded;
                        control.LoadImage();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            wrapPanel.Children.Add(control);
                        });

                        currentPosition++;
                    }
                }

                isBusy = false;
            }
        }

        async Task LoadPage(int page)
        {
            Console.WriteLine("Page" + page);
            string exp = @"\b(?:Jan(?:uary)?|Feb(?:ruary)?|Mar(?:ch)?|Apr(?:il)?|May|Jun(?:e)?|Jul(?:y)?|Aug(?:ust)?|Sep(?:tember)?|Oct(?:ober)?|(Nov|Dec)(?:ember)?) (?:19[7-9]\d|2\d{3})(?=\D|$)";

            var results = PagedResult.Results.Skip((page - 1) * pageSize).Take(pageSize);
            foreach (RSSItem item in results)
            {
                MatchCollection matches = Regex.Matches(item.Title, exp);
                if (matches.Count > 0)
                {
                    // The position is captured before the increment, so each control gets the
                    // index it had before the counter moved on.
                    int pos = currentPosition;
                    currentPosition++;
                    item.Title = matches[0].Value;
                    MagazineControl control = new MagazineControl(item, pos);
                    controls.Add(control);
                    control.OpenMagIssueClicked += OpenMagazineIssue;
                    control.ImageLoaded += OnImageLoaded;
                    control.LoadImage();

                    // Awaiting the UI-thread add keeps controls appended in feed order before the
                    // next item is handled.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        wrapPanel.Children.Add(control);
                    });
                }
            }

            isBusy = false;
        }

        /// <summary>
        /// Forwards the issue url with this page as sender, so subscribers need no reference to
        /// individual controls.
        /// </summary>
        private void OpenMagazineIssue(object sender, string url)
        {
            if (OpenMagIssueClicked != null)
                OpenMagIssueClicked(this, url);
        }

        /// <summary>
        /// Each finished image starts the first control still not loaded, so images load one after
        /// another; any exception here is discarded.
        /// </summary>
        private void OnImageLoaded(object sender, int id)
        {
            try
            {
                MagazineControl control = controls.FirstOrDefault(a => !a.IsLoaded);
                if (control != null)
                    control.LoadImage();
            }
            catch(Exception)
            { }
        }

         async void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            ScrollView scrolled = sender as ScrollView;
            // This is the largest possible scroll offset. For example, content 2000 high in an 800
            // high view gives 1200, and the handler passes this check once ScrollY reaches 1170.
            double height = scrolled.ContentSize.Height - scrolled.Height;

            if (height > e.ScrollY + 30 || lastScrollY == height)
                return;

            lastScrollY = height;
            // Detaching the handler while a page loads keeps scroll events raised during the await
            // from starting a second load.
            scroll.Scrolled -= ScrollView_Scrolled;
            if (!isBusy)
            {
                if (PagedResult.CurrentPage < PagedResult.PageCount)
                {
                    PagedResult.CurrentPage++;
                    await LoadPage(PagedResult.CurrentPage);
                }
            }
            scroll.Scrolled += ScrollView_Scrolled;
        }
    }
}
