/*
 * Wraps a list of ObreZoUserAffiliation objects so the list can be cloned and persisted as
 * DataObject children. Clone copies each affiliation through its own Clone. updateDataToXml hands
 * the list to _listObjects in order, and updateDataFromXml rebuilds the list from those children
 * in the same order before clearing the XML data.
 */
using System;
using System.Collections.Generic;
using SelvaZo;

namespace SelvaZo
{
    public class ObreZoAffiliationList
        : DataObject, ICloneable
    {
        public List<ObreZoUserAffiliation> affiliations;

        public ObreZoAffiliationList()
            : base(j.bv(-2096833365))
        {
            affiliations = new List<ObreZoUserAffiliation>();
        }

        public object Clone()
        {
            ObreZoAffiliationList clone = new ObreZoAffiliationList();
            foreach (ObreZoUserAffiliation aff in affiliations)
            {
                ObreZoUserAffiliation clonedAffiliation = (ObreZoUserAffiliation)aff.Clone();
                clone.affiliations.Add(clonedAffiliation);
            }

            return clone;
        }

        protected internal override void updateDataToXml()
        {
            init();
            // Cleared after init so the children are exactly the current affiliations, even if
            // _listObjects already held entries from an earlier save.
            _listObjects.Clear();
            foreach (ObreZoUserAffiliation aff in affiliations)
            {
                _listObjects.Add(aff);
            }
        }

        protected internal override void updateDataFromXml()
        {
            affiliations.Clear();

            // A child that is not ObreZoUserAffiliation is added as null rather than skipped.
            foreach (DataObject dataObj in _listObjects)
            {
                ObreZoUserAffiliation aff = dataObj as ObreZoUserAffiliation;
                affiliations.Add(aff);
            }

            //No longer needs any XML metadata
            ClearXMLData();
        }
    }
}
