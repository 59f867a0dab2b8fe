/*
 * Fetches pages through one static HttpClient that decompresses gzip and deflate responses.
 * GetData builds a Google search URL for a keyword and returns the body as text, and GetEncryption
 * returns the text of a fixed file. Both pass their URL through Server, so an environment variable
 * can redirect requests. Both throw on any status other than 200 OK.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System;



namespace RelatedKeywords
{
    /// <summary>
    /// reqeustパッケージ（方針転換でRequest・・）
    /// </summary>
    class GoogleReq
    {
        //HTTPハンドラ
        private static readonly HttpClientHandler handler = new HttpClientHandler()
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        };
        //HTTPクライアント
        private static readonly HttpClient client = new HttpClient(handler);


        //非同期メソッド（.NET Frame最初から、また4.5以降の仕組み）
        public static async Task<string> GetData(string keyword, int search_select)
        {
            //デフォルトヘッダーの設定（httpClientHandlerクラスMediaTypeWithQualityHeaderValueでやるか、http直に付け加えるかは方針）
            client.DefaultRequestHeaders.Clear();
            // Headers on the shared client are cleared and re-added on every call, so each call
            // sends them only once, and they stay in place for later GetEncryption requests.
            client.DefaultRequestHeaders.Add("Accept", "*/*");
            client.DefaultRequestHeaders.Add("Accept-Language", "ja");

            client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.2; WOW64; Trident/7.0; .NET4.0C; .NET4.0E; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729)");


            //システムスイッチから、検索エンジンを指定(グーグルドットコムとグーグルドットコムドットジェイピー）
            string uri = "";
            // 1 selects google.co.jp; 0 and any other value use google.com.
            switch (search_select)
            {
                case 0:
                    uri = "https://www.google.com/search?q=";
                    break;
                case 1:
                    uri = "https://www.google.co.jp/search?q=";
                    break;
                default:
                    uri = "https://www.google.com/search?q=";
                    break;
            }


            HttpResponseMessage res = await client.GetAsync(Server(uri + keyword)).ConfigureAwait(false);

            //ステータスコードによって分岐
            switch (res.StatusCode)
            {
                case HttpStatusCode.OK:
                    break;
                default:
                    //通信ERR
                    throw new Exception();
            }

            //文字列抽出と変換
            using (Stream stream = await res.Content.ReadAsStreamAsync())
            using (TextReader reader = new StreamReader(stream, Encoding.GetEncoding("UTF-8"), true))
            {
                // The reader decodes as UTF-8, but a byte order mark in the body overrides that
                // because detection is turned on.
                return await reader.ReadToEndAsync();
            }
        }


        //接続先の差し替え（RELATEDKEYWORDS_SERVER 設定時は https:// をその URL に）
        private static string Server(string uri)
        {
            string server = Environment.GetEnvironmentVariable("RELATEDKEYWORDS_SERVER");
            return string.IsNullOrEmpty(server) ? uri : server + uri.Substring("https://".Length);
        }


        /// <summary>
        /// Uses the same client, so headers left by the last GetData call are sent too.
        /// </summary>
        public async static Task<string> GetEncryption()
        {
            string uri = "https://downloads.example/files/RelatedKeywords.txt";
            HttpResponseMessage res = await client.GetAsync(Server(uri)).ConfigureAwait(false);

            //ステータスコードによって分岐
            switch (res.StatusCode)
            {
                case HttpStatusCode.OK:
                    break;
                default:
                    //通信ERR
                    throw new Exception();
            }

            using (Stream stream = await res.Content.ReadAsStreamAsync())
            using (TextReader reader = new StreamReader(stream, Encoding.GetEncoding("UTF-8"), true))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
