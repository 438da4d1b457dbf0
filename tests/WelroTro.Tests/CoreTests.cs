/*
 * Tests RssReader, DataSource and the two ArticleReader methods directly. Their input is either
 * sample pages reached through the HttpClient proxy that Served sets, or files a test writes with
 * Own into its own temporary folder. Settings is static, so tests that set RssUrl or SiteUrl
 * depend on the assembly running tests one at a time, as Served sets. A failing feed read gives a
 * single item titled "Cannot connect to server." rather than throwing, and several tests check for
 * that item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SELNONO.Apps.Core;
using SELNONO.Apps.Core.Data;
using Xunit;

namespace WelroTro.Tests
{
	public class CoreTests : Served
	{
		/// <summary>
		/// This host is never resolved directly: requests go through the proxy, which answers them
		/// from the sample folder.
		/// </summary>
		const string Site = "http://magazines.example";
		/// <summary>
		/// The server builds this feed from the americanhunter issue folders, newest first.
		/// </summary>
		const string Hunter = "http://www.nxtbook.com/fx/clients/selnono/rss.php?mp=/nxtbooks/selnono/americanhunter";
		/// <summary>
		/// GetArticleContent2 puts the video id in place of {{ytId}}, so the tests find the id as
		/// the text of this div.
		/// </summary>
		const string Template = "<div class=\"yt\">{{ytId}}</div>";

		[Fact]
		public void ReadFeed_GivesDecodedItems_OrOneCannotConnectItem()
		{
			var items = new RssReader().ReadFeed(Site + "/news/rss.xml").ToList();

			Assert.Equal(3, items.Count);
			// The &amp; entity in the feed comes back decoded in the title.
			Assert.Equal("Range Day & Safety Tips", items[0].Title);
			Assert.Equal("How to plan a safe day at the range...", items[0].Description);
			Assert.Equal("A look at this year's new rifles...", items[1].Description);
			// The date is compared in UTC, so the check holds in any machine time zone.
			Assert.Equal(new DateTime(2021, 3, 3, 10, 0, 0), items[1].PubDate.ToUniversalTime());
			Assert.Equal(Site + "/articles/page.html", items[1].Link);
			Assert.Equal(Site + "/images/photo.png", items[1].ImageUrl);

			var failed = new RssReader().ReadFeed(Site + "/news/missing.xml").Single();
			Assert.Equal("Cannot connect to server.", failed.Title);
			var noEnclosure = Own("rss.xml", "<rss><channel><item><title>T</title><description>d</description><pubDate>Fri, 01 Jan 2021 00:00:00 GMT</pubDate><link>http://x</link></item></channel></rss>");
			// A single item without an enclosure turns the whole read into the error item; the
			// item is not simply dropped.
			Assert.Equal("Cannot connect to server.", new RssReader().ReadFeed(noEnclosure).Single().Title);
		}

		[Fact]
		public void ReadMediaFeed_KeepsOnlyIssuesWithCoverAndPdf()
		{
			var feed = Own("media.xml", "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel>"
				+ "<item><title>March 2021</title><pubDate>Mon, 01 Mar 2021 00:00:00 GMT</pubDate><link>http://x/3</link><enclosure url=\"http://x/3.png\" /><media:content url=\"http://x/3.pdf\" /></item>"
				+ "<item><title>February 2021</title><pubDate>Mon, 01 Feb 2021 00:00:00 GMT</pubDate><link>http://x/2</link><enclosure url=\"http://x/2.png\" /></item>"
				+ "<item><title>January 2021</title><pubDate>Fri, 01 Jan 2021 00:00:00 GMT</pubDate><link>http://x/1</link><media:content url=\"http://x/1.pdf\" /></item>"
				+ "</channel></rss>");

			// Of the three items, only March has both an enclosure (cover) and media:content
			// (PDF). February lacks the PDF and January lacks the cover, so both are left out.
			var issue = new RssReader().ReadMediaFeed(feed).Single();

			Assert.Equal("March 2021", issue.Title);
			Assert.Equal("http://x/3.png", issue.ImageUrl);
			Assert.Equal("http://x/3.pdf", issue.PdfUrl);
		}

		[Fact]
		public void GetPagedMediaFeed_HoldsEveryIssueInOnePage()
		{
			var paged = new RssReader().GetPagedMediaFeed(Hunter, 20);

			Assert.Equal(42, paged.TotalCount);
			// Results holds all 42 issues even though the page size is 20.
			Assert.Equal(42, paged.Results.Count);
			Assert.Equal(20, paged.PageSize);
			// PageCount is still worked out from the page size: 42 / 20, rounded up, is 3.
			Assert.Equal(3, paged.PageCount);
			Assert.Equal(1, paged.CurrentPage);
			// The title is the issue's index.html <title>, which the server uses in preference to
			// the folder's month and year.
			Assert.Equal("American Hunter June 2021", paged.Results[0].Title);

			var badDate = Own("media.xml", "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><item><title>March 2021</title><pubDate>soon</pubDate><link>http://x/3</link><enclosure url=\"http://x/3.png\" /><media:content url=\"http://x/3.pdf\" /></item></channel></rss>");
			// An unparsable pubDate also turns the whole feed into the error item.
			Assert.Equal("Cannot connect to server.", new RssReader().GetPagedMediaFeed(badDate, 20).Results.Single().Title);
		}

		[Fact]
		public async Task DataSource_PagesNewestFirst_AndFindsByTitle()
		{
			// DataSource reads its feed from the static Settings.RssUrl.
			Settings.RssUrl = Site + "/news/rss.xml";
			var source = new DataSource();

			// The arguments act as a start and a count. (0, 2) gives two of the three items, so
			// more remain. (2, 2) gives only the last one, after which CanLoadMore is false.
			var first = (await source.GetItemsAsync(0, 2)).ToList();
			Assert.True(source.CanLoadMore);
			var rest = (await source.GetItemsAsync(2, 2)).ToList();
			Assert.False(source.CanLoadMore);

			// Items come newest first by pubDate. The feed lists Range Day first, but New Rifles,
			// dated March 3, sorts ahead of it.
			Assert.Equal(new[] { "New Rifles for 2021", "Range Day & Safety Tips" }, first.Select(i => i.Title));
			Assert.Equal("Hunting Season Opens", rest.Single().Title);
			Assert.Equal(Site + "/articles/page.html", (await source.FindItemByTitle("New Rifles for 2021")).Link);
		}

		[Fact]
		public async Task RefreshData_IsTrueOnAFirstLoad_FalseOnAnUnchangedFeed_TrueOnANewItem()
		{
			const string item = "<item><title>{0}</title><description>d</description><pubDate>{1}</pubDate><link>http://x</link><enclosure url=\"http://x.png\" /></item>";
			var one = string.Format(item, "Older", "Fri, 01 Jan 2021 00:00:00 GMT");
			Settings.RssUrl = Own("news.xml", "<rss><channel>" + one + "</channel></rss>");
			// A source that has not loaded anything yet reports any feed as new.
			Assert.True(new DataSource().RefreshData());
			var source = new DataSource();
			await source.GetItemsAsync(0, 10);

			// Once GetItemsAsync has loaded the feed, the same unchanged feed reports no change.
			Assert.False(source.RefreshData());

			// Own overwrites news.xml behind the same URL and puts a newer item first, so the next
			// refresh reports a change.
			Own("news.xml", "<rss><channel>" + string.Format(item, "Newer", "Mon, 01 Feb 2021 00:00:00 GMT") + one + "</channel></rss>");
			Assert.True(source.RefreshData());
		}

		[Fact]
		public async Task GetArticleContent_GivesTitleByLineBodyAndTags()
		{
			var content = await new ArticleReader().GetArticleContent(Site + "/articles/story.html");

			// The result is made of page parts in order: the header, the by-line, body paragraphs,
			// images given an empty style and the full-width class, then tag links. The &amp;
			// stays encoded in this HTML.
			Assert.Equal("<h1 class=\"header-no-marquee\">Range Day &amp; Safety Tips</h1><p class=\"by-line\">By Jane Field</p>"
				+ "<p>Plan your day at the range before you go.</p><img src=\"/images/news1.png\" style=\"\" class=\"full-width\">"
				+ "<a href=\"/tags/safety\">Safety</a>", content);
		}

		[Fact]
		public async Task GetArticleContent_WithNoBody_LeavesOutBodyAndTags()
		{
			var page = Own("nobody.html", "<h1 class=\"header-no-marquee\">Title</h1><div class=\"tags\">Tag</div>");

			// Without a body the tags are left out as well, even though the page has a tags div.
			Assert.Equal("<h1 class=\"header-no-marquee\">Title</h1>", await new ArticleReader().GetArticleContent(page));
		}

		[Fact]
		public async Task GetArticleContent2_CleansThePage_AndEmbedsTheVideo()
		{
			// Relative image and link URLs are made absolute against SiteUrl.
			Settings.SiteUrl = Site;

			var html = await new ArticleReader().GetArticleContent2(Site + "/articles/page.html", Template);

			Assert.DoesNotContain("<nav", html);
			Assert.DoesNotContain("Menu", html);
			Assert.DoesNotContain("Footer links", html);
			Assert.DoesNotContain("Advert", html);
			// The relative image source is made absolute in both src and data-src.
			Assert.Contains("<div class=\"article\"><img src=\"http://magazines.example/images/photo.png\" data-src=\"http://magazines.example/images/photo.png\"><p></p>", html);
			Assert.Contains("<a href=\"http://magazines.example/articles/story.html\">", html);
			Assert.Contains("<div style=\"margin-top:-150px\">Gallery</div>", html);
			Assert.Contains("<div class=\"yt\">Ab3_x-9Z</div>", html);
		}

		[Fact]
		public async Task GetArticleContent2_TakesTheVideoIdFromEmbedShortAndWatchLinks_NotFromClosingTags()
		{
			// Each link form carries an id containing _ or -, to check that those characters stay
			// in the id. The match must stop at the closing quote so that no tag text follows the
			// id.
			var pages = new[]
			{
				("Kq3_dT9-x1", "<div class=\"video-responsive\"><iframe width=\"560\" height=\"315\" src=\"https://www.youtube.com/embed/Kq3_dT9-x1\" frameborder=\"0\" allowfullscreen></iframe></div>"),
				("Ab_1-c", "<div id=\"video-area\"><iframe src=\"https://youtu.be/Ab_1-c\"></iframe></div>"),
				("Zy9_k", "<div id=\"video-area\"><a href=\"https://www.youtube.com/watch?v=Zy9_k\">Watch</a></div>"),
			};

			foreach (var (id, video) in pages)
			{
				var page = Own(id + ".html", "<div>" + video + "</div>");
				Assert.Contains("<div class=\"yt\">" + id + "</div>", await new ArticleReader().GetArticleContent2(page, Template));
			}
		}
	}
}
