using System;
using System.Collections.Generic;


namespace SelvaZo
{
    /// <summary>
    /// ObreZoFriendshipList holds a data structure of all connections discovered in the analysis
    /// by thread named ObreZoFamiliarityAnalyzer.
    /// Two data types are used to holds these connections.
    /// a HashSet holds every connection in the form of "number1_number1" where both numbers
    /// are uids and the _ is a delimiter.
    /// A dictionary holds the same information (list of connections) outded from the set 
    /// as described above.
    /// The list might be updated as a results of :
    /// 1. Removal of connections (Removal of any connection with a user in the list of 
    /// connections of removed user.
    /// 2. Adding more connections. 
    /// </summary>
    public class ObreZoFriendshipList : DataObject
    {

        /// <summary>
        /// Each connection is stored under one key, "uid1_uid2", in the order it was first added.
        /// The reverse key is checked before adding, so a pair has only one stored orientation.
        /// </summary>
        public HashSet<string> friendSet;
        /// <summary>
        /// Adjacency is symmetric: every pair is listed under both uids.
        /// </summary>
        private Dictionary<long, HashSet<long>> dictFriendship;


        public ObreZoFriendshipList()
            : base("ObreZoFriendshipList")
        {
            this.friendSet = new HashSet<string>();
            this.dictFriendship = new Dictionary<long, HashSet<long>>();
        }

        public void clear()
        {
            this.friendSet.Clear();
            this.dictFriendship.Clear();
        }

        /// <summary>
        /// Both key orders are removed, because the stored one depends on the order in which the
        /// pair was first added.
        /// </summary>
        public void Remove(long uid1, long uid2)
        {
            this.friendSet.Remove(uid1.ToString() + "_" + uid2.ToString());
            this.friendSet.Remove(uid2.ToString() + "_" + uid1.ToString());
            
            if (dictFriendship.ContainsKey(uid1))
            {
                dictFriendship[uid1].Remove(uid2);
            }

            if (dictFriendship.ContainsKey(uid2))
            {
                dictFriendship[uid2].Remove(uid1);
            }
        }

        /// <summary>
        /// The key must be "a_b" with two long values. Anything else throws, and long.Parse throws
        /// on non-numeric parts. For example, "12_34" gives uid1=12 and uid2=34.
        /// </summary>
        public void Add(string key, out long uid1, out long uid2, out bool isNew)
        {
            string[] uidPair = key.Split('_');

            if (uidPair.Length != 2)
            {
                throw new Exception("Illigal input string" + key);
            }

            uid1 = long.Parse(uidPair[0]);
            uid2 = long.Parse(uidPair[1]);

            if (!friendSet.Contains(key))
            {
                string keyReverse = uidPair[1] + "_" + uidPair[0];

                if (!friendSet.Contains(keyReverse))
                {
                    isNew = true;
                    
                    friendSet.Add(key);
                    
                    appendFriend(uid1, uid2);
                    appendFriend(uid2, uid1);

                    return;
                }
            }

            isNew = false;
        }

        public void Add(long uid1, long uid2, out bool isNew)
        {
            string key = uid1.ToString() + "_" + uid2.ToString();
            string keyReverse = uid2.ToString() + "_" + uid1.ToString();

            if ((!friendSet.Contains(key)) && (!friendSet.Contains(keyReverse)))
            {
                friendSet.Add(key);
                isNew = true;

             
                appendFriend(uid1, uid2);
                appendFriend(uid2, uid1);
                return;
            }

            isNew = false;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<long, HashSet<long>> getFriends()
        {
            return dictFriendship;
        }

        private void appendFriend(long uid1, long uid2)
        {
            if (dictFriendship.ContainsKey(uid1))
            {
                HashSet<long> friends = dictFriendship[uid1];
                if (!friends.Contains(uid2))
                {
                    friends.Add(uid2);
                }
            }
            else
            {
                HashSet<long> friends = new HashSet<long>();
                friends.Add(uid2);
                dictFriendship.Add(uid1, friends);
            }
        }
        protected internal override void updateDataToXml()
        {
            this.init();

            foreach (string friend in this.friendSet)
            {
                ObreZoSimpleText txt = new ObreZoSimpleText("connection");
                txt.text = friend;
                _listObjects.Add(txt);
            }
        }

        protected internal override void updateDataFromXml()
        {
            // Only friendSet is cleared; the existing entries in dictFriendship are kept.
            this.friendSet.Clear();

            foreach (DataObject dObj in this._listObjects)
            {

                //old vestigial data type
                if (dObj is ObreZoFriendship)
                {
                    break;
                }

                if (dObj is ObreZoSimpleText)
                {
                    ObreZoSimpleText stext = dObj as ObreZoSimpleText;
                    long uid1, uid2; bool isNew;
                    this.Add(stext.text, out uid1, out uid2, out isNew);
                }
                            
            }


            ClearXMLData();
        }
    }
}
