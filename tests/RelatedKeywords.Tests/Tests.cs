/*
 * The tests check the parsing and Q&A counting on inline HTML, then exercise GoogleReq and
 * Program.Main against a local Python stub server. Stub starts that server and reads its base URL
 * from the server's first output line. It publishes the URL through the process-wide
 * RELATEDKEYWORDS_SERVER variable. ServerTests share one Stub through an xUnit class fixture.
 * Their Run helper swaps Console output to capture what Main prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RelatedKeywords
{
    /// <summary>
    /// 検索結果ページの解析とQ&Aサイト判定
    /// </summary>
    public class ParseTests
    {
        /// <summary>
        /// The expected count is "1234", so the parser keeps only the number and strips the
        /// grouping comma and the timing text.
        /// </summary>
        const string Stats = "<div id='result-stats'>約 1,234 件 （0.25 秒）</div>";
        /// <summary>
        /// The second result block has no span.st snippet.
        /// </summary>
        const string Search = "<div id='search'><div class='rc'><a href='https://a.example/'><h3>A</h3></a><span class='st'>a text</span></div>"
            + "<div class='rc'><a href='https://okwave.jp/qa/1'><h3>B</h3></a></div></div>";

        [Fact]
        public void ResultPage()
        {
            var (related_keys, site_title, site_url, site_all, google_kensuu) =
                new AngleParse().HtmlParse(Stats + Search + "<div id='brs'><p>k1</p><p>k2</p></div>");
            Assert.Equal(new[] { "k1", "k2" }, related_keys);
            // Slots beyond the parsed results are filled with "Not found", as the site_title[9]
            // check confirms.
            Assert.Equal(new[] { "A", "B", "Not found" }, site_title[..3]);
            Assert.Equal(new[] { "https://a.example/", "https://okwave.jp/qa/1", "Not found" }, site_url[..3]);
            Assert.Equal(new[] { "a text", "Not found" }, site_all[..2]);
            Assert.Equal("Not found", site_title[9]);
            Assert.Equal("1234", google_kensuu);
        }

        [Fact]
        public void NotResultPage()
        {
            // Without result statistics the page is not treated as a results page, and every field
            // returns the error sentinel.
            var (related_keys, site_title, site_url, site_all, google_kensuu) = new AngleParse().HtmlParse("<form></form>");
            Assert.Equal(new[] { "エラー#0002" }, related_keys);
            Assert.All(new[] { site_title[0], site_url[0], site_all[0], google_kensuu }, s => Assert.Equal("エラー#0002", s));
            // A results page without the brs block yields ["None"] as its related keywords instead
            // of an empty array.
            Assert.Equal(new[] { "None" }, new AngleParse().HtmlParse(Stats + Search).Item1);
        }

        [Fact]
        public void QASite()
        {
            var qa_get = new QASiteGet();
            // The blank line between the two sites survives as an empty entry.
            var qa_site = qa_get.QASiteArray("okwave.jp\r\n\r\noshiete.goo.ne.jp");
            Assert.Equal(new[] { "okwave.jp", "", "oshiete.goo.ne.jp" }, qa_site);
            string[] site_url = { "https://okwave.jp/1", "https://a.example/", "https://oshiete.goo.ne.jp/2", "https://okwave.jp/3",
                "Not found", "Not found", "Not found", "Not found", "Not found", "Not found" };
            // The expected 3 counts the two okwave.jp URLs and one oshiete.goo.ne.jp URL. Neither
            // the empty entry nor the "Not found" slots may add to it.
            Assert.Equal(3, qa_get.QASiteCount(qa_site, site_url));
        }
    }

    /// <summary>
    /// stubs/google.py（Googleとダウンロードサイトの代役）を起動し、RELATEDKEYWORDS_SERVER で接続
    /// </summary>
    public class Stub : IDisposable
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        public readonly string Url;
        readonly Process process;

        /// <summary>
        /// This walks up parent directories until stubs/google.py is found. At the filesystem root
        /// GetDirectoryName returns null, and Path.Combine then throws.
        /// </summary>
        static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "stubs", "google.py")) ? dir : FindRoot(Path.GetDirectoryName(dir));

        public Stub()
        {
            var info = new ProcessStartInfo("python3", "stubs/google.py 0") { WorkingDirectory = Root, RedirectStandardOutput = true };
            process = Process.Start(info);
            // The constructor blocks until the stub writes its first line, which becomes the base
            // URL.
            Url = process.StandardOutput.ReadLine();
            // The variable is process-wide. NotFound shows GoogleReq following it.
            Environment.SetEnvironmentVariable("RELATEDKEYWORDS_SERVER", Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RELATEDKEYWORDS_SERVER", null);
            process.Kill();
        }
    }

    /// <summary>
    /// 代役サーバー経由の取得と起動
    /// </summary>
    public class ServerTests : IClassFixture<Stub>
    {
        readonly Stub stub;
        /// <summary>
        /// xUnit creates one Stub for the whole class, so all these tests hit the same server
        /// process.
        /// </summary>
        public ServerTests(Stub stub) => this.stub = stub;

        [Fact]
        public async Task GetData()
        {
            var (_, site_title, site_url, _, google_kensuu) = new AngleParse().HtmlParse(await GoogleReq.GetData("大阪 観光", 0));
            Assert.Equal("2", google_kensuu);
            Assert.Equal(new[] { "大阪 観光 ホテル", "大阪 観光 ガイド", "Not found" }, site_title[..3]);
            Assert.Equal("https://oshiete.goo.ne.jp/qa/2002.html", site_url[0]);
        }

        [Fact]
        public async Task GetEncryption()
        {
            string text = File.ReadAllText(Path.Combine(Stub.Root, "stubs/downloads.example/files/RelatedKeywords.txt"));
            Assert.Equal(text, await GoogleReq.GetEncryption());
        }

        [Fact]
        public async Task NotFound()
        {
            // Appending "none/" makes every request fail, which covers the error paths.
            Environment.SetEnvironmentVariable("RELATEDKEYWORDS_SERVER", stub.Url + "none/");
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(() => GoogleReq.GetData("大阪", 1));
                await Assert.ThrowsAnyAsync<Exception>(() => GoogleReq.GetEncryption());
                // Both errors are printed, but Main still exits with 0.
                Assert.Contains("通信エラー: ダウンロードサイト\n通信エラー: 大阪\n", await Run(0, "大阪"));
            }
            finally
            {
                // The working URL is restored even after a failed assertion, so later tests in the
                // class are not affected.
                Environment.SetEnvironmentVariable("RELATEDKEYWORDS_SERVER", stub.Url);
            }
        }

        [Fact]
        public async Task Main()
        {
            // The empty keyword in the middle checks that a non-result page only skips itself.
            string output = await Run(0, "--jp", "東京 ホテル", "", "大阪");
            Assert.StartsWith("RelatedKeywords ダウンロードサイトのお知らせ", output);
            Assert.Contains("キーワード: 東京 ホテル\n検索件数: 2\nQ&Aサイト: 1\n", output);
            Assert.Contains("2. 東京 ホテル おすすめ | https://detail.chiebukuro.yahoo.co.jp/", output);
            Assert.Contains("キーワード: \nエラー#0002\nキーワード: 大阪\n検索件数: 4\nQ&Aサイト: 2\n", output);
            Assert.Contains("3. 大阪 たこ焼き 人気 |", output);
            Assert.StartsWith("使い方", await Run(1, "--jp"));
        }

        static async Task<string> Run(int code, params string[] args)
        {
            var output = new StringWriter();
            // Everything Main writes goes into this StringWriter until output is switched back.
            Console.SetOut(output);
            Assert.Equal(code, await Program.Main(args));
            // Output goes back to real stdout with AutoFlush on, so later writes are not held in a
            // buffer.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            return output.ToString();
        }
    }
}
