// Stand-in for the magazines' web host, which these machines can't reach: serves a folder on
// 127.0.0.1 and answers as an HTTP proxy too, so the app's own URLs reach it unchanged.
// "…/rss.php?mp=PATH" answers a media RSS feed of the issues under PATH: one folder an issue,
// named YYYY-MM, titled by the <title> of its index.html or else by its month and year, with
// cover.png as its cover and issue.pdf as its PDF. Any other path answers the file at that path.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MagazineServer
{
    public class MagazineServer
    {
        readonly string folder;
        readonly TcpListener listener;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public MagazineServer(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public void Stop() => listener.Stop();

        public static void Main(string[] args)
        {
            var server = new MagazineServer(args[0], int.Parse(args[1]));
            Console.WriteLine($"serving {args[0]} on 127.0.0.1:{server.Port}");
            Task.Delay(-1).Wait();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var target = (reader.ReadLine() ?? "").Split(' ').ElementAtOrDefault(1) ?? "/";
                string host = null, line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        host = line.Substring(5).Trim();
                var url = new Uri(target.StartsWith("/") ? "http://" + (host ?? "localhost") + target : target);
                var (status, type, body) = Answer(url);
                var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        (string, string, byte[]) Answer(Uri url)
        {
            var path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
            var mp = Regex.Match(url.Query, @"[?&]mp=([^&]*)");
            if (url.AbsolutePath.EndsWith("/rss.php") && mp.Success)
                return ("200 OK", "application/rss+xml", Encoding.UTF8.GetBytes(Feed(url, Uri.UnescapeDataString(mp.Groups[1].Value).Trim('/'))));
            if (path.StartsWith(folder) && File.Exists(path))
                return ("200 OK", ContentType(path), File.ReadAllBytes(path));
            return ("404 Not Found", "text/plain", Encoding.ASCII.GetBytes("not found"));
        }

        string Feed(Uri url, string magazine)
        {
            var dir = new DirectoryInfo(Path.Combine(folder, magazine));
            var issues = dir.Exists ? dir.GetDirectories().Where(d => Regex.IsMatch(d.Name, @"^\d{4}-\d{2}$")).OrderByDescending(d => d.Name) : Enumerable.Empty<DirectoryInfo>();
            var feed = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>")
                .Append(WebUtility.HtmlEncode(dir.Name)).Append("</title>\n");
            foreach (var issue in issues)
            {
                var date = DateTime.ParseExact(issue.Name, "yyyy-MM", CultureInfo.InvariantCulture);
                var page = Path.Combine(issue.FullName, "index.html");
                var title = File.Exists(page) ? Regex.Match(File.ReadAllText(page), "<title>(.*?)</title>").Groups[1].Value : date.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
                var link = $"http://{url.Authority}/{magazine}/{issue.Name}/";
                feed.Append($"<item><title>{WebUtility.HtmlEncode(title)}</title><pubDate>{date:R}</pubDate><link>{link}index.html</link>")
                    .Append($"<enclosure url=\"{link}cover.png\" type=\"image/png\" /><media:content url=\"{link}issue.pdf\" type=\"application/pdf\" /></item>\n");
            }
            return feed.Append("</channel></rss>\n").ToString();
        }

        static string ContentType(string path)
        {
            switch (Path.GetExtension(path))
            {
                case ".html": return "text/html; charset=utf-8";
                case ".xml": return "application/rss+xml";
                case ".png": return "image/png";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}
