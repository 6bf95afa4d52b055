/*
 * Tracks one user's alerts in a single set, localAlerts, plus groups keyed by alert type (when the
 * subtype is NONE) or by restriction subtype. addLocalAlert adds, replaces or, for an alert marked
 * deleted, removes an alert, and removeGlobalAlert always removes it; both keep latestAlert and
 * HighestSeverity in step with localAlerts and drop groups that become empty. buildDetails turns
 * the groups into display sets keyed by a name built from their alerts. Enumerating an instance
 * yields localAlerts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelvaZo
{
    public class UserWarnings : IEnumerable<ObreZoAlert>, ICloneable
    {
        /// <summary>
        /// Holds only alerts whose subtype is NONE; alerts with a subtype go to
        /// byRestrictionSubTypeDictionary instead.
        /// </summary>
        internal Dictionary<ObreZoAlertType, AlertHashSet> byTypeDictionary;
        internal Dictionary<ObreZoAlertSubType, AlertHashSet> byRestrictionSubTypeDictionary;
        /// <summary>
        /// The set that latestAlert, HighestSeverity, NumOfAlerts and enumeration are based on.
        /// </summary>
        internal AlertHashSet localAlerts;
        internal ObreZoAlert latestAlert;
        internal string userName;
        internal eGender userGender;
        ObreZoAlertSeverity highestSeverity;

        // user adds or removes alert
        public UserWarnings(string firstName, eGender gender)
        {
            // A new instance has no alerts, no latest alert and a severity of NONE.
            byTypeDictionary = new Dictionary<ObreZoAlertType, AlertHashSet>();
            byRestrictionSubTypeDictionary = new Dictionary<ObreZoAlertSubType, AlertHashSet>();
            localAlerts = new AlertHashSet();
            latestAlert = null;
            HighestSeverity = ObreZoAlertSeverity.NONE;
            userName = String.Copy(firstName);
            userGender = gender;
        }
        // called when user deletes locally another user


        internal void deleteAccount(long accountUID, DateTime now)
        {
            // Copies are walked, because removeGlobalAlert changes the sets and drops emptied ones.
            foreach (AlertHashSet alertsSet in byTypeDictionary.Values.Concat(byRestrictionSubTypeDictionary.Values).ToList())
            {
                // The set is copied with ToList so removeGlobalAlert can change it during the
                // loop.
                foreach (ObreZoAlert alert in alertsSet.ToList())
                {
                    if (alert.accountID == accountUID)
                    {
                        removeGlobalAlert(alert);
                    }
                }
            }

        }

        public ObreZoAlertSeverity HighestSeverity
        {
            get { return highestSeverity; }
            set { highestSeverity = value; }
        }
        

        public ObreZoAlert LatestAlert
        {

            get { return latestAlert; }
        }

        /// <summary>
        /// Builds a deep copy: each alert is cloned into new sets under the same keys.
        /// </summary>
        public object Clone()
        {
            UserWarnings uW = new UserWarnings(userName, userGender);

            // copy characteristics
            foreach (ObreZoAlertType type in byTypeDictionary.Keys)
            {
                // The groups are new AlertHashSet objects, so a severity set on an original group
                // is not carried over.
                uW.byTypeDictionary[type] = new AlertHashSet();
            }
            foreach (ObreZoAlertSubType subTypeKey in byRestrictionSubTypeDictionary.Keys)
            {
                uW.byRestrictionSubTypeDictionary[subTypeKey] = new AlertHashSet();
            }

            foreach (KeyValuePair<ObreZoAlertType, AlertHashSet> pair in byTypeDictionary)
            {
                foreach (ObreZoAlert alert in pair.Value)
                {
                    uW.byTypeDictionary[pair.Key].Add((ObreZoAlert)alert.Clone());
                }
            }
            foreach (KeyValuePair<ObreZoAlertSubType, AlertHashSet> pair in byRestrictionSubTypeDictionary)
            {
                foreach (ObreZoAlert alert in pair.Value)
                {
                    uW.byRestrictionSubTypeDictionary[pair.Key].Add((ObreZoAlert)alert.Clone());
                }
            }
            foreach (ObreZoAlert alert in localAlerts)
            {
                uW.localAlerts.Add((ObreZoAlert)alert.Clone());
            }

            uW.HighestSeverity = this.HighestSeverity;
            if (this.latestAlert != null)
            {
                // latestAlert is cloned on its own, so in the copy it is a separate object from
                // the matching clone in localAlerts.
                uW.latestAlert = (ObreZoAlert)this.latestAlert.Clone();
            }

            return uW;
        }
        // called when alert is removed - if the alert is null then remove the user
        // user removes locally
        // user & global removes globally
        // if global fails or user's account is deleted, it is called.
       
        internal void removeGlobalAlert(ObreZoAlert alert)
        {
            
            // The alert is removed from localAlerts first, so the recomputations below no longer
            // see it.
            if (localAlerts.Contains(alert))
            {
                // if local - all such alerts needs to be removed globally
                localAlerts.Remove(alert);
            }

            // latest alert
            if ((latestAlert != null) && (latestAlert.key == alert.key))
            {
                // A new latest alert is chosen only when the removed alert was the latest; it is
                // the first alert after sorting with AlertSortByCreationDate.
                if (localAlerts.Count == 0)
                {
                    latestAlert = null;
                }
                else
                {
                    // search latest alert
                    List<ObreZoAlert> alerts = new List<ObreZoAlert>(localAlerts);
                    alerts.Sort(new AlertSortByCreationDate());
                    latestAlert = alerts[0];
                }
            }

            
            // Severity is recomputed when the removed alert held the top severity. With no local
            // alerts left, it falls back to NONE.
            if (HighestSeverity == alert.severity)
            {
                // The comparison relies on the order of the severity enum values.
                HighestSeverity = ObreZoAlertSeverity.NONE;
                foreach (ObreZoAlert alertSearch in localAlerts)
                {
                    if (HighestSeverity < alertSearch.severity)
                    {
                        HighestSeverity = alertSearch.severity;
                    }
                }
            }
            #region by type handling

            {
               


                AlertHashSet alertSet = null;

                // The alert is looked for only in the group its subtype points to: the type group
                // when the subtype is NONE, the subtype group otherwise.
                if (alert.alertSubType == ObreZoAlertSubType.NONE)
                {
                    if (byTypeDictionary.ContainsKey(alert.alertType))
                    {
                        alertSet = byTypeDictionary[alert.alertType];

                    }
                }
                else
                {
                    if (byRestrictionSubTypeDictionary.ContainsKey(alert.alertSubType))
                    {
                        alertSet = byRestrictionSubTypeDictionary[alert.alertSubType];
                    }
                }

                if (alertSet != null)
                {

                    if (alertSet.Contains(alert))
                    {
                        alertSet.Remove(alert);
                    }
                    // Emptied groups are removed, so the dictionaries never keep an empty set.
                    if (alertSet.Count == 0)
                    {
                        if (alert.alertSubType == ObreZoAlertSubType.NONE)
                        {
                            byTypeDictionary.Remove(alert.alertType);
                        }
                        else
                        {
                            byRestrictionSubTypeDictionary.Remove(alert.alertSubType);
                        }

                    }
                }
            }
            #endregion

        }

        // called when this is an alert with a new time
        // or deleting an alert (local or global, warning is deleted..)
        internal void addLocalAlert(ObreZoAlert alert)
        {
            #region track last insertion
            // remove if exists and if not deleted
            
            if (localAlerts.Contains(alert))
            {
                // if local - all such alerts needs to be removed globally
                localAlerts.Remove(alert);
                // Removing and then adding again replaces the stored alert with the new instance,
                // carrying its new creation time.
                if (alert.isDeleted == false)
                {
                    localAlerts.Add(alert);
                }
            }
            else if (alert.isDeleted == false)
            {
                // A deleted alert that was not stored is not added.
                localAlerts.Add(alert);
            }
            
            // latest alert
            // if not deleted - then we extend the latestAlert according to creation time
            if (!(alert.isDeleted))
            {
                if (latestAlert == null)
                {
                    latestAlert = alert;
                }
                else if (latestAlert.creationTime.CompareTo(alert.creationTime) < 0)
                {
                    // latestAlert moves only to a strictly newer alert; an alert with the same
                    // creation time leaves it as it is.
                    latestAlert = alert;
                }
               
                
            }
            else
            {
                // search for latest if this anchored the latest alert - now that we remove it
                if ((latestAlert != null) && (latestAlert.key == alert.key))
                {
                    // Deleting the latest alert picks a new one from the alerts that remain, as
                    // removeGlobalAlert does.
                    if (localAlerts.Count == 0)
                    {
                        latestAlert = null;
                    }
                    else
                    {
                        // search latest alert
                        List<ObreZoAlert> alerts = new List<ObreZoAlert>(localAlerts);
                        alerts.Sort(new AlertSortByCreationDate());
                        latestAlert = alerts[0];
                    }
                }
            }
            #endregion

            #region highest severity
            // A stored alert can only raise the severity; a lower one leaves it as it is.
            if ((HighestSeverity < alert.severity) && (alert.isDeleted == false))
            {
                HighestSeverity = alert.severity;
            }
            else if ((HighestSeverity == alert.severity) && (alert.isDeleted))
            {
                // Deleting an alert at the top severity recomputes the maximum over the remaining
                // alerts, falling back to NONE when none remain.
                HighestSeverity = ObreZoAlertSeverity.NONE;
                foreach (ObreZoAlert alertSearch in localAlerts)
                {
                    if (HighestSeverity < alertSearch.severity)
                    {
                        HighestSeverity = alertSearch.severity;
                    }
                }
            }
            #endregion

            #region insert by type handling


          

            {
              


                AlertHashSet alertSet = null;

                if (alert.alertSubType == ObreZoAlertSubType.NONE)
                {
                    #region handle main types
                    if (byTypeDictionary.ContainsKey(alert.alertType) == false)
                    {
                        alertSet = new AlertHashSet();
                        // A group's severity comes from the policy manager when the group is
                        // created and is not changed by later alerts.
                        alertSet.severity = FacebookThread.policyManager.getSeverity(alert);
                        byTypeDictionary[alert.alertType] = alertSet;
                    }
                    else
                    {
                        alertSet = byTypeDictionary[alert.alertType];
                       
                    }
                    #endregion
                }
                else
                {
                    #region handle subtypes
                    if (byRestrictionSubTypeDictionary.ContainsKey(alert.alertSubType) == false)
                    {
                        alertSet = new AlertHashSet();
                        alertSet.severity = FacebookThread.policyManager.getSeverity(alert);
                        byRestrictionSubTypeDictionary[alert.alertSubType] = alertSet;
                    }
                    else
                    {
                        alertSet = byRestrictionSubTypeDictionary[alert.alertSubType];
                    }
                    #endregion

                }

                // Removing before adding keeps the newest instance of the alert in its group.
                if (alertSet.Contains(alert))
                {
                    alertSet.Remove(alert);
                }
               

                if (!alert.isDeleted )
                {
                    alertSet.Add(alert);
                }
                else
                {
                    // A deleted alert for a key with no group creates an empty set, which is
                    // removed again here.
                    if (alertSet.Count == 0)
                    {
                       if (alert.alertSubType == ObreZoAlertSubType.NONE)
                        {
                            byTypeDictionary.Remove(alert.alertType);
                        }
                        else
                        {
                            byRestrictionSubTypeDictionary.Remove(alert.alertSubType);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Builds the sets shown apart from the latest alert: each group is cloned, the latest
        /// alert is removed from the clone, and clones left empty are skipped.
        /// </summary>
        public Dictionary<string, AlertHashSet> buildDetails()
        {
           
            Dictionary<string, AlertHashSet> groupsByName = new Dictionary<string, AlertHashSet>();
            
            // for each type
            foreach (KeyValuePair<ObreZoAlertType, AlertHashSet> pair in byTypeDictionary)
            {
                AlertHashSet filteredAlerts = (AlertHashSet)pair.Value.Clone();
                // latestAlert is read here without a null check.
                if (latestAlert.alertType == pair.Key)
                {
                    filteredAlerts.Remove(latestAlert);
                }
                // add to latest selection
                if (filteredAlerts.Count > 0)
                {
                    // A type group's name comes from its type, adapted to the user and account of
                    // the first alert only; the loop stops after one alert.
                    string alertName = TextUtils.GetWarningStringByType(pair.Key, false, false);


                    foreach (ObreZoAlert alert in filteredAlerts)
                    {

                        ObreZoUser alertUser;
                        FacebookThread.repository.getUser(alert.uid, out alertUser);
                        ObreZoMyUser myUser = FacebookThread.repository.GetMyUser(alert.accountID);

                        alertName = TextUtils.AdaptString(alertName, alertUser, myUser);

                        break;

                    }

                    
                    // Add throws ArgumentException when two groups give the same name.
                    groupsByName.Add(alertName, filteredAlerts);
                }
            }

            // for each restriction sub type
            foreach (KeyValuePair<ObreZoAlertSubType, AlertHashSet> pair in byRestrictionSubTypeDictionary)
            {
                AlertHashSet filteredAlerts = (AlertHashSet)pair.Value.Clone();
                if (latestAlert.alertSubType == pair.Key)
                {
                    filteredAlerts.Remove(latestAlert);
                }
                // add to latest selection
                if (filteredAlerts.Count > 0)
                {
                    

                    foreach (ObreZoAlert alert in filteredAlerts)
                    {
                        // A subtype group's name is built from its first alert and the number of
                        // alerts left in the group.
                        string alertName = TextUtils.getRestrictionSubTypeDetailsName(alert, filteredAlerts.Count);

                        ObreZoUser alertUser;
                        FacebookThread.repository.getUser(alert.uid, out alertUser);
                        ObreZoMyUser myUser = FacebookThread.repository.GetMyUser(alert.accountID);

                        alertName = TextUtils.AdaptString(alertName, alertUser, myUser);

                        groupsByName.Add(alertName, filteredAlerts);
                        break;
                    }

                    
                }
            }



            return groupsByName;

        }
        public int NumOfAlerts
        {
            get
            {
                if (localAlerts != null)
                {
                    // Only alerts of FacebookThread.CurrentAccount are counted, so the result can
                    // be lower than the size of localAlerts.
                    return localAlerts.Where(a => a.accountID == FacebookThread.CurrentAccount).Count();
                }
                return 0;
            }
        }
        /// <summary>
        /// Enumeration goes over localAlerts alone; the grouped sets are not included.
        /// </summary>
        public IEnumerator<ObreZoAlert> GetEnumerator()
        {
            return localAlerts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        
    }
}
