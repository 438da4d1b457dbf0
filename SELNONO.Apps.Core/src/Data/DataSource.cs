/*
 * Holds the RSS items read from Settings.RssUrl, sorted newest first, and serves them by page or
 * by title. GetItemsAsync loads the feed on first use and RefreshData reloads it. Both set
 * isLoading around the read, and FindItemByTitle waits on that flag. CanLoadMore tells paging
 * callers whether another page remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SELNONO.Apps.Core.Data
{
    public class DataSource
    {
        private IEnumerable<RSSItem> _items;
        private string feedUrl = "https://outdoor-magazine.example/rss";
        public bool CanLoadMore = true;
		private bool isLoading;

        public DataSource()
        {
            // Replaces the field's initial URL, so Settings.RssUrl must be set before
            // construction.
            feedUrl = Settings.RssUrl;
        }

        public bool RefreshData()
        {
            var original = _items;
            isLoading = true;
            RssReader reader = new RssReader();
            _items = reader.ReadFeed(feedUrl).OrderByDescending(a => a.PubDate);
            isLoading = false;
            // With no earlier load every title compares with null, so only an empty feed counts as
            // unchanged.
            if (_items.FirstOrDefault()?.Title == original?.FirstOrDefault()?.Title && _items.LastOrDefault()?.Title == original?.LastOrDefault()?.Title)
                return false;

            return true;
        }

        public async Task<RSSItem> FindItemByTitle(string title)
        {
            // Polls every 500 ms until no load is flagged. Returns null when no title matches
            // exactly.
            while (isLoading)
            {
                await Task.Delay(500);
            }

			return _items.FirstOrDefault(a => a.Title == title);
        }

 

        public async Task<IEnumerable<RSSItem>> GetItemsAsync(int skip, int take)
        {


			if (_items == null)
			{
				isLoading = true;
				RssReader reader = new RssReader();
				_items = reader.ReadFeed(feedUrl).OrderByDescending(a => a.PubDate);
				isLoading = false;
			}

            // This delay just mocks a slow data source / API requests
            await Task.Delay(1);

            // With 25 items, skip 0 and take 10 gives 10 < 25, so more remain. Skip 20 and take 10
            // gives 30, so none remain. An exact fit such as skip 15 and take 10 also reports
            // none.
            if (skip + take < _items.Count())
            {
                CanLoadMore = true;
            }
            else
            {
                CanLoadMore = false;
            }

            return _items.OrderByDescending(a => a.PubDate).Skip(skip).Take(take);
        }
    }
}
