using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace SelvaZo
{
    /// <summary>
    /// Looks up the categories of a link at the category service. The answer is one category
    /// name a line, as TextUtils.GetLocalizedCatAndWikiLink names them.
    /// </summary>
    public static class CategoryInspector
    {
        private static string CATEGORY_SERVICE = "http://categories.service.example/categories";

        public static bool getLatestWot(string url, out List<string> cats)
        {
            cats = new List<string>();
            string answer;
            if (!Query(CATEGORY_SERVICE, url, out answer))
            {
                return false;
            }

            foreach (string line in answer.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                cats.Add(line.Trim());
            }
            return true;
        }

        /// <summary>
        /// GETs service?url=URL; false when the service cannot be reached or refuses.
        /// </summary>
        internal static bool Query(string service, string url, out string answer)
        {
            answer = string.Empty;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(service + "?url=" + HttpUtility.UrlEncode(url));
                req.Timeout = 20000;
                using (WebResponse response = req.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    answer = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return false;
            }
        }
    }
}
