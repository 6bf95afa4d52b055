/*
 * Holds one content category with its policy and account id, and maps it to and from the
 * XML-backed data of its base class. The policy is stored as a lower-case string.
 * setPolicyByString and getPolicyAsString translate between that string and eCatPolicy, and the
 * two update methods write and read the Aname, policy and accountID fields. Only changes made
 * through EPolicy raise PropertyChanged. Assigning ePolicy directly, calling setPolicyByString or
 * loading from XML raises no event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelvaZo
{
    public class ObreZoCategory : DataObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored as text and read back with TryParse, which leaves 0 when the value is missing or
        /// not a number.
        /// </summary>
        public long accountID;
        public enum eCatPolicy
        {
            IGNORE,
            ACCEPT,
            WARN,
            BLOCK,
            /// <summary>
            /// UNINITIALIZED has no string form of its own: getPolicyAsString writes it as "none",
            /// which reads back as IGNORE.
            /// </summary>
            UNINITIALIZED
        }

        /// <summary>
        /// Public field behind EPolicy; assigning it directly skips the change notification.
        /// </summary>
        public eCatPolicy ePolicy = eCatPolicy.ACCEPT;
        
        public ObreZoCategory(string cat, string policy)
            : base("category")
        {
            this.category = cat;
            this.setPolicyByString(policy);
            accountID = 0;
        
        }

        /// <summary>
        /// Used before loading from XML: the category stays null and the policy ACCEPT until
        /// updateDataFromXml runs.
        /// </summary>
        public ObreZoCategory()
            : base("category")
        {
        
        }
        
        private string _category;
        public string category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
            }
        }

        public eCatPolicy EPolicy
        {
            get
            {
                return this.ePolicy;
            }
            set
            {
                // Only a real change notifies, so setting the same value twice raises a single
                // event.
                if (value != this.ePolicy)
                {
                    this.ePolicy = value;
                    NotifyPropertyChange("EPolicy");
                }
            }
        }
        
        public override string ToString()
        {
            return this.category;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Block", an empty string or null all fall to
        /// the default and give IGNORE.
        /// </summary>
        internal void setPolicyByString(string policyAsString)
        {
            switch (policyAsString)
            {
                case "accept":
                    {
                        this.ePolicy = eCatPolicy.ACCEPT;
                        break;
                    }

                case "warn" :
                    {
                        this.ePolicy = eCatPolicy.WARN;
                        break;
                    }

                case "block":
                    {
                        this.ePolicy = eCatPolicy.BLOCK;
                        break;
                    }
                
                default:
                    {
                        this.ePolicy = eCatPolicy.IGNORE;
                        break;
                    }
            }
        }
        
        /// <summary>
        /// IGNORE is written as "none", which reads back as IGNORE, so the round trip is stable.
        /// </summary>
        internal string getPolicyAsString()
        {
            switch (this.ePolicy)
            {
                case eCatPolicy.ACCEPT:
                    {
                        return "accept";
                    }
                
                case eCatPolicy.WARN :
                    {
                        return "warn";
                    }
                
                case eCatPolicy.BLOCK:
                {
                    return "block";
                }
                
                default :
                    {
                        return "none";
                    }
            }
        }
        
        protected internal override void updateDataToXml()
        {
            this.init();
            
            this.setData("Aname", this.category);
            this.setData("policy", this.getPolicyAsString());
            this.setData("accountID", this.accountID.ToString());

        }

        protected internal override void updateDataFromXml()
        {
            this.category = base.getData("Aname");

            this.setPolicyByString(this.getData("policy"));
            // When parsing fails, TryParse sets accountID to 0, so a bad value resets it instead
            // of keeping the previous one.
            long.TryParse(this.getData("accountID"), out this.accountID);
            this.ClearXMLData();
        }
    
        private void NotifyPropertyChange(string propName)
        {
            // Raised only when at least one listener is attached, with this object as sender and
            // the property name as argument.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
