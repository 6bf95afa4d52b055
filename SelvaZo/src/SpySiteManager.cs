using System.Collections.Generic;

namespace SelvaZo
{
    /// <summary>
    /// Asks the reputation service whether a link is malicious, and remembers the answers of the
    /// last links it asked about.
    /// </summary>
    public class SpySiteManager
    {
        private static string REPUTATION_SERVICE = "http://reputation.service.example/reputation";

        private int m_cacheSize;
        private Dictionary<string, bool> m_cache;
        private Queue<string> m_cacheOrder;

        public SpySiteManager(int cacheSize)
        {
            m_cacheSize = cacheSize;
            m_cache = new Dictionary<string, bool>();
            m_cacheOrder = new Queue<string>();
        }

        /// <summary>
        /// success is false when the service could not answer; the link then counts as clean.
        /// </summary>
        public bool isMalicious(string url, out bool success)
        {
            lock (m_cache)
            {
                if (m_cache.ContainsKey(url))
                {
                    success = true;
                    return m_cache[url];
                }
            }

            string answer;
            success = CategoryInspector.Query(REPUTATION_SERVICE, url, out answer);
            if (!success)
            {
                return false;
            }

            bool malicious = answer.Trim() == "malicious";
            lock (m_cache)
            {
                if (!m_cache.ContainsKey(url))
                {
                    if (m_cacheOrder.Count >= m_cacheSize)
                    {
                        m_cache.Remove(m_cacheOrder.Dequeue());
                    }
                    m_cache[url] = malicious;
                    m_cacheOrder.Enqueue(url);
                }
            }
            return malicious;
        }
    }
}
