/*
 * Keeps an in-memory store of alerts, with every alert held by its key and also indexed by type,
 * by user uid and, for verbal abuse alerts, by each bad word, along with a queue of alerts waiting
 * for e-mail and per-user warnings. AddAlert writes a new alert into all of these indexes, and
 * UpdateAlert swaps a stored instance for a newer one with the same key. Deleting an account's
 * alerts sets their isDeleted flag and takes them out of the type and user sets. Most read methods
 * skip deleted alerts and return clones, so callers do not touch the stored instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaZo
{
        public class AlertsRepository
    {
        /// <summary>
        /// Primary store keyed by alert.key; AddAlert ignores a key that is already present, so the
        /// first instance stays until UpdateAlert replaces it.
        /// </summary>
        private Dictionary<string, ObreZoAlert> m_Alerts; 
        /// <summary>
        /// The constructor creates one set for every type except FACE_TAG; AddAlert creates a set
        /// for any type that still lacks one.
        /// </summary>
        private Dictionary<ObreZoAlertType,AlertHashSet> m_AlertsByType;
        /// <summary>
        /// Alerts waiting to be e-mailed; QueueAlertForEmail adds to it and MarkAlertsAsForwarded
        /// removes from it.
        /// </summary>
        private AlertHashSet m_AlertsForEmail;
        /// <summary>
        /// Alerts of each user uid; AddAlertByUser keeps deleted alerts out, but the uid key stays
        /// even when its set is empty.
        /// </summary>
        private Dictionary<long, AlertHashSet> m_AlertsByUser;
        /// <summary>
        /// Holds only VERBAL_ABUSE alerts; if a word appears twice in an alert's badWords, that
        /// alert is added twice to the word's list.
        /// </summary>
        private Dictionary<string, List<ObreZoAlert>> m_AlertsByBadWords;   
        /// <summary>
        /// Per-user warnings, added on each AddAlertByUser call and removed when an account's
        /// alerts are deleted.
        /// </summary>
        AllUsersWarnings m_UsersWarnings;

        internal AlertsRepository()
        {
            m_Alerts = new Dictionary<string, ObreZoAlert>();
            m_AlertsByType = new Dictionary<ObreZoAlertType, AlertHashSet>();
			m_AlertsForEmail = new AlertHashSet();
            m_AlertsByUser = new Dictionary<long, AlertHashSet>();
            m_AlertsByBadWords = new Dictionary<string, List<ObreZoAlert>>();
            m_UsersWarnings = new AllUsersWarnings();

			// Creating these sets up front lets GetAllAlerts and GetAllAlertsByType index
			// m_AlertsByType directly without first checking for the key.
			foreach (ObreZoAlertType type in Enum.GetValues(typeof(ObreZoAlertType)))
			{
				if (type != ObreZoAlertType.FACE_TAG)
				{
					m_AlertsByType[type] = new AlertHashSet();
				}
			}
        }

        //needed to get the top alerts of someone, by creation date, since they aren't sorted by default
        internal bool GetTopCreatedAlerts(int maxUsers, DateTime minDate, out List<ObreZoAlert> criticalAlertsByUser, out int countAlerts)
        {
            // Collects the alerts created on or after minDate, keeps the first maxUsers distinct
            // users in sort order, and returns those users' alerts grouped together; countAlerts
            // counts every alert that passed the filter, not only the ones returned.
            criticalAlertsByUser = new List<ObreZoAlert>();
            Dictionary<long, List<ObreZoAlert>> alertsByUser = new Dictionary<long, List<ObreZoAlert>>();
            List<ObreZoAlert> topUserAlerts = new List<ObreZoAlert>();
            countAlerts = 0;
            try{
                List<ObreZoAlert> allAlerts = new List<ObreZoAlert>();

                foreach (ObreZoAlert alert in m_Alerts.Values)
                {
					// Deleted alerts and alerts of the sample account are left out.
					if (!alert.isDeleted && alert.accountID != ObreZoUser.SAMPLE_ACCOUNT_UID && alert.creationTime >= minDate)
                    {
                        // Clones are sorted and returned, so the stored instances are never
                        // reordered or handed out.
                        allAlerts.Add((ObreZoAlert)alert.Clone());
                    }
                }

                // With no matching alerts, the result is true with an empty list and countAlerts
                // of 0.
                if (allAlerts.Count == 0)
                {
                    return true;
                }

                countAlerts = allAlerts.Count;

                // The order comes from AlertSortByCreationDate.
                allAlerts.Sort(new AlertSortByCreationDate());

                foreach (ObreZoAlert alert in allAlerts)
                {
                    // A maxUsers of zero or less means no limit on users. Otherwise the loop stops at
                    // the first alert after maxUsers distinct users are collected, so later alerts of
                    // those users are dropped too. With the sorted list A1(u1), B1(u2), A2(u1) and
                    // maxUsers 2, only A1 and B1 are returned.
                    if (maxUsers > 0 && alertsByUser.Keys.Count == maxUsers)
                    {
                        break;
                    }
                    topUserAlerts.Add(alert);

                    if (!alertsByUser.ContainsKey(alert.uid))
                    {
                        List<ObreZoAlert> userAlerts = new List<ObreZoAlert>();
                        userAlerts.Add(alert);
                        alertsByUser[alert.uid] = userAlerts;
                    }
                    else
                    {
                        alertsByUser[alert.uid].Add(alert);
                    }
                }

                //return them in correct order
                HashSet<ObreZoAlert> added = new HashSet<ObreZoAlert>();
                // Regroups the kept alerts so that each user's alerts come out together, with
                // users ordered by their first alert. For example, the sorted A1(u1), B1(u2),
                // A2(u1) with maxUsers 3 gives A1, A2, B1.
                foreach (ObreZoAlert alert in topUserAlerts)
                {
                    if (alertsByUser.ContainsKey(alert.uid) && !added.Contains(alert))
                    {
                        foreach (ObreZoAlert a in alertsByUser[alert.uid])
                        {
                            if (!added.Contains(a))
                            {
                                criticalAlertsByUser.Add(a);
                                added.Add(a);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // On any exception the result is false, and the out list may already hold some
                // alerts.
                Tracer.Debug(ex);
                return false;
            }
        }

		/// <summary>
		/// Sums the counts of every type except FACE_TAG, counting sample-account alerts but not
		/// deleted ones.
		/// </summary>
		internal int GetNumAlerts()
		{
			int total = 0;
			foreach (ObreZoAlertType type in Enum.GetValues(typeof(ObreZoAlertType)))
			{
				if (type != ObreZoAlertType.FACE_TAG)
				{
					total += GetNumAlerts(type, true, false);
				}
			}

			return total;
		}

		/// <summary>
		/// A type with no set counts 0, and alerts with uid 0 are never counted.
		/// </summary>
		internal int GetNumAlerts(ObreZoAlertType type, bool includeSamples, bool includeDeleted)
        {
            int count = 0;
            if (!m_AlertsByType.ContainsKey(type))
            {
                return 0;
            }

            foreach (ObreZoAlert alert in m_AlertsByType[type])
            {
                if (!includeSamples && alert.accountID == ObreZoUser.SAMPLE_ACCOUNT_UID)
                {
                    continue;
                }
                if (includeDeleted || !alert.isDeleted)
                {
                    if (alert.uid != 0)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public void QueueAlertForEmail(ObreZoAlert alert)
        {
            // Alerts that are deleted or already queued are not added again.
            if (m_AlertsForEmail.Contains(alert) || alert.isDeleted)
            {
                return;
            }
            m_AlertsForEmail.Add(alert);
        }

        internal void MarkAlertAsSentByEmail(ObreZoAlert alert)
        {
            // Sets the flag on both the stored instance and the one passed in, but only when the
            // key is known.
            if (m_Alerts.ContainsKey(alert.key))
            {
                m_Alerts[alert.key].emailSent = true;
                alert.EmailSent = true;
            }
        }

        //set this to false everywhere
        internal void MarkAlertsAsForwarded(List<ObreZoAlert> alerts, bool markEmail, bool markDevice)
        {
            // The alert passed in always has forwardEmail cleared and always leaves the e-mail
            // queue, whatever the flags are. The stored instance changes only on the flags that
            // are set.
            foreach (ObreZoAlert alert in alerts)
            {
                alert.forwardEmail = false;

				if (m_Alerts.ContainsKey(alert.key))
				{
					if (markEmail)
					{
						m_Alerts[alert.key].forwardEmail = false;
					}

					if (markDevice)
					{
						m_Alerts[alert.key].forwardDevice = false;
					}
				}

                m_AlertsForEmail.Remove(alert);
            }
        }

        internal Dictionary<ObreZoAlertType, List<ObreZoAlert>> GetUserAlerts(long accountID, bool onlyForwarded)
        {
            Dictionary<ObreZoAlertType, List<ObreZoAlert>> userAlerts = new Dictionary<ObreZoAlertType, List<ObreZoAlert>>();
            
			// When onlyForwarded is false, only the account's queued e-mail alerts are searched.
			// When it is true, all stored alerts are searched and only those with forwardDevice
			// set are kept.
			IEnumerable<ObreZoAlert> searchIn = null;
            if (!onlyForwarded)
            {
                searchIn = m_AlertsForEmail;
            }
            else
            {                
				searchIn = m_Alerts.Values;
            }

            foreach (ObreZoAlert alert in searchIn)
            {
                if (alert.accountID == accountID && !alert.isDeleted)
                {
                    if (onlyForwarded && !alert.forwardDevice)
                    {
                        continue;
                    }
					else
					{
						// An alert goes under every type whose set contains it, as a clone. An
						// account with no matching alerts gets an empty dictionary.
						foreach (ObreZoAlertType type in m_AlertsByType.Keys)
						{
							if (m_AlertsByType[type].Contains(alert))
							{
								if (!userAlerts.ContainsKey(type))
								{
									List<ObreZoAlert> list = new List<ObreZoAlert>();
									userAlerts[type] = list;
								}
								userAlerts[type].Add((ObreZoAlert)alert.Clone());                            
							}
						}
					}
                }
            }

            return userAlerts;
        }
        
        internal void AddAlert(ObreZoAlert alert)
        {
            // Null input and duplicate keys are ignored, so calling this again with the same key
            // does not replace the stored alert.
            if (alert == null)
            {
                return;
            }
           

            if (m_Alerts.ContainsKey(alert.key))
            {
                return;
            }

            m_Alerts[alert.key] = alert;
            AlertHashSet set = null;
            // A type with no set yet, such as FACE_TAG, gets a new set here.
            if (!m_AlertsByType.ContainsKey(alert.alertType))
            {
                set = new AlertHashSet();
                set.Add(alert);
                m_AlertsByType[alert.alertType] = set;
            }
            else
            {
                set = m_AlertsByType[alert.alertType];
                if (!set.Contains(alert))
                {
                    set.Add(alert);
                }
            }

            // Alerts flagged for e-mail enter the queue right away, unless they are already
            // deleted.
            if (alert.forwardEmail)
            {
                QueueAlertForEmail(alert);
            }

            // The user and bad-word indexes are updated last; the bad-word index takes only
            // VERBAL_ABUSE alerts.
            AddAlertByUser(alert);    
            AddAlertByBadWord(alert);
        }      


        public void UpdateAlert(ObreZoAlert alert)
        {
            if (alert == null)
            {
                return;
            }

            // Only keys that are already stored can be updated; unknown alerts are not added.
            if (!m_Alerts.ContainsKey(alert.key))
            {
                return;
            }

            //update the repository
            m_Alerts[alert.key] = alert;

            if (!m_AlertsByType.ContainsKey(alert.alertType))
            {
                //this shouldn't happen
                return;
            }
            
            // Removing and then adding stores the new instance in the type set, but only if the
            // set already contained the alert.
            AlertHashSet set = m_AlertsByType[alert.alertType];
            if (set.Contains(alert))
            {
                set.Remove(alert);
                set.Add(alert);
            }

            // The e-mail queue and the bad-word index hold the instance stored before, so they
            // take the new one too: a deleted alert leaves the queue and is filtered from the words.
            if (m_AlertsForEmail.Remove(alert))
            {
                QueueAlertForEmail(alert);
            }
            foreach (List<ObreZoAlert> list in m_AlertsByBadWords.Values)
            {
                int index = list.FindIndex(a => a.key == alert.key);
                if (index >= 0)
                {
                    list[index] = alert;
                }
            }

            // The user index is refreshed so that it holds the new instance and a newly deleted
            // alert leaves it.
            AddAlertByUser(alert);
        }

        /// <summary>
        /// Passing DateTime.MaxValue deletes every alert of the account touched before that time
        /// and also removes those alerts from the primary store.
        /// </summary>
        internal void DeleteAllAlertsOfAccount(long accountId)
        {
            HashSet<long> deletedUsers;
            DeleteAllAlertsOfAccountFrom(accountId, DateTime.MaxValue, out deletedUsers);
        }

        internal void DeleteAllAlertsOfAccountFrom(long accountId, DateTime minTouchTime, out HashSet<long> deletedUsers)
        {            
            // deletedUsers gets the uid of each deleted alert, with no duplicates.
            deletedUsers = new HashSet<long>();
            List<ObreZoAlert> deletedAlerts = new List<ObreZoAlert>();
            foreach (ObreZoAlert alert in m_Alerts.Values)
            {
                // Alerts touched at or after minTouchTime are kept. For example, with 10:00 an
                // alert touched at 09:59 is deleted and one touched at 10:00 is not.
                if (minTouchTime <= alert.touchTime)
                {
                    continue;
                }

                if (alert.accountID == accountId)
                {
                    // The flag is set on the stored instance, so the e-mail queue and bad-word
                    // lists still hold it, but their readers filter it out.
                    alert.isDeleted = true;

                    deletedAlerts.Add(alert);

                    AlertHashSet set = null;
                    if (m_AlertsByType.ContainsKey(alert.alertType))
                    {
                        set = m_AlertsByType[alert.alertType];
                        if (set.Contains(alert))
                        {
                            set.Remove(alert);
                        }
                    }

                    set = null;
                    if (m_AlertsByUser.ContainsKey(alert.uid))
                    {
                        set = m_AlertsByUser[alert.uid];
                        if (set.Contains(alert))
                        {
                            set.Remove(alert);
                        }
                    }

                    if (!deletedUsers.Contains(alert.uid))
                    {
                        deletedUsers.Add(alert.uid);
                    }

                    // The alert's warning is removed from its user's warnings as well.
                    m_UsersWarnings.removeWarning(alert);
                }
            }

            // For any other minTouchTime, the deleted alerts stay in m_Alerts with isDeleted set,
            // and GetAlertsFrom and other filters skip them.
            if (minTouchTime == DateTime.MaxValue) //if all the alerts have been deleted then remove them from the list
            {
                //remove all these deleted alerts        
                foreach (ObreZoAlert alert in deletedAlerts)
                {
                    m_Alerts.Remove(alert.key);
                }
            }            
        }

        //splits the account's alert into three lists:
        //1- all the alerts that have a touchTime greater than the min touch time given, or equal to it with insertionTime >= minTouchTime
        //2- all the alerts that have a touchTime == minTouchTime and insertionTime < minTouchTime
        //3- all the alerts that have a touchTime < minTouchTime
        internal void GetAlertsFrom(long accountId, DateTime minTouchTime, ref List<ObreZoAlert> updatedAlerts, ref List<ObreZoAlert> newAlerts, ref List<ObreZoAlert> notUpdatedAlerts)
        {
            // Appends the stored instances, not clones, to lists the caller must create. For
            // example, with minTouchTime 10:00, an alert touched at 10:00 and inserted at 09:00
            // goes to newAlerts, and one touched at 10:05 goes to updatedAlerts.
            foreach (ObreZoAlert alert in m_Alerts.Values)
            {
                //make sure that it belongs to the account id
                if (!alert.isDeleted && alert.accountID == accountId)
                {
                    if (alert.touchTime < minTouchTime)
                    {
                        notUpdatedAlerts.Add(alert);
                    }
                    else if (alert.touchTime == minTouchTime)
                    {
                        if (alert.insertionTime < minTouchTime)
                        {
                            newAlerts.Add(alert);
                        }
                        else
                        {
                            updatedAlerts.Add(alert);
                        }
                    }
                    else{
                        updatedAlerts.Add(alert);
                    }
                }
            }
        }

        internal bool TouchAlert (ObreZoAlert alert, DateTime touchTime)
        {
            // Touches the stored instance and returns false for a key that is not stored.
            if (m_Alerts.ContainsKey(alert.key))
            {
                m_Alerts[alert.key].Touch(touchTime);
                return true;
            }

            return false;
        }
       
        internal List<ObreZoAlert> GetAllAlerts(bool includeDeleted)
        {
            List<ObreZoAlert> alerts = new List<ObreZoAlert>();
			// Covers every type except FACE_TAG and returns clones, skipping deleted alerts unless
			// asked for them and always skipping uid 0.
			foreach (ObreZoAlertType type in Enum.GetValues(typeof(ObreZoAlertType)))
			{
				if (type != ObreZoAlertType.FACE_TAG)
				{
					foreach (ObreZoAlert alert in m_AlertsByType[type])
					{
						if (includeDeleted || !alert.isDeleted)
						{
							if (alert.uid != 0)
							{
								alerts.Add((ObreZoAlert)alert.Clone());
							}
						}
					}
				}
			}
            return alerts;
        }

        internal List<ObreZoAlert> GetAllAlertsByType(ObreZoAlertType type)
        {
            List<ObreZoAlert> alerts = new List<ObreZoAlert>();
			// FACE_TAG returns an empty list; every other type relies on the set made in the
			// constructor.
			if (type == ObreZoAlertType.FACE_TAG)
			{
				return alerts;
			}
            foreach (ObreZoAlert alert in m_AlertsByType[type])
            {
                if (!alert.isDeleted && alert.uid != 0)
                {
                    alerts.Add((ObreZoAlert)alert.Clone());
                }
            }
            return alerts;
        }  

        //adds the alert to the alerts of its user
        private void AddAlertByUser(ObreZoAlert alert)
        {
             // UpdateAlert also calls this, so an existing entry is swapped for the new instance,
             // or dropped when the alert is now deleted.
             AlertHashSet set = null;
            if (!m_AlertsByUser.ContainsKey(alert.uid))
            {
                set = new AlertHashSet();
                // A deleted alert still creates the uid's entry, and so GetAllUsersWarnings still
                // lists that user.
                if (!alert.isDeleted)
                {
                    set.Add(alert);
                }
                m_AlertsByUser[alert.uid] = set;
            }
            else
            {
                set = m_AlertsByUser[alert.uid];
                if (set.Contains(alert))
                {
                    // Removing swaps out the instance stored before; a deleted alert is not added
                    // back.
                    set.Remove(alert);
                    if (!alert.isDeleted)
                    {
                        set.Add(alert);
                    }
                }
                else if (!alert.isDeleted)
                {
                    set.Add(alert);
                }
            }

            // addWarning runs on every call, including the calls made from UpdateAlert.
            m_UsersWarnings.addWarning(alert);
        }

        internal UserWarnings GetUserWarnings(long uid)
        {
            return m_UsersWarnings.getUserWarnings(uid);
        }

        /// <summary>
        /// Returns one entry per uid ever indexed, including users whose alerts are all deleted.
        /// </summary>
        internal List<UserWarnings> GetAllUsersWarnings()
        {
            List<UserWarnings> ret = new List<UserWarnings>();
            foreach(long uid in m_AlertsByUser.Keys){
                ret.Add(GetUserWarnings(uid));
            }
            return ret;
        }

        internal List<ObreZoAlert> GetUserAlerts(long uid)
        {
            List<ObreZoAlert> alerts = new List<ObreZoAlert>();
            // An unknown uid gives an empty list; the results are clones.
            if (!m_AlertsByUser.ContainsKey(uid)){
                return alerts;
            }
            foreach (ObreZoAlert alert in m_AlertsByUser[uid]){
				//only add the alert if it is not deleted
                if (!alert.isDeleted)
                {
                    alerts.Add((ObreZoAlert)alert.Clone());
                }
            }
            return alerts;
        }
        
        //indexes the alert by its bad words
        private void AddAlertByBadWord(ObreZoAlert alert)
        {   
             // Only VERBAL_ABUSE alerts are indexed, once under each word in their badWords.
             if (alert.alertType != ObreZoAlertType.VERBAL_ABUSE)
            {
                return;
            }

            List<ObreZoAlert> list = null;
            foreach (string badWord in alert.badWords)
            {
                if (!m_AlertsByBadWords.ContainsKey(badWord))
                {
                    list = new List<ObreZoAlert>();
                    list.Add(alert);
                    m_AlertsByBadWords[badWord] = list;
                }
                else
                {
                    m_AlertsByBadWords[badWord].Add(alert);
                }
            }
        } 
		
        internal List<ObreZoAlert> GetAlertsByBadWord(string badWord)
        {
            List<ObreZoAlert> alerts = new List<ObreZoAlert>();
            // An unknown word gives an empty list; deleted alerts and alerts with uid 0 are left
            // out of the clones returned.
            if (!m_AlertsByBadWords.ContainsKey(badWord))
            {
                return alerts;
            }
            
            foreach (ObreZoAlert alert in m_AlertsByBadWords[badWord])
            {
                if (!alert.isDeleted && alert.uid != 0)
                {
                    alerts.Add((ObreZoAlert)alert.Clone());
                }
            }
            return alerts;
        }

		// Get all the bad words used in alerts
        internal List<string> GetAllBadWords()
        {
            List<string> words = new List<string>();
            if (m_AlertsByBadWords.Count == 0)
            {
                return words;
            }
            foreach (string word in m_AlertsByBadWords.Keys)
            {
                // Each word is returned as a new string instance; words stay listed even when all
                // of their alerts are deleted.
                words.Add(String.Copy(word));
            }
            return words;
        }

        /// <summary>
        /// Returns an empty string no matter what the arguments are.
        /// </summary>
        private string GetSummaryString(ObreZoAlertType type, long num)
        {
            return String.Empty;
        }
				
		/// <summary>
		/// Returns a new empty list for every uid.
		/// </summary>
		public List<string> getSummaryInfo(long uid)
        {
            return new List<string>();
        }
    }
}
