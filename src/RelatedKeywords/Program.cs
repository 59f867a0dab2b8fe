/*
 * The program looks up each keyword given on the command line and prints its result count, related
 * keywords, top ten results and how many of those come from Q&A sites. An optional leading --jp
 * flag is turned into search_select. That value is both the index of the first keyword and the
 * search choice passed to GoogleReq.GetData. The download-site notice is printed once before the
 * loop. The Q&A site list is loaded once from QASite.txt and reused for every keyword.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace RelatedKeywords
{
    /// <summary>
    /// 起動クラス（キーワードごとに検索、解析、Q&Aサイト判定）
    /// </summary>
    class Program
    {
        //RelatedKeywords [--jp] キーワード...
        public static async Task<int> Main(string[] args)
        {
            //--jp でグーグルドットコムドットジェイピー
            int search_select = args.Length > 0 && args[0] == "--jp" ? 1 : 0;
            // search_select is also the number of flag arguments, so equality means no keyword was
            // given. For example, [] gives 0 == 0 and ["--jp"] gives 1 == 1; both print usage and
            // exit with 1.
            if (args.Length == search_select)
            {
                Console.WriteLine("使い方: RelatedKeywords [--jp] キーワード...");
                return 1;
            }

            //ダウンロードサイトのテキスト
            try
            {
                // A failure here only prints a message, so the keyword searches still run without
                // the notice.
                Console.WriteLine(await GoogleReq.GetEncryption());
            }
            catch (Exception)
            {
                Console.WriteLine("通信エラー: ダウンロードサイト");
            }

            //Q&Aサイト一覧（設定ファイル、改行は\r\nにそろえる）
            QASiteGet qa_get = new QASiteGet();
            string[] qa_lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "QASite.txt"));
            // The lines are rejoined with \r\n because QASiteArray takes the whole list as one
            // string and splits it on that separator.
            var qa_site = qa_get.QASiteArray(string.Join("\r\n", qa_lines));
            AngleParse parse = new AngleParse();

            for (int k = search_select; k < args.Length; k++)
            {
                string htmldoc;
                try
                {
                    // A failed request skips only this keyword, and Main still returns 0 at the
                    // end.
                    htmldoc = await GoogleReq.GetData(args[k], search_select);
                }
                catch (Exception)
                {
                    Console.WriteLine("通信エラー: " + args[k]);
                    continue;
                }

                var (related_keys, site_title, site_url, site_all, google_kensuu) = parse.HtmlParse(htmldoc);
                Console.WriteLine("キーワード: " + args[k]);
                //検索結果ページでない場合
                if (google_kensuu == "エラー#0002")
                {
                    Console.WriteLine(google_kensuu);
                    continue;
                }
                Console.WriteLine("検索件数: " + google_kensuu);
                Console.WriteLine("Q&Aサイト: " + qa_get.QASiteCount(qa_site, site_url));
                Console.WriteLine("関連キーワード: " + string.Join(", ", related_keys));
                // This fixed count of ten relies on HtmlParse padding the result arrays with "Not
                // found" up to index 9.
                for (int i = 0; i < 10; i++)
                {
                    Console.WriteLine((i + 1) + ". " + site_title[i] + " | " + site_url[i] + " | " + site_all[i]);
                }
            }
            return 0;
        }
    }
}
