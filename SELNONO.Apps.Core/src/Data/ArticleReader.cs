/*
 * Downloads article pages over HTTP and turns them into HTML for display. GetArticleContent2 first
 * passes the page through LoadDocument, which removes nav elements and divs matched by class or id
 * and prefixes root-relative src and href values with Settings.SiteUrl. It then lifts images out
 * of their wrappers and swaps the first video block for a YouTube template supplied by the caller.
 * GetArticleContent instead parses the page itself and joins only the title, byline, body and
 * tags. Both methods create and dispose their own HttpClient per call and turn any exception into
 * a fixed error paragraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using HtmlAgilityPack;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace SELNONO.Apps.Core.Data
{
	public class ArticleReader
	{
		public ArticleReader()
		{
		}


		/// <summary>
		/// Parses the HTML and removes every nav element plus any div whose class attribute
		/// contains one of the listed fragments. Matching is by substring, so "footer" also hits
		/// "site-footer" and "clearfix" hits any div that has that class anywhere in its list.
		/// </summary>
		private HtmlDocument LoadDocument(string html)
		{
			var document = new HtmlDocument();
			document.LoadHtml(html);

			var divsToRemove = new List<HtmlNode>();
			divsToRemove.AddRange(document.DocumentNode.Descendants("nav"));
			divsToRemove.AddRange(document.DocumentNode.Descendants("div")
				.Where(d => d.Attributes.Contains("class") &&
					   (d.Attributes["class"].Value.Contains("HeaderPartial") ||
						d.Attributes["class"].Value.Contains("PushMenu") ||
						d.Attributes["class"].Value.Contains("modal fade masternav_modal") ||
						d.Attributes["class"].Value.Contains("footer") ||
						d.Attributes["class"].Value.Contains("appears_in no-print") ||
						d.Attributes["class"].Value.Contains("clearfix") ||
			            d.Attributes["class"].Value.Contains("blog-container hidden-print") ||
						d.Attributes["class"].Value.Contains("col-lg-8 col-md-9") ||
		                d.Attributes["class"].Value.Contains("col-lg-1 col-md-1")
               )));

			divsToRemove.AddRange(document.DocumentNode.Descendants("div")
				.Where(d => d.Attributes.Contains("class") &&
					   (d.Attributes["class"].Value.Contains("master_nav") || 
						d.Attributes["class"].Value.Contains("navbar navbar-expand") ||
						d.Attributes["class"].Value.Contains("nav-search-container container-xl") ||
						d.Attributes["class"].Value.Contains("sticky-header") ||
						d.Attributes["class"].Value.Contains("newsletter-subscribe") ||
						d.Attributes["class"].Value.Contains("col-12 col-lg-4 col-xl-3 text-center d-print-none d-flex flex-column") ||
                        d.Attributes["class"].Value.Contains("blog-container hidden-print") ||
						d.Attributes["class"].Value.Contains("component more-from-selnono padding-bottom-xs d-print-none") ||
						d.Attributes["class"].Value.Contains("component latest-stories-list d-print-none") ||
						d.Attributes["class"].Value.Contains("interests-list")
					   )));
			// The id is also tested by substring, so any div whose id contains "gpt" is removed.
			divsToRemove.AddRange(document.DocumentNode.Descendants("div")
			.Where(d => d.Id.Contains("gpt"))); 
            


			// Nodes are removed only after all three queries have been fully copied into the list,
			// so the tree does not change while it is still being walked.
			foreach (var block in divsToRemove) block.Remove();

			//append site url to media src
			foreach (var media in document.DocumentNode.Descendants()
				.Where(d => d.Attributes.Contains("src") && d.Attributes["src"].Value.StartsWith("/") && !d.Attributes["src"].Value.StartsWith("//")))
			{
				// Root-relative paths only; protocol-relative "//host" values are left as they are.
				media.Attributes["src"].Value = Settings.SiteUrl + media.Attributes["src"].Value;
			}
			// Same rewrite for href: "/news/a" becomes SiteUrl + "/news/a". If one assignment
			// throws, the exception is swallowed, that link keeps its old value and the loop goes
			// on.
			foreach (var media in document.DocumentNode.Descendants()
				.Where(d => d.Attributes.Contains("href") && d.Attributes["href"].Value.StartsWith("/") && !d.Attributes["href"].Value.StartsWith("//")))
			{
                try
                {
                    media.Attributes["href"].Value = Settings.SiteUrl + media.Attributes["href"].Value;
                }
                catch (Exception) { }
				
			}
			
			return document;
		}

		/// <summary>
		/// The caller's youtubeTemplate is expected to contain the placeholder {{ytId}}, which is
		/// replaced with the extracted video id before the text is parsed into a node.
		/// </summary>
		public async Task<string> GetArticleContent2(string url, string youtubeTemplate)
		{
			var client = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				UseCookies = false
			});

			try
			{

			var html = await client.GetStringAsync(url).ConfigureAwait(false);

            var document = LoadDocument(html);
				

			// ToList takes a snapshot of the images because each pass inserts a copy and removes
			// the original, which would otherwise change the sequence being enumerated.
			foreach (var media in document.DocumentNode.Descendants("img")
				.Where(d => d.Attributes.Contains("src"))
				.ToList())
			{
				// LoadDocument already rewrote root-relative src values but not data-src, so
				// data-src is made absolute here. When data-src qualifies, src is not looked at.
				if (media.Attributes.Contains("data-src") && media.Attributes["data-src"].Value.StartsWith("/") && !media.Attributes["data-src"].Value.StartsWith("//"))
				{
					media.Attributes["data-src"].Value = Settings.SiteUrl + media.Attributes["data-src"].Value;
				}
				else 	if (media.Attributes["src"].Value.StartsWith("/") && !media.Attributes["src"].Value.StartsWith("//"))
				{
					media.Attributes["src"].Value = Settings.SiteUrl + media.Attributes["src"].Value;
				}
				// The image is cloned, the clone is placed as a sibling just before the image's
				// parent, and the original is removed. The image ends up outside its wrapper
				// element, while the wrapper itself stays in the tree.
				var copy = document.CreateElement("img");
				copy.CopyFrom(media);
				media.ParentNode.ParentNode.InsertBefore(copy, media.ParentNode);
					media.ParentNode.RemoveChild(media);
			}
			// Only the first div whose inline style contains "margin-top: 30px;" is changed. Its
			// whole style value is replaced, which drops any other declarations it had.
			var img = document.DocumentNode.Descendants("div")
				.Where(d => d.Attributes.Contains("style") && d.Attributes["style"].Value.Contains("margin-top: 30px;"));
			if (img.Any())
					img.First().Attributes["style"].Value = "margin-top:-150px";

			// Matches the id "video-area" or a class containing "video-responsive". Only the first
			// match is replaced.
			var video = document.DocumentNode.Descendants("div")
				.Where(d => d.Id == "video-area" || (d.Attributes.Contains("class")  && d.Attributes["class"].Value.Contains("video-responsive")));
			if (video.Any())
			{
                    // The first pattern accepts youtu.be/ and a bare youtube/ path. For example,
                    // "youtu.be/abc123" gives group 1 = "abc123".
                    var match = Regex.Match(video.FirstOrDefault().InnerHtml, @"youtu(?:\.be|be)/(?:[^""'<>\s]*v(?:/|=)|(?:[^""'<>\s]*/)?)([a-zA-Z0-9-_]+)");
                    if (match.Success)
					{
                        var youtubeId = match.Groups[1].Value;

						var newNode = HtmlNode.CreateNode(youtubeTemplate.Replace("{{ytId}}", youtubeId));
						video.FirstOrDefault().ParentNode.ReplaceChild(newNode, video.FirstOrDefault());
                    }
                    else {
                        // Retries with youtube.com allowed. For "youtube.com/embed/abc123", the
                        // optional path group takes "embed/" and captures "abc123". For
                        // "youtube.com/watch?v=abc123", the v= branch applies. If neither pattern
                        // matches, the video block stays as it was.
                        match = Regex.Match(video.FirstOrDefault().InnerHtml, @"youtu(?:\.be|be\.com)/(?:[^""'<>\s]*v(?:/|=)|(?:[^""'<>\s]*/)?)([a-zA-Z0-9-_]+)");
						if (match.Success)
                        {
                            var youtubeId = match.Groups[1].Value;

                            var newNode = HtmlNode.CreateNode(youtubeTemplate.Replace("{{ytId}}", youtubeId));
                            video.FirstOrDefault().ParentNode.ReplaceChild(newNode, video.FirstOrDefault());
                        }
                    }
				}

			// Returns the whole cleaned document, not just the article body.
			return document.DocumentNode.OuterHtml;
			}
			catch (Exception)
			{
				// Network, parsing and node-editing exceptions all end up here, so the caller gets
				// this string instead of an error.
				return "<p>Cannot connect to server. Please check internet connection.</p>";
			}
			finally
			{
				// Each call owns and disposes its own client.
				client.Dispose();
			}
		}



		/// <summary>
		/// Unlike GetArticleContent2, this method skips LoadDocument, so links stay as the page had
		/// them. It builds a fragment from selected parts of the page only.
		/// </summary>
		public async Task<string> GetArticleContent(string url)
		{
			var client = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				UseCookies = false
			});

			try {

					var html = await client.GetStringAsync(url).ConfigureAwait(false);

					var document = new HtmlDocument();
					document.LoadHtml(html);

					var images = document.DocumentNode.Descendants("img").ToList();

					//remove style in images
					for (int i = 0; i < images.Count; i++)
					{
						HtmlNode item = images[i];

						// Only images that have a style attribute get it emptied and their class
						// overwritten with "full-width". Images without a style attribute are left
						// untouched.
						if (item.Attributes["style"] != null)
						{
							item.Attributes["style"].Value = "";
							item.SetAttributeValue("class", "full-width");
						}
					}

					var h1title = document.DocumentNode.Descendants("h1")
						.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Contains("header-no-marquee"));

					var byLine = document.DocumentNode.Descendants("p")
						.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Contains("by-line"));

					var img = document.DocumentNode.Descendants("div")
						.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Contains("main-img-container"));

					var body = document.DocumentNode.Descendants("div")
						.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Contains("body-content"));

					var tags = document.DocumentNode.Descendants("div")
                        .Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Contains("tags"));

					// Pieces are appended in order: title, byline, body, tags. Each takes only its
					// first match, and if nothing matches the result is an empty string.
					string result = "";

					if (h1title.Any())
					{
						result += h1title.First().OuterHtml;
					}

					if (byLine.Any())
						result += byLine.First().OuterHtml;

					if (img.Any())
					{
					}

					if (body.Any())
					{
						result += body.First().InnerHtml;
						// Tags are appended only when a body was found.
						if (tags.Any())
						{
							result += tags.First().InnerHtml;
						}
					}
						

					return result;
			}
			catch (Exception)
			{
				return "<p>Cannot connect to server. Please check internet connection.</p>";
			}
			finally
			{
				client.Dispose();
			}
		}
	}
}
