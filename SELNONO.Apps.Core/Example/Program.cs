/*
 * Exercises the core library from the command line. With the site and RSS addresses set in
 * Settings, it prints two rounds of feed items, a title lookup and a refresh. It then reads the
 * magazine feed named by the third argument, both whole and paged, and prints an article's content
 * both ways from the fourth.
 */
using System;
using System.Threading.Tasks;
using SELNONO.Apps.Core;
using SELNONO.Apps.Core.Data;

namespace SELNONO.Apps.Core.Example
{
	/// <summary>
	/// Runs the core library: Example SITE_URL RSS_URL MAGAZINE_FEED_URL ARTICLE_URL
	/// </summary>
	public static class Program
	{
		public static async Task Main(string[] args)
		{
			// Settings are static and are filled before the DataSource is built; fewer than four
			// arguments make an args index throw IndexOutOfRangeException.
			Settings.SiteUrl = args[0];
			Settings.RssUrl = args[1];

			var source = new DataSource();
			foreach (var item in await source.GetItemsAsync(0, 2))
				Console.WriteLine($"{item.PubDate:yyyy-MM-dd} {item.Title}: {item.Description} ({item.Link}, {item.ImageUrl})");
			Console.WriteLine($"CanLoadMore: {source.CanLoadMore}");
			foreach (var item in await source.GetItemsAsync(2, 2))
				Console.WriteLine($"{item.PubDate:yyyy-MM-dd} {item.Title}");
			Console.WriteLine($"CanLoadMore: {source.CanLoadMore}");
			Console.WriteLine($"FindItemByTitle: {(await source.FindItemByTitle("New Rifles for 2021"))?.Link}");
			Console.WriteLine($"RefreshData: {source.RefreshData()}");

			var reader = new RssReader();
			foreach (var issue in reader.ReadMediaFeed(args[2]))
				Console.WriteLine($"{issue.Title}: {issue.ImageUrl} {issue.PdfUrl}");
			var paged = reader.GetPagedMediaFeed(args[2], 2);
			Console.WriteLine($"TotalCount {paged.TotalCount}, PageSize {paged.PageSize}, PageCount {paged.PageCount}, CurrentPage {paged.CurrentPage}");

			var articles = new ArticleReader();
			Console.WriteLine(await articles.GetArticleContent(args[3]));
			Console.WriteLine(await articles.GetArticleContent2(args[3], "<div class=\"video\"><iframe src=\"https://www.youtube.com/embed/{{ytId}}\"></iframe></div>"));
		}
	}
}
