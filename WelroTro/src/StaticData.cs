/*
 * Holds four RSS item lists as static properties shared across the app; each stays null until
 * assigned.
 */
using System.Collections.Generic;
using SELNONO.Apps.Core.Data;

namespace WelroTro
{
    public static class StaticData
    {
        public static List<RSSItem> ARFeed { get; set; }
        public static List<RSSItem> SIFeed { get; set; }
        public static List<RSSItem> AHFeed { get; set; }
        public static List<RSSItem> AFFFeed { get; set; }
    }
}
