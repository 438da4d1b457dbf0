/*
 * Reads RSS feeds with LINQ to XML into RSSItem objects. ReadFeed fills title, description, dates,
 * link and enclosure image. ReadMediaFeed and GetPagedMediaFeed keep only items that carry both an
 * enclosure and a Media RSS content element, whose url becomes PdfUrl. Each reader stores its list
 * in the shared posts field. On any exception it substitutes a single placeholder item describing
 * a connection problem, so callers get a one-item list instead of an error. GetPagedMediaFeed
 * wraps the full list in a PagedResult.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using SELNONO.Apps.Core;

namespace SELNONO.Apps.Core.Data
{
    /// <summary>
    /// Date keeps the raw pubDate text, while PubDate holds it parsed. RssReader never sets
    /// Content, and only ReadFeed sets Description.
    /// </summary>
    public class RSSItem
    {
        public string Title { get; set; }
        public string Link { get; set; }
        public DateTime PubDate { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
        public string ImageUrl {get;set;}
        public string PdfUrl { get; set; }
    }

    public class RssReader
    {
        /// <summary>
        /// Holds the last list produced by any read method; each call overwrites it.
        /// </summary>
        IEnumerable<RSSItem> posts;
        public IEnumerable<RSSItem> ReadFeed(string url)
        {
            try
            {
                // The current file time is appended as a query string so that each request URL
                // differs.
                var ticks = DateTime.Now.ToFileTime();
                var items = XDocument.Load(url + "?" + ticks).Descendants("item");
                // Description always ends in an ellipsis: "Rain ahead." becomes "Rain ahead..."
                // and "Rain ahead" becomes "Rain ahead...". A missing element or an unparsable
                // pubDate throws when the query runs.
                var collection = from item in items
                                 select new RSSItem
                                 {
                                     Title = WebUtility.HtmlDecode(item.Element("title").Value),
                                     Description = WebUtility.HtmlDecode(item.Element("description").Value + (item.Element("description").Value.EndsWith(".") ? ".." : "...")),
                                     PubDate = DateTime.Parse(item.Element("pubDate").Value),
                                     Date = item.Element("pubDate").Value,
                                     Link = item.Element("link").Value,
									 ImageUrl = item.Element("enclosure").Attribute("url").Value
								 };

                // ToList runs the deferred query here, inside the try, so per-item failures are
                // caught instead of surfacing later at the caller.
                posts = collection.ToList();
            }
            catch (Exception)
            {
                // The fallback item sets only Title, Description and PubDate, so Link and ImageUrl
                // are null.
                RSSItem item = new RSSItem() { Title = "Cannot connect to server.", Description = "Please check data connection.", PubDate = DateTime.Now };
                // This local shadows the field; the next lines copy it into this.posts.
                List<RSSItem> posts = new List<RSSItem>();
                posts.Add(item);
                this.posts = posts;
            }


            return posts;
        }

		public IEnumerable<RSSItem> ReadMediaFeed(string url)
		{
            try {
                // The Media RSS namespace, needed to find the content element.
                XNamespace media = "http://search.yahoo.com/mrss/";
                // Unlike ReadFeed, no query string is added, text is not HTML-decoded and
                // Description is not set.
                var items = from item in XDocument.Load(url).Descendants("item") where item.Element("enclosure") != null && item.Element(media + "content")!=null select item;
                var collection = from item in items
                                 select new RSSItem
                                 {
                                     Title = item.Element("title").Value,
                                     PubDate = DateTime.Parse(item.Element("pubDate").Value),
                                     Date = item.Element("pubDate").Value,
                                     Link = item.Element("link").Value,
                                     ImageUrl = item.Element("enclosure").Attribute("url").Value,
                                     PdfUrl = item.Element(media + "content").Attribute("url").Value,

                                 };


                posts = collection.ToList();
            }
            catch (Exception)
            {
                RSSItem item = new RSSItem() { Title = "Cannot connect to server.", Description = "Please check data connection.", PubDate = DateTime.Now };
                List<RSSItem> posts = new List<RSSItem>();
                posts.Add(item);
                this.posts = posts;
            }


			return posts;
		}

        public PagedResult<RSSItem> GetPagedMediaFeed(string url, int pageSize)
        {
            try
            {
                XNamespace media = "http://search.yahoo.com/mrss/";
                var items = from item in XDocument.Load(url).Descendants("item") where item.Element("enclosure") != null && item.Element(media + "content") != null select item;
                var collection = from item in items
                                 select new RSSItem
                                 {
                                     Title = item.Element("title").Value,
                                     PubDate = DateTime.Parse(item.Element("pubDate").Value),
                                     Date = item.Element("pubDate").Value,
                                     Link = item.Element("link").Value,
                                     ImageUrl = item.Element("enclosure").Attribute("url").Value,
                                     PdfUrl = item.Element(media + "content").Attribute("url").Value,

                                 };


                posts = collection.ToList();
            }
            catch (Exception)
            {
                RSSItem item = new RSSItem() { Title = "Cannot connect to server.", Description = "Please check data connection.", PubDate = DateTime.Now };
                List<RSSItem> posts = new List<RSSItem>();
                posts.Add(item);
                this.posts = posts;
            }


			// Results hold every item, not a single page, and CurrentPage is always 1. For
			// example, 23 items with pageSize 10 gives 2.3, rounded up to a PageCount of 3. The
			// fallback list gives a TotalCount of 1.
			var paginatedResult = new PagedResult<RSSItem>();
			paginatedResult.TotalCount = posts.Count();
            paginatedResult.CurrentPage = 1;
            paginatedResult.PageSize = pageSize;
            paginatedResult.PageCount = (int)Math.Ceiling((double)paginatedResult.TotalCount / paginatedResult.PageSize);
			paginatedResult.Results = posts.ToList();
            
			return paginatedResult;
        }
    }

    /// <summary>
    /// A plain container for a list and its paging counts; it does no paging itself.
    /// </summary>
    public class PagedResult<T>
    {
        public IList<T> Results { get; set; }

        public int CurrentPage { get; set; }
        public int PageCount { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
    }
}
