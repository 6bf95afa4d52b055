namespace SelvaZo
{
    /// <summary>
    /// Checks a newly seen link on the task queue: reputation and categories, then its alerts. The
    /// alerts go to the accounts recorded with the link, so the account given here is not kept.
    /// </summary>
    public class ObreZoProcessUrl : IObreZoTask
    {
        private string m_url;

        public ObreZoProcessUrl(long accountID, string url)
        {
            m_url = url;
        }

        public bool Run()
        {
            return FacebookThread.repository.urlRepository.ProcessUrlAsynch(m_url);
        }
    }
}
