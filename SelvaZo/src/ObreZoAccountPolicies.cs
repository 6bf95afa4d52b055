/*
 * Holds per-account policies keyed by account id plus a global limit of allowed bad-word incidents
 * (1 by default), and converts both to and from the DataObject XML form, with the policies as
 * child objects and the limit as a text value.
 */
using System.Collections.Generic;

namespace SelvaZo
{
    public class ObreZoAccountPolicies : DataObject
    {
        public Dictionary<long, ObreZoAccountPolicy> policyByAccount;
        private int _maxAllowedBadWordIncidents;
        public ObreZoAccountPolicies() : base("ObreZoAccountPolicies")
        {
            maxAllowedBadWordIncidents = 1;
            policyByAccount = new Dictionary<long, ObreZoAccountPolicy>();
        }
        public int maxAllowedBadWordIncidents
        {
            get
            {
                return _maxAllowedBadWordIncidents;
            }
            set
            {
                _maxAllowedBadWordIncidents = value;

            }
        }

        protected internal override void updateDataToXml()
        {
            // Child objects are rebuilt from the dictionary after init() on every save.
            init();
            foreach (ObreZoAccountPolicy policy in policyByAccount.Values)
            {
                _listObjects.Add(policy);
            }
            setData("MaxAllowedBadWordIncidents", maxAllowedBadWordIncidents.ToString());

        }
        protected internal override void updateDataFromXml()
        {
            foreach (DataObject obj in _listObjects)
            {
                // Only objects of exactly this type are used; a later policy with the same
                // accountID replaces the earlier one.
                if (obj.GetType() == typeof(ObreZoAccountPolicy))
                {
                    ObreZoAccountPolicy policy = obj as ObreZoAccountPolicy;
                    policyByAccount[policy.accountID] = policy;
                }
            }
            // A missing or non-numeric value makes int.Parse throw.
            maxAllowedBadWordIncidents = int.Parse(getData("MaxAllowedBadWordIncidents"));
            ClearXMLData();
        }

    }
}
