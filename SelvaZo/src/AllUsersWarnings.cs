/*
 * Keeps one UserWarnings entry per friend uid and routes alerts to it. addWarning creates the
 * entry the first time a uid is seen, but only when the repository can look the user up. Alerts
 * for users it cannot find are dropped. removeWarning and getUserWarnings never create entries:
 * for an unseen uid they do nothing or return null.
 */
using System.Collections.Generic;

namespace SelvaZo
{
    public class AllUsersWarnings
    {
        /// <summary>
        /// Keyed by the alert's uid. Entries are only ever added here, never removed.
        /// </summary>
        internal Dictionary<long, UserWarnings> allWarnings;
        public AllUsersWarnings()
        {
            allWarnings = new Dictionary<long, UserWarnings>();
        }
        internal void removeWarning(ObreZoAlert wrn)
        {
            long friendID = wrn.uid;
            UserWarnings userWarnings = null;

            if (allWarnings.ContainsKey(friendID))
                userWarnings = allWarnings[friendID];

            if (userWarnings != null)
                userWarnings.removeGlobalAlert(wrn);
        }
        internal void addWarning(ObreZoAlert wrn)
        {
            long friendID = wrn.uid;
            UserWarnings userWarnings = null;

            if(!allWarnings.ContainsKey(friendID))
            {
                ObreZoUser obreZoFriend;
                FacebookThread.repository.getUser(friendID, out obreZoFriend);

                // If the repository returns no user, nothing is stored, userWarnings stays null
                // and the alert is dropped below.
                if (obreZoFriend != null)
                {
                    // The display name comes from the first alert seen for this uid; later alerts
                    // do not change it.
                    userWarnings = new UserWarnings(wrn.firstName, obreZoFriend.gender);
                    allWarnings[friendID] = userWarnings; //UI should see new friend with possibly waiting alerts
                }
            }
            else
                userWarnings = allWarnings[friendID];

            //we try to add an alert if one exists
            if (userWarnings != null)
                userWarnings.addLocalAlert(wrn);
        }
        internal UserWarnings getUserWarnings(long uid)         
        {
            if (allWarnings.ContainsKey(uid))
                return allWarnings[uid];

            return null;
        }
    }
}
