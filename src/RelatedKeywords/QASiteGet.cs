/*
 * Turns a CRLF-separated list of Q&A site strings into a list and counts how often those strings
 * appear in the ten search result URLs.
 */
using System.Collections.Generic;

namespace RelatedKeywords
{
    /// <summary>
    /// Q&Aサイトの各URL取得クラス
    /// </summary>
    class QASiteGet
    {
        //リストへ変換
        public List<string> QASiteArray(string qa_site_all)
        {
            string[] site_split;
            List<string> site_list;
            // Only "\r\n" splits and empty entries are kept, so "a\r\nb\r\n" yields "a", "b" and
            // "".
            site_split = qa_site_all.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);

            site_list = new List<string>();
            site_list.AddRange(site_split);

            return site_list;
        }


        //Google検索10サイトとQ&qAサイトがヒットするか　被りをチェック
        public int QASiteCount(List<string> qa_site, string[] site_url)
        {
            int google_all_check = 0;

            //Q&Aサイトが1つでもURLに入ってるならFreez計算させる
            foreach (var site in qa_site)
            {
                if (site != "")
                {
                    //Google検索結果サイトURLチェック
                    for (int i = 0; i < 10; i++)
                    {
                        // Every match is counted, so a site found in three URLs adds 3, and a URL
                        // containing two sites adds 2; site_url needs ten non-null entries.
                        if (site_url[i].IndexOf(site) < 0)
                        {
                            continue;
                        }
                        else
                        {
                            google_all_check++;
                        }
                    }
                }
            }

            return google_all_check;
        }
    }
}
