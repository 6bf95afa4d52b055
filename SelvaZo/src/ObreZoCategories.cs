using System.Collections.Generic;

namespace SelvaZo
{
    /// <summary>
    /// The website-category policies, saved in the policy file. Account 0 holds the defaults
    /// (and is what the browser checks); an account gets its own rows once one of its categories
    /// is set.
    /// </summary>
    public class ObreZoCategories : DataObject
    {
        // the category names of TextUtils.GetLocalizedCatAndWikiLink; all are warned about by default
        private static readonly string[] DefaultWarned = { "Alcohol", "Botnets", "Gambling", "Hacking", "Hate", "Illegal/Questionable",
            "Illegal Drugs", "Nudity", "Personals/Dating", "Phishing", "Pornography", "Spam", "Spyware/Malware", "Offensive/Tasteless",
            "Violence", "Weapons" };
        private static readonly string[] DefaultAccepted = { "Sex Education" };

        // declared after the default lists, which its constructor reads
        public static ObreZoCategories instance = new ObreZoCategories();

        private Dictionary<long, Dictionary<string, ObreZoCategory>> m_catsByAccount;

        public ObreZoCategories()
            : base("categories")
        {
            m_catsByAccount = new Dictionary<long, Dictionary<string, ObreZoCategory>>();
            resetCategoriesToDefault();
        }

        public void resetCategoriesToDefault()
        {
            m_catsByAccount.Clear();
            m_catsByAccount[0] = DefaultCats();
        }

        private static Dictionary<string, ObreZoCategory> DefaultCats()
        {
            Dictionary<string, ObreZoCategory> defaults = new Dictionary<string, ObreZoCategory>();
            foreach (string cat in DefaultWarned)
            {
                defaults[cat] = new ObreZoCategory(cat, "warn");
            }
            foreach (string cat in DefaultAccepted)
            {
                defaults[cat] = new ObreZoCategory(cat, "accept");
            }
            return defaults;
        }

        private Dictionary<string, ObreZoCategory> GetAccountCats(long accountID)
        {
            return m_catsByAccount.ContainsKey(accountID) ? m_catsByAccount[accountID] : m_catsByAccount[0];
        }

        /// <summary>
        /// Copies, so the caller can change them and hand them back to SetPolicy.
        /// </summary>
        public List<ObreZoCategory> GetCats(long accountID)
        {
            List<ObreZoCategory> cats = new List<ObreZoCategory>();
            foreach (ObreZoCategory cat in GetAccountCats(accountID).Values)
            {
                ObreZoCategory copy = new ObreZoCategory(cat.category, cat.getPolicyAsString());
                copy.accountID = accountID;
                cats.Add(copy);
            }
            return cats;
        }

        /// <summary>
        /// Returns true when the policy of the category changed.
        /// </summary>
        public bool SetPolicy(ObreZoCategory fzCat)
        {
            if (!m_catsByAccount.ContainsKey(fzCat.accountID))
            {
                Dictionary<string, ObreZoCategory> accountCats = new Dictionary<string, ObreZoCategory>();
                foreach (ObreZoCategory cat in GetCats(fzCat.accountID))
                {
                    accountCats[cat.category] = cat;
                }
                m_catsByAccount[fzCat.accountID] = accountCats;
            }

            Dictionary<string, ObreZoCategory> cats = m_catsByAccount[fzCat.accountID];
            if (cats.ContainsKey(fzCat.category) && cats[fzCat.category].ePolicy == fzCat.ePolicy)
            {
                return false;
            }

            ObreZoCategory newCat = new ObreZoCategory(fzCat.category, fzCat.getPolicyAsString());
            newCat.accountID = fzCat.accountID;
            cats[fzCat.category] = newCat;
            return true;
        }

        /// <summary>
        /// A category that no policy names is UNINITIALIZED.
        /// </summary>
        public ObreZoCategory.eCatPolicy GetPolicy(long accountID, string cat)
        {
            Dictionary<string, ObreZoCategory> cats = GetAccountCats(accountID);
            return cats.ContainsKey(cat) ? cats[cat].ePolicy : ObreZoCategory.eCatPolicy.UNINITIALIZED;
        }

        protected internal override void updateDataToXml()
        {
            init();
            foreach (Dictionary<string, ObreZoCategory> cats in m_catsByAccount.Values)
            {
                _listObjects.AddRange(cats.Values);
            }
        }

        protected internal override void updateDataFromXml()
        {
            m_catsByAccount.Clear();
            foreach (DataObject obj in _listObjects)
            {
                ObreZoCategory cat = obj as ObreZoCategory;
                if (cat != null)
                {
                    if (!m_catsByAccount.ContainsKey(cat.accountID))
                    {
                        m_catsByAccount[cat.accountID] = new Dictionary<string, ObreZoCategory>();
                    }
                    m_catsByAccount[cat.accountID][cat.category] = cat;
                }
            }
            if (!m_catsByAccount.ContainsKey(0))
            {
                m_catsByAccount[0] = DefaultCats();
            }
            ClearXMLData();
        }
    }
}
