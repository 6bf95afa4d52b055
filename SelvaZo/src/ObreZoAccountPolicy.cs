/*
 * Holds one account's monitoring policy: type-level actions keyed by alert type, subtype-level
 * actions keyed by subtype, and a few numeric and flag settings. Lookups go through getAction,
 * which creates and stores DISABLE entries on first request, while getActionForUI only reads. The
 * setPolicy overloads write into whichever map the subtype argument selects. Clone builds a deep
 * copy of both maps. For persistence the DataObject hooks work as a pair: updateDataToXml pushes
 * every action as a child object and the settings as keyed strings, and updateDataFromXml rebuilds
 * both maps from those children before parsing the same keys back.
 */
using System;
using System.Collections.Generic;
using SelvaZo;

namespace SelvaZo
{
    /// <summary>
    /// Clone, updateDataToXml and updateDataFromXml each copy or persist fields one by one, so a
    /// new setting has to be added to all three or it will be lost on copy or reload.
    /// </summary>
    public class ObreZoAccountPolicy
        : DataObject, ICloneable
    {

        /// <summary>
        /// Type-level entries. setPolicy puts an action here when its subtype argument is NONE, and
        /// updateDataFromXml routes a loaded action here when its own alertSubType is NONE. A
        /// DISABLE entry here makes getAction return it for any subtype.
        /// </summary>
        internal Dictionary<ObreZoAlertType, ObreZoPolicyAction> actions;

        /// <summary>
        /// Subtype-level entries keyed only by subtype, so the alert type is not part of the key;
        /// setting the same subtype twice keeps the later action.
        /// </summary>
        internal Dictionary<ObreZoAlertSubType, ObreZoPolicyAction> subTypeActions;





        /// <summary>
        /// Explicit values fix each member's underlying integer; DISABLE is what getAction stores
        /// for entries it creates on first request.
        /// </summary>
        public enum ePolicyAction
        {
            DISABLE = 0,
            DETECT = 1,
            BLOCK = 2
        }





        /// <summary>
        /// Plain settings that Clone copies and updateDataToXml writes as strings; on load, all but
        /// shouldFixStatus go through Parse calls that throw on a value that does not parse.
        /// </summary>
        public int maxAllowedAge;
        public int minAllowedMutualFriends;
        public int maxAllowedURLIncidents;
        public bool isBlackListMode;
        public long accountID;
        public bool shouldFixStatus;

        public ObreZoAccountPolicy(long inAccountID)
            : base(j.bv(-2096848390))
        {
            actions = new Dictionary<ObreZoAlertType, ObreZoPolicyAction>();
            subTypeActions = new Dictionary<ObreZoAlertSubType, ObreZoPolicyAction>();

            // default policy values
            maxAllowedAge = 18;
            minAllowedMutualFriends = 1;
            maxAllowedURLIncidents = 0;
            isBlackListMode = true;
            accountID = inAccountID;

            // Matches what updateDataFromXml assigns when the stored value is missing or empty.
            shouldFixStatus = true;
        }

        //This is used by the UI for retrieving policies
        public ObreZoPolicyAction getActionForUI(ObreZoAlertType type, ObreZoAlertSubType subtype)
        {
            // A type-level entry is only returned when no subtype is asked for; with a subtype the
            // lookup falls through to subTypeActions even if the type exists.
            if (actions.ContainsKey(type) && subtype == ObreZoAlertSubType.NONE)
            {
                return actions[type];
            }
            else if (subTypeActions.ContainsKey(subtype))
            {
                return subTypeActions[subtype];
            }

            // Reached when neither branch matched, for example a NONE subtype whose type has no
            // entry; unlike getAction nothing is created here, so reading from the UI leaves both
            // maps unchanged.
            return null;
        }

        /// <summary>
        /// Resolves the action that applies to an alert. Example: with the type stored as BLOCK and
        /// subtype X never set, the first return is skipped, no X entry is found, and a DISABLE
        /// action for X is stored and returned. With the type stored as DISABLE, any subtype gets
        /// the type entry back.
        /// </summary>
        public ObreZoPolicyAction getAction(ObreZoAlertType type, ObreZoAlertSubType subtype)
        {
            if (actions.ContainsKey(type))
            {
                if (actions[type].policyAction == ePolicyAction.DISABLE || subtype == ObreZoAlertSubType.NONE)
                {
                    return actions[type];
                }
            }
            else //It is the first time
            {
                // The first request for a type stores a DISABLE action with severity NONE and
                // returns it, so later calls see the whole type as disabled until setPolicy
                // replaces it.
                ObreZoPolicyAction pa = new ObreZoPolicyAction(type, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, ePolicyAction.DISABLE, false, false);
                actions[type] = pa;
                return pa;
            }

            // Reached only when the type entry exists, is not DISABLE, and a real subtype was
            // asked for.
            if (subTypeActions.ContainsKey(subtype))
            {
                return subTypeActions[subtype];
            }
            else //Not found... we create one!
            {
                ObreZoPolicyAction pa = new ObreZoPolicyAction(type, subtype, ObreZoAlertSeverity.NONE, ePolicyAction.DISABLE, false, false);
                subTypeActions[subtype] = pa;
                return pa;
            }
        }

        /// <summary>
        /// Changes only an existing type-level entry; for a type with no entry the call does
        /// nothing, so getAction or setPolicy has to run first for the flag to stick.
        /// </summary>
        public void SetScanning(ObreZoAlertType type, bool isScanning)
        {
            if (actions.ContainsKey(type))
            {
                actions[type].isScanning = isScanning;
            }
        }

        /// <summary>
        /// False both when the type has no entry and when its entry is not scanning.
        /// </summary>
        public bool IsScanning(ObreZoAlertType type)
        {
            return actions.ContainsKey(type) && actions[type].isScanning;
        }

        /// <summary>
        /// Type-level shorthand: it passes subtype and severity NONE, so the action always lands in
        /// actions.
        /// </summary>
        public void setPolicy(ObreZoAlertType type, ePolicyAction action, bool forwardEmail, bool forwardEmailToChild)
        {
            setPolicy(type, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, action, forwardEmail, forwardEmailToChild);
        }

        //This sets the policy for a specific alertype and subtype
        public void setPolicy(ObreZoAlertType type, ObreZoAlertSubType subtype, ObreZoAlertSeverity severity,
                                        ePolicyAction action, bool forwardEmail, bool forwardEmailToChild)
        {
            // A new action object replaces any existing entry, so state set on the old object,
            // such as isScanning, does not carry over.
            ObreZoPolicyAction pa = new ObreZoPolicyAction(type, subtype, severity, action,
                                            forwardEmail, forwardEmailToChild);
            if (subtype == ObreZoAlertSubType.NONE)
            {
                actions[type] = pa;
            }
            else
            {
                subTypeActions[subtype] = pa;
            }
        }

        //This sets the policy for a specific policy
        public void setPolicy(ObreZoAlertType type, ObreZoAlertSubType subtype, ObreZoPolicyAction action)
        {
            // Stores the caller's object itself, so later changes to it show through this policy.
            // The map is chosen from the subtype argument, not from the action's own fields,
            // whereas updateDataFromXml routes by the action's alertSubType.
            if (subtype == ObreZoAlertSubType.NONE)
            {
                actions[type] = action;
            }
            else
            {
                subTypeActions[subtype] = action;
            }
        }


        /// <summary>
        /// Each action is copied through its own Clone, so the two policies share no action
        /// objects; accountID reaches the copy through the constructor.
        /// </summary>
        public object Clone()
        {
            ObreZoAccountPolicy clone = new ObreZoAccountPolicy(accountID);

            foreach (KeyValuePair<ObreZoAlertType, ObreZoPolicyAction> p in actions)
            {
                clone.actions.Add(p.Key, (ObreZoPolicyAction)p.Value.Clone());
            }

            foreach (KeyValuePair<ObreZoAlertSubType, ObreZoPolicyAction> p in subTypeActions)
            {
                clone.subTypeActions.Add(p.Key, (ObreZoPolicyAction)p.Value.Clone());
            }

            clone.isBlackListMode = isBlackListMode;
            clone.maxAllowedAge = maxAllowedAge;
            clone.maxAllowedURLIncidents = maxAllowedURLIncidents;
            clone.minAllowedMutualFriends = minAllowedMutualFriends;
            clone.shouldFixStatus = shouldFixStatus;
            return clone;
        }

        /// <summary>
        /// After init, every action from both maps becomes a child object and each setting is
        /// written as a string under its own key; updateDataFromXml reads those same keys.
        /// </summary>
        protected internal override void updateDataToXml()
        {
            init();

            foreach (ObreZoPolicyAction action in actions.Values)
            {
                _listObjects.Add(action);
            }

            foreach (ObreZoPolicyAction action in subTypeActions.Values)
            {
                _listObjects.Add(action);
            }

            setData(j.bv(-2096848410), maxAllowedAge.ToString());
            setData(j.bv(-2096848622), minAllowedMutualFriends.ToString());
            setData(j.bv(-2096848592), maxAllowedURLIncidents.ToString());
            setData(j.bv(-2096848555), isBlackListMode.ToString());
            setData(j.bv(-2096851163), accountID.ToString());
            setData(j.bv(-2096848573), shouldFixStatus.ToString());
        }

        /// <summary>
        /// Both Clear calls drop any actions set before loading, so the maps end up holding only
        /// what was stored, plus the default added below.
        /// </summary>
        protected internal override void updateDataFromXml()
        {
            actions.Clear();
            subTypeActions.Clear();

            foreach (DataObject obj in _listObjects)
            {
                // Only objects whose exact runtime type is ObreZoPolicyAction count; anything
                // else, including subclasses, is skipped.
                if (obj.GetType() == typeof(ObreZoPolicyAction))
                {
                    ObreZoPolicyAction action = obj as ObreZoPolicyAction;
                    try
                    {
                        // Dictionary.Add throws on a duplicate key, so when two stored actions
                        // share a type or a subtype the first one wins and the exception is only
                        // logged through Tracer.Debug.
                        if (action.alertSubType == ObreZoAlertSubType.NONE)
                        {
                            actions.Add(action.alertType, action);
                        }
                        else
                        {
                            subTypeActions.Add(action.alertSubType, action);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Debug(e);
                    }
                }
            }

            // When stored data lacks this subtype entry, one is added with severity HIGH, action
            // DETECT and both forwarding flags set; a stored entry for it is kept as is.
            ObreZoPolicyAction secThreatUnAuthPolicy;
            if (!subTypeActions.ContainsKey(ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED))
            {
                secThreatUnAuthPolicy = new ObreZoPolicyAction(ObreZoAlertType.SECURITY_THREATS, 
                    ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED, ObreZoAlertSeverity.HIGH, 
                    ePolicyAction.DETECT, true, true);
                subTypeActions.Add(ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED, secThreatUnAuthPolicy);
            }

            // These parses throw if a stored value does not parse, which ends the load before
            // ClearXMLData runs.
            maxAllowedAge = int.Parse(getData(j.bv(-2096848410)));
            minAllowedMutualFriends = int.Parse(getData(j.bv(-2096848622)));
            maxAllowedURLIncidents = int.Parse(getData(j.bv(-2096848592)));
            isBlackListMode = bool.Parse(getData(j.bv(-2096848555)));
            accountID = long.Parse(getData(j.bv(-2096851163)));

            // Example: a missing or empty value gives true and "False" gives false. A non-empty
            // value that is not a boolean also gives false, since TryParse sets its out argument
            // to false on failure.
            string shouldFixStatusValue = getData(j.bv(-2096848573));
            if (!string.IsNullOrEmpty(shouldFixStatusValue))
            {
                bool.TryParse(shouldFixStatusValue, out shouldFixStatus);
            }
            else
            {
                shouldFixStatus = true;
            }

            //No longer needs any XML metadata
            ClearXMLData();
        }
    }
}
