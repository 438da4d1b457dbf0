/*
 * Static values shared by the whole process and read by other classes: SiteUrl prefixes
 * root-relative article links, and RssUrl supplies DataSource's feed. Nothing here sets defaults.
 */
namespace SELNONO.Apps.Core
{
    public static class Settings
    {
        public static string SiteName { get; set; }
        public static string SiteUrl { get; set; }
        public static string RssUrl { get; set; }
		public static string Logo { get; set; }
		public static string FaceBookUrl { get; set; }
		public static string YouTubeUrl { get; set; }
		public static string TwitterUrl { get; set; }
		public static float ScreenWidth { get; set; }
	}
}
