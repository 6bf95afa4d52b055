/*
 * Keeps a set of user ids as a named cluster of a given type and converts it to and from the base
 * class's XML data. members is keyed by id, so append and the XML load both drop duplicates. Each
 * member is an ObreZoID child object: updateDataToXml places them in the child list, and
 * updateDataFromXml takes them back from it. getClusterNameForUser finds which cluster in a
 * dictionary holds a given id. The cluster type is stored as a lower-case string, mapped by
 * matching switches in the two update methods.
 */
using System;
using System.Collections.Generic;

namespace SelvaZo
{
    /// <summary>
    /// ObreZoCluster indicates a specific group which includes relevant IDs.
    /// The group can be CLIQUE (all the members are friends), STRONGLY_CONNECTED (there is a path from any member to any member, mutual)
    /// or CONNECTED (all the members are connected, but there may be more IDs in the cluster).
    /// </summary>

    public class ObreZoCluster : DataObject, ICloneable
    {
        /// <summary>
        /// The key is the member's id and the value is the ObreZoID written as a child; append and
        /// the XML load both keep the key equal to the value's id.
        /// </summary>
        public Dictionary<long, ObreZoID> members;
        public const string CLUSTERNAME_NOT_FRIENDS = "Not friends";
        public enum eClusterType
        {
            CLIQUE,
            STRONGLY_CONNECTED,
            CONNECTED,
            /// <summary>
            /// NONE is pinned to 3, the position it would take after the other three members
            /// anyway.
            /// </summary>
            NONE = 3
        }

        public eClusterType clusterType;
        
        public string name;

        public ObreZoCluster()
            : base("cluster")
        {
            this.members = new Dictionary<long, ObreZoID>();
            this.clusterType = eClusterType.NONE;
            this.name = string.Empty;
        }
        
        public object Clone()
        {
            // The clone gets new ObreZoID objects for the same ids through append, so the members'
            // idType is not carried over.
            ObreZoCluster clonedObject = new ObreZoCluster();
            clonedObject.clusterType = this.clusterType;
            // When name is null, the clone keeps the empty name set by its constructor.
            if (this.name != null)
            {
                clonedObject.name = string.Copy(this.name);
            }

            foreach (long uid in this.members.Keys)
            {
                clonedObject.append(uid);
            }
            return clonedObject;
        }
        
        /// <summary>
        /// Returns true only when the id was not yet a member; append(5) twice gives true, then
        /// false, and leaves one member.
        /// </summary>
        public bool append(long uid)
        {
            if (!members.ContainsKey(uid))
            {
                ObreZoID aMember = new ObreZoID();
                aMember.id = uid;
                members.Add(uid, aMember);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the key of the first cluster in enumeration order that holds the id, or an empty
        /// string when none does; an id found in two clusters gets whichever comes first.
        /// </summary>
        public static string getClusterNameForUser(long uid, Dictionary<string, ObreZoCluster> dictClusters)
        {
            foreach (KeyValuePair<string, ObreZoCluster> keyvalue in dictClusters)
            {
                ObreZoCluster cluster = keyvalue.Value;
                string clusterName = keyvalue.Key;
                if (cluster.members.ContainsKey(uid))
                {
                    return clusterName;
                }
            }

            return string.Empty;
        }

        protected internal override void updateDataToXml()
        {
            this.init();
            // Every enum member has a case, so the empty string remains only for a value outside
            // the enum, such as a cast integer.
            string clusterTypeAsString = string.Empty;
            switch (this.clusterType)
            {
                case eClusterType.CLIQUE:
                    {
                        clusterTypeAsString = "clique";
                        break;
                    }

                case eClusterType.CONNECTED:
                    {
                        clusterTypeAsString = "connected";
                        break;
                    }

                case eClusterType.STRONGLY_CONNECTED:
                    {
                        clusterTypeAsString = "strongly_connected";
                        break;
                    }

                case eClusterType.NONE:
                    {
                        clusterTypeAsString = "none";
                        break;
                    }
            }

            this.setData("name", this.name);
            this.setData("cluster_type", clusterTypeAsString);


            // The child list is rebuilt from members on each call; the ObreZoID objects are added
            // as they are, without calling their own updateDataToXml here.
            this._listObjects.Clear();
            foreach (ObreZoID member in this.members.Values)
            {
                this._listObjects.Add(member);
            }

        }



        protected internal override void updateDataFromXml()
        {
            string clusterTypeAsString = this.getData("cluster_type");
            // An unknown or empty string matches no case and leaves clusterType unchanged.
            switch (clusterTypeAsString)
            {
                case "clique":
                    {
                        this.clusterType = eClusterType.CLIQUE;
                        break;
                    }

                case "connected":
                    {
                        this.clusterType = eClusterType.CONNECTED;
                        break;
                    }

                case "strongly_connected":
                    {
                        this.clusterType = eClusterType.STRONGLY_CONNECTED;
                        break;
                    }

                case "none":
                    {
                        this.clusterType = eClusterType.NONE;
                        break;
                    }

            }

            this.name = getData("name");
            // Members are replaced, not merged, with what the XML holds.
            this.members.Clear();

           
            foreach (DataObject dObj in this._listObjects)
            {
                // only members of the exact ObreZoID type are taken as cluster members
                if (dObj.GetType() == typeof(ObreZoID))
                {
                    ObreZoID member = dObj as ObreZoID;
                    // For a repeated id, the first object seen is kept.
                    if (!members.ContainsKey(member.id))
                    {
                        members.Add(member.id, member);
                    }
                }
            }

            this.ClearXMLData();
        }
    }
}
