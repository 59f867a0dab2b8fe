/*
 * Extracts data from a Google results page's HTML with AngleSharp: the related searches, the
 * title, link and snippet of up to ten results, and the total hit count. These come back as one
 * tuple in that order. A page without a "search" element returns early with an error marker, and
 * every other missing part becomes "None" or "Not found" instead of throwing.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RelatedKeywords
{
    /// <summary>
    /// HTML　ドキュメント、解析クラス
    /// </summary>
    class AngleParse
    {
        //htmldocの解析
        //成功：リスト、10サイトタイトル、urls、10サイト上部表示、Google検索件数
        //失敗：リスト
        public (List<string>, string[], string[], string[], string) HtmlParse(string htmldoc)
        {
            List<string> related_keys = new List<string>();
            string[] site_title = new string[10];
            string[] site_url = new string[10];
            string[] site_all = new string[10];
            string google_kensuu = "";


            var parser = new HtmlParser();
            AngleSharp.Html.Dom.IHtmlDocument document = null;

            //パーサーにセット
            document = parser.ParseDocument(htmldoc);

            //解析　──────────────────────────
            IHtmlCollection<IElement> site_results;


            //文書が正常に無い場合、既に終了
            try
            {
                //10サイト分の情報
                site_results = document.GetElementById("search").GetElementsByClassName("rc");
            }
            catch (Exception)
            {
                // Reached when "search" is absent, so GetElementById returns null and the chained
                // call throws; only slot 0 of each array gets the marker, and the other nine stay
                // null.
                related_keys.Add("エラー#0002");
                site_title[0] = "エラー#0002";
                site_url[0] = "エラー#0002";
                site_all[0] = "エラー#0002";
                google_kensuu = "エラー#0002";
                return (related_keys, site_title, site_url, site_all, google_kensuu);
            }


            //関連キーワード
            try
            {
                //IEnumarable - LINQ使用
                var query = document.GetElementById("brs").GetElementsByTagName("p").Select(m =>
                {
                    return m.TextContent;
                });
                related_keys.AddRange(query);
            }
            catch (Exception)
            {
                // Reached when there is no "brs" element; the list then holds the single entry
                // "None" instead of being empty.
                related_keys.Add("None");
            }


            //Google検索結果サイト名、URL、上部表示文書　取得
            site_results = document.GetElementById("search").GetElementsByClassName("rc");
            for (int i = 0; i < 10; i++)
            {
                // Each field of each result is tried on its own, so a result without a snippet
                // still keeps its title and URL; with fewer than ten "rc" results, access for the
                // missing indexes throws and they become "Not found".
                try
                {
                    site_title[i] = site_results[i].GetElementsByTagName("h3")[0].TextContent;
                    if (site_title[i] == "") site_title[i] = "Not found";
                }
                catch (Exception)
                {
                    site_title[i] = "Not found";
                }

                try
                {
                    site_url[i] = site_results[i].GetElementsByTagName("a")[0].GetAttribute("href");
                    if (site_url[i] == "") site_url[i] = "Not found";
                }
                catch (Exception)
                {
                    site_url[i] = "Not found";
                }

                try
                {
                    site_all[i] = site_results[i].GetElementsByClassName("st")[0].TextContent;
                    if (site_all[i] == "") site_all[i] = "Not found";
                }
                catch (Exception)
                {
                    site_all[i] = "Not found";
                }

            }


            //検索総件数
            try
            {
                google_kensuu = document.GetElementById("result-stats").TextContent;
                google_kensuu = google_kensuu.Replace("約", "").Replace(",", "").Replace(" ", "").Replace("件", "");
                // Example: "約 1,230,000 件 （0.45 秒）" becomes "1230000（0.45秒）" after the
                // replacements and is cut at the full-width parenthesis to "1230000"; with no "（",
                // IndexOf gives -1, Substring throws and the catch stores "Not found".
                google_kensuu = google_kensuu.Substring(0, google_kensuu.IndexOf("（"));
            }
            catch (Exception)
            {
                google_kensuu = "Not found";
            }

            return (related_keys, site_title, site_url, site_all, google_kensuu);
        }
    }
}
