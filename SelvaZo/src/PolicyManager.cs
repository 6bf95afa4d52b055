using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using SelvaZo.Properties;

namespace SelvaZo
{
    public class PolicyManager
    {
        public static XmlSecureDocument policyDocument = new XmlSecureDocument();

        private const int LockTimeout = Timeout.Infinite;

        private string m_fileName;
        private XmlSecureDocument m_document;
        private FZReaderWriterLock m_documentAccessLock;
        private EntityPolicies<ObreZoUserPolicy> m_usersPolicies;
        private EntityPolicies<ObreZoGroupPolicy> m_groupsPolicies;
        private AlertsRepository m_alertRepository;
        private string m_loadingError;
        private ObreZoAccountPolicies m_accountPolicies;
        private bool m_isGaintAccountBlackList;
        private Assembly m_currentAssembly = Assembly.GetExecutingAssembly();
        private DateTime m_lastUpdateTime;
        public bool shouldReinspectUrls;
        private Dictionary<string, SelvaZoPolicy> m_appCanvasNameToPolicy;
        private Dictionary<long, SelvaZoPolicy> m_appBlockPolicy;

        private ObreZoBadWords m_bwd;
        private ObreZoBadWords m_gwd;
        private BadWordsHandler m_badWordHandler;

        private bool m_shouldForwardEmail;
        private string m_password;
        private string m_directEmail;
        private bool m_shoudlForwardMobile = false;
        private bool m_shouldRestrictUIByPassword = false;
        private bool m_shouldPopupSettingsBaloon = false;

        private ObreZoStats m_stats;
        private bool m_shouldUpdateStats;

        public PolicyManager()
        {
            m_alertRepository = new AlertsRepository();
            m_lastUpdateTime = DateTime.MinValue;
            m_usersPolicies = new EntityPolicies<ObreZoUserPolicy>();
            m_groupsPolicies = new EntityPolicies<ObreZoGroupPolicy>();
            m_shouldRestrictUIByPassword = false;
            m_shouldPopupSettingsBaloon = false;
            m_fileName = AppGeneralInfo.DataFolder() + Tags.PolicyFile;
            m_documentAccessLock = new FZReaderWriterLock();
            m_loadingError = string.Empty;
            m_document = new XmlSecureDocument();
            m_accountPolicies = new ObreZoAccountPolicies();
            shouldReinspectUrls = false;
            m_isGaintAccountBlackList = true;
            m_appCanvasNameToPolicy = new Dictionary<string, SelvaZoPolicy>();
            m_appBlockPolicy = new Dictionary<long, SelvaZoPolicy>();
            m_bwd = new ObreZoBadWords(Tags.BadWordsTag);
            m_gwd = new ObreZoBadWords(Tags.GoodWordsTag);
            m_badWordHandler = new BadWordsHandler();
            m_shouldForwardEmail = false;
            m_shoudlForwardMobile = false;
            m_directEmail = string.Empty;
            m_stats = new ObreZoStats();
            m_shouldUpdateStats = false;
        }

        public string GetToolbarXML()
        {
            return GetDataAsXML(DateTime.MinValue);
        }


        private string GetDataMainAsXML(List<ObreZoAlert> alerts, bool isMachineReadable, string parentName, string additionalMessage, List<KeyValuePair<string, string>> productFields, List<KeyValuePair<string, string>> parentFields)
        {
            try
            {
                XmlDocument docToReturn = new XmlDocument();

                // root
                XmlNode rootNode = docToReturn.CreateXmlDeclaration(Tags.Version, Tags.Encoding, null);
                docToReturn.AppendChild(rootNode);

                XmlNode warningsNode = null;

                if (!isMachineReadable)
                {
                    warningsNode = docToReturn.CreateElement(Tags.InboxToolbarTag);
                }
                else
                {
                    warningsNode = docToReturn.CreateElement(Tags.InboxWarningsTag);
                }

                if (!isMachineReadable)
                {
                    // add product fields
                    XmlNode productFieldsNode = docToReturn.CreateElement(Tags.ProductFieldsTag);
                    foreach (KeyValuePair<string, string> otherField in productFields)
                    {
                        XmlAttribute productFieldAttr = docToReturn.CreateAttribute(otherField.Key);
                        productFieldAttr.Value = otherField.Value;
                        productFieldsNode.Attributes.Append(productFieldAttr);
                    }
                    warningsNode.AppendChild(productFieldsNode);

                    // add parent fields
                    XmlNode parentFieldsNode = docToReturn.CreateElement(Tags.ParentFieldsTag);
                    foreach (KeyValuePair<string, string> otherField in parentFields)
                    {
                        XmlAttribute parentFieldAttr = docToReturn.CreateAttribute(otherField.Key);
                        parentFieldAttr.Value = otherField.Value;
                        parentFieldsNode.Attributes.Append(parentFieldAttr);
                    }
                    warningsNode.AppendChild(parentFieldsNode);

                    // append additional grabbed message
                    XmlNode messageNode = docToReturn.CreateElement(Tags.Message);
                    messageNode.InnerText = additionalMessage;
                    warningsNode.AppendChild(messageNode);

                    // append parent name
                    if (!string.IsNullOrEmpty(parentName))
                    {
                        XmlNode parentNametNode = docToReturn.CreateElement(Tags.ParentName);
                        parentNametNode.InnerText = parentName;
                        warningsNode.AppendChild(parentNametNode);
                    }
                }

                docToReturn.AppendChild(warningsNode);

                // warnings size
                if (isMachineReadable)
                {
                    XmlNode sizeNode = docToReturn.CreateElement(Tags.Size);
                    if (alerts == null)
                    {
                        sizeNode.InnerText = "0";
                    }
                    else
                    {
                        sizeNode.InnerText = alerts.Count.ToString();
                    }
                    warningsNode.AppendChild(sizeNode);
                }

                ObreZoUser lastUser = null;
                XmlNode fzUserNode = null;

                // warnings
                if (alerts != null && alerts.Count > 0)
                {
                    XmlNode userWarningsNode = docToReturn.CreateElement(Tags.UserWarningsTag);
                    warningsNode.AppendChild(userWarningsNode);

                    foreach (ObreZoAlert alert in alerts)
                    {
                        // Alerts are grouped under one user node per run of equal uids. If the
                        // list is not sorted by uid, the same user can appear as several sibling
                        // nodes.
                        if (lastUser == null || lastUser.uid != alert.uid)
                        {
                            // If the user lookup fails, fzUserNode still holds the previous user's
                            // node. The following alerts are then appended under that earlier user
                            // until a lookup succeeds.
                            if (FacebookThread.repository.getUser(alert.uid, out lastUser))
                            {
                                // user node
                                fzUserNode = docToReturn.CreateElement(Tags.UserTag);
                                userWarningsNode.AppendChild(fzUserNode);

                                XmlAttribute fzUserAttr = docToReturn.CreateAttribute(Tags.UidTag);
                                fzUserAttr.Value = lastUser.uid.ToString();
                                fzUserNode.Attributes.Append(fzUserAttr);

                                fzUserAttr = docToReturn.CreateAttribute(Tags.UserNameTag);
                                fzUserAttr.Value = lastUser.name;
                                fzUserNode.Attributes.Append(fzUserAttr);

                                if (!isMachineReadable)
                                {
                                    // gender
                                    fzUserAttr = docToReturn.CreateAttribute(Tags.GenderTag);
                                    fzUserAttr.Value = lastUser.gender.ToString();
                                    fzUserNode.Attributes.Append(fzUserAttr);
                                }
                                else
                                {
                                    string urlToUserPic = string.Empty;
                                    FacebookThread.repository.getImageAndURL(lastUser.uid, eObjectType.USER, false, out urlToUserPic);

                                    fzUserAttr = docToReturn.CreateAttribute(Tags.UserPicTag);
                                    fzUserAttr.Value = urlToUserPic;
                                    fzUserNode.Attributes.Append(fzUserAttr);
                                }
                            }
                        }

                        // Alerts that come before the first successful user lookup have no node to
                        // attach to, so they are skipped.
                        if (fzUserNode != null)
                        {
                            // warning node
                            XmlNode fzWarningNode = docToReturn.CreateElement(Tags.WarningTag);
                            fzUserNode.AppendChild(fzWarningNode);

                            // creation

                            XmlAttribute fzWarningAttr = docToReturn.CreateAttribute(Tags.CreationDateTag);
                            if (!isMachineReadable)
                            {
                                // The toolbar/export form and the machine-readable form use
                                // different time conversions. Consumers of each format depend on
                                // their own representation.
                                fzWarningAttr.Value = FacebookUtils.getTime(alert.creationTime).ToString();
                            }
                            else
                            {
                                fzWarningAttr.Value = alert.creationTime.ToLocalTime().ToString();
                            }
                            fzWarningNode.Attributes.Append(fzWarningAttr);

                            fzWarningAttr = docToReturn.CreateAttribute(Tags.AccountIDTag);
                            fzWarningAttr.Value = alert.accountID.ToString();
                            fzWarningNode.Attributes.Append(fzWarningAttr);

                            fzWarningAttr = docToReturn.CreateAttribute(Tags.AlertSeverityTag);
                            fzWarningAttr.Value = Enum.GetName(alert.severity.GetType(), alert.severity);
                            fzWarningNode.Attributes.Append(fzWarningAttr);

                            if (!isMachineReadable)
                            {
                                fzWarningAttr = docToReturn.CreateAttribute(Tags.AlertTypeTag);
                                fzWarningAttr.Value = Enum.GetName(alert.alertType.GetType(), alert.alertType);
                                fzWarningNode.Attributes.Append(fzWarningAttr);

                                fzWarningAttr = docToReturn.CreateAttribute(Tags.ShortDescTag);
                                fzWarningAttr.Value = alert.ShortDescription;
                                fzWarningNode.Attributes.Append(fzWarningAttr);
                            }

                            // Angle brackets around the original-message marker are removed so the
                            // marker reads as plain text in the XML. Other bracketed text in the
                            // details is left unchanged.
                            fzWarningNode.InnerText = alert.details.text.Replace("<" + Resources.OriginalMessage + ">", Resources.OriginalMessage);
                        }
                    }
                }

                // add access tokens field(even if we dont export the token in toolbar)
                List<long> accounts = FacebookThread.repository.GetAccountsID();
                List<ObreZoUser> users = FacebookThread.repository.GetUsers(accounts);
                Dictionary<long, string> accessTokensByAccounts = FacebookThread.repository.GetAccessTokensByAccounts();

                // accounts information, only for export
                if (!isMachineReadable)
                {
                    XmlNode fzAccountsNode = docToReturn.CreateElement(Tags.AccountsTag);
                    warningsNode.AppendChild(fzAccountsNode);

                    foreach (ObreZoUser user in users)
                    {
                        // user node
                        XmlNode accountNode = docToReturn.CreateElement(Tags.UserTag);
                        fzAccountsNode.AppendChild(accountNode);

                        XmlAttribute accountAttr = docToReturn.CreateAttribute(Tags.UidTag);
                        accountAttr.Value = user.uid.ToString();
                        accountNode.Attributes.Append(accountAttr);

                        accountAttr = docToReturn.CreateAttribute(Tags.UserNameTag);
                        accountAttr.Value = user.name;
                        accountNode.Attributes.Append(accountAttr);

                        // The access token attribute is written only for accounts that have a
                        // stored token. Accounts without a token still get a user node that has
                        // uid, name and gender.
                        if (accessTokensByAccounts != null && accessTokensByAccounts.ContainsKey(user.uid))
                        {
                            accountAttr = docToReturn.CreateAttribute(Tags.AccessTokenTag);
                            accountAttr.Value = accessTokensByAccounts[user.uid];
                            accountNode.Attributes.Append(accountAttr);
                        }
                        accountAttr = docToReturn.CreateAttribute(Tags.GenderTag);
                        accountAttr.Value = user.gender.ToString();
                        accountNode.Attributes.Append(accountAttr);
                    }
                }

                return docToReturn.InnerXml;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return string.Empty;
            }
        }

        public string GetDataAsXML(DateTime timeThreshold, int latestAlertsCount = 5)
        {
            try
            {
                // The reader lock covers only the repository query. Building the XML happens after
                // release, because it calls into the Facebook repository.
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                List<ObreZoAlert> alerts;
                int numWarnings;
                // With the defaults, this asks for at most 5 recent high-severity alerts newer
                // than timeThreshold. The toolbar passes DateTime.MinValue, which means no lower
                // time bound.
                if (!m_alertRepository.GetTopCreatedAlerts(latestAlertsCount, timeThreshold, out alerts, out numWarnings) )
                {
                    m_documentAccessLock.ReleaseReaderLock();
                    return string.Empty;
                }

                m_documentAccessLock.ReleaseReaderLock();

                // Machine-readable output has no product or parent fields, so null lists are safe
                // here: the branch that iterates them is skipped.
                return GetDataMainAsXML(alerts, true, string.Empty, string.Empty, null, null);
            }
            catch(Exception e)
            {
                m_documentAccessLock.ReleaseReaderLock();

                Tracer.Debug(e);
                return string.Empty;
            }
        }

        public void SetParentNotes(long uid, string notes)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                if (m_usersPolicies.byUser.ContainsKey(uid))
                {
                    m_usersPolicies.byUser[uid].parentNotes = notes;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public string GetParentNotes(long uid)
        {
            string retVal = string.Empty;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                if (m_usersPolicies.byUser.ContainsKey(uid))
                {
                    retVal = m_usersPolicies.byUser[uid].parentNotes;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        private string m_parentName;
        public void SetParentName(string parentName)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_parentName = parentName;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public string GetParentName()
        {
            string retVal = string.Empty;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_parentName;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public List<UserWarnings> GetAllUserWarnings()
        {
            List<UserWarnings> retVal = null;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_alertRepository.GetAllUsersWarnings();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public ObreZoAlertSeverity getSeverity(ObreZoAlert alert)
        {
            ObreZoAccountPolicy policy = GetAccountPolicy(alert.accountID, false);

            if (policy == null)
            {
                return ObreZoAlertSeverity.NONE;
            }

            ObreZoPolicyAction action = policy.getAction(alert.alertType, alert.alertSubType);
            if (action == null)
            {
                return ObreZoAlertSeverity.NONE;
            }

            return action.severity;
        }

        public void RunFirst(long accountID)
        {
            ObreZoMyUser user = FacebookThread.repository.GetMyUser(accountID);
            // The age of 18 decides the initial setup. Minors get verbal-abuse and age detection
            // turned on; adults get both disabled and not scanning.
            bool isAdult = user.ageInfo.realAge >= 18;
            ObreZoAccountPolicy.ePolicyAction inspectionAge = ObreZoAccountPolicy.ePolicyAction.DISABLE;
            if (!isAdult)
            {
                inspectionAge = ObreZoAccountPolicy.ePolicyAction.DETECT;
            }

            // Each alert type gets a NONE subtype row, which is the type-level switch, plus one
            // row per subtype. The last two booleans appear to be the parent and child email
            // forwarding flags.
            ObreZoAccountPolicy policy = new ObreZoAccountPolicy(accountID);
            policy.setPolicy(ObreZoAlertType.SECURITY_THREATS, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.SECURITY_THREATS, ObreZoAlertSubType.SECURITY_THREATS_LINKS, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.SECURITY_THREATS, ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.URLS, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_MALICIOUS, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_INAPPROPRIATE, ObreZoAlertSeverity.MEDIUM, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
            policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, inspectionAge, true, true);
            policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_OTHER, ObreZoAlertSeverity.LOW, ObreZoAccountPolicy.ePolicyAction.DISABLE, false, false);
            policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, ObreZoAlertSeverity.MEDIUM, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX, ObreZoAlertSeverity.MEDIUM, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.VERBAL_ABUSE, ObreZoAlertSubType.VERBAL_ABUSE_ON_COMMENT, ObreZoAlertSeverity.MEDIUM, ObreZoAccountPolicy.ePolicyAction.DETECT, true, true);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.NONE, inspectionAge, true, false);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_CHANGE, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_FAKE_ADULT, ObreZoAlertSeverity.LOW, ObreZoAccountPolicy.ePolicyAction.DISABLE, false, false);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_FAKE_CHILD, ObreZoAlertSeverity.HIGH, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_FRIENDLY_ADULT, ObreZoAlertSeverity.MEDIUM, ObreZoAccountPolicy.ePolicyAction.DETECT, true, false);
            policy.setPolicy(ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_LIMIT, ObreZoAlertSeverity.LOW, ObreZoAccountPolicy.ePolicyAction.DISABLE, false, false);
            policy.setPolicy(ObreZoAlertType.INTERACTION_WITH_STRANGERS, ObreZoAlertSubType.NONE, ObreZoAlertSeverity.LOW, ObreZoAccountPolicy.ePolicyAction.DETECT, false, false);

            // The policy must be stored before the scanning states are set, because
            // SetScanningState ignores accounts that have no policy.
            SetPolicyForAccount(policy);
            SetScanningState(accountID, ObreZoAlertType.SECURITY_THREATS, true);
            SetScanningState(accountID, ObreZoAlertType.URLS, true);
            SetScanningState(accountID, ObreZoAlertType.INTERACTION_WITH_STRANGERS, true);
            SetScanningState(accountID, ObreZoAlertType.VERBAL_ABUSE, !isAdult);
            SetScanningState(accountID, ObreZoAlertType.AGE, !isAdult);
            // This flag is set after the scanning states so that the one-day-scan check in
            // SetScanningState does not fire during this setup. It fires later, once the scans
            // report completion.
            m_shouldUpdateStats = true;

            save();
        }


        #region BlackListPolicies

        public bool IsAppsBlackList 
        { 
            get { return m_isGaintAccountBlackList; } 
            set { m_isGaintAccountBlackList = value; }
        }

        public DateTime getLastUpdateTime()
        {
            return m_lastUpdateTime;
        }

        #endregion

        # region AccountPolicies

        public bool ShouldFixStatus(long accountID)
        {
            bool retVal = false;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    ObreZoAccountPolicy policy = m_accountPolicies.policyByAccount[accountID];
                    retVal = policy.shouldFixStatus;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetScanningState(long accountID, ObreZoAlertType type, bool isScanning)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    ObreZoAccountPolicy policy = m_accountPolicies.policyByAccount[accountID];
                    if (policy.actions.ContainsKey(type))
                    {
                        policy.actions[type].isScanning = isScanning;
                    }

                    // check if we are still running the first one day scan
                    if (m_shouldUpdateStats && AppGeneralInfo.IsOneDayScan())
                    {
                        // One alert type that is still scanning is enough to hold back the
                        // results.
                        bool shouldWait = false;
                        foreach (ObreZoPolicyAction action in policy.actions.Values)
                        {
                            if (action.isScanning)
                            {
                                shouldWait = true;
                                break;
                            }
                        }

                        if (!shouldWait)
                        {
                            UIPopulator.InvokeFirstScanCompleted();
                            m_shouldUpdateStats = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }


        public bool IsScanningState(long accountID, ObreZoAlertType type)
        {
            bool retVal = false;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    ObreZoAccountPolicy policy = m_accountPolicies.policyByAccount[accountID];
                    if (policy.actions.ContainsKey(type))
                    {
                        retVal = policy.actions[type].isScanning;
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }


        public void SetPolicyForAccount(ObreZoAccountPolicy accountPolicy)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                // The indexer replaces any existing policy for the account rather than merging
                // with it.
                m_accountPolicies.policyByAccount[accountPolicy.accountID] = accountPolicy;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public List<string> getDetectedBadWords()
        {
            List<string> retVal = null;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_alertRepository.GetAllBadWords();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public List<BrowseAction> getBlockedUsers()
        {
            List<BrowseAction> retVal = new List<BrowseAction>();
            
            try
            {
                Dictionary<long, string> blockedToReason = new Dictionary<long, string>();

                ObreZoUserPolicy tmpUserPolicy;
                try
                {
                    m_documentAccessLock.AcquireReaderLock(LockTimeout);
                    foreach (long id in m_usersPolicies.blockedUsers)
                    {
                        // Every uid in blockedUsers is expected to have an entry in byUser.
                        // FixUserPolicy adds to both under the same lock.
                        tmpUserPolicy = m_usersPolicies.byUser[id];
                        string reason = string.Empty;
                        if (tmpUserPolicy.reason != null && tmpUserPolicy.reason != string.Empty)
                        {
                            // The reason is copied under the lock so that the strings used after
                            // release are not shared with the policy object.
                            reason = string.Copy(tmpUserPolicy.reason);
                        }
                        blockedToReason.Add(id, reason);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                }
                // The Facebook repository lookup and the building of results run without the lock
                // held.
                m_documentAccessLock.ReleaseReaderLock();

                Dictionary<long, KeyValuePair<string, string>> resUidToNameAndImage;
                FacebookThread.repository.getUsernamesAndImagesFilenames(blockedToReason.Keys, false, out resUidToNameAndImage);

                foreach (KeyValuePair<long, string> forBlockingUser in blockedToReason)
                {
                    long uid = forBlockingUser.Key;
                    string reason = forBlockingUser.Value;
                    BrowseAction action = new BrowseAction();
                    action.shouldBlock = true;
                    action.id = uid;
                    // Users with a known name and picture get the manual-block prefix. Unknown
                    // users get the unknown prefix. The stored reason is appended in both cases.
                    if (resUidToNameAndImage.ContainsKey(uid))
                    {
                        action.name = resUidToNameAndImage[uid].Key;
                        action.picFile = resUidToNameAndImage[uid].Value;
                        action.reason = Tags.ManuallyBlockedReason;
                        action.reason += reason;
                    }
                    else
                    {
                        action.reason = Tags.UnknownBlockedReason + reason;
                    }

                    retVal.Add(action);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            return retVal;
        }

        public int GetMaxAllowedBadWords()
        {
            // The default of 1 is returned only if reading the setting throws.
            int retVal = 1;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_accountPolicies.maxAllowedBadWordIncidents;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetMaxAllowedBadWords(int maxAllowed)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_accountPolicies.maxAllowedBadWordIncidents = maxAllowed;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        /// <summary>
        /// Pass shouldLock false only when the caller already holds the lock, as getSeverity does.
        /// The result is a clone, so changes to it do not affect the stored policy.
        /// </summary>
        public ObreZoAccountPolicy GetAccountPolicy(long accountID, bool shouldLock = true)
        {
            ObreZoAccountPolicy retVal = null;
            try
            {
                if (shouldLock)
                {
                    m_documentAccessLock.AcquireReaderLock(LockTimeout);
                }

                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    // A clone is returned so callers can read it after the lock is released
                    // without racing writers.
                    retVal = (ObreZoAccountPolicy)m_accountPolicies.policyByAccount[accountID].Clone();
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }


            if (shouldLock)
            {
                m_documentAccessLock.ReleaseReaderLock();
            }

            return retVal;
        }

        public bool IsAnyBlocked(ObreZoAlertType type, ObreZoAlertSubType subtype)
        {
            bool retVal = false;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                foreach (ObreZoAccountPolicy accountPolicy in m_accountPolicies.policyByAccount.Values)
                {
                    ObreZoPolicyAction action = accountPolicy.getAction(type, subtype);
                    // This returns true as soon as any one account blocks this subtype. URL
                    // blocking is therefore applied to every account when one account asks for it.
                    if (action.policyAction == ObreZoAccountPolicy.ePolicyAction.BLOCK)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public ObreZoPolicyAction GetPolicyAction(long accountID, ObreZoAlertType type, ObreZoAlertSubType subtype)
        {
            ObreZoPolicyAction retVal = null;
            
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    // This returns the live stored action, not a copy. It is null when the account
                    // has no policy.
                    retVal = m_accountPolicies.policyByAccount[accountID].getAction(type, subtype);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                // If the lookup throws, the caller gets a disabled, non-forwarding action instead
                // of null.
                retVal = new ObreZoPolicyAction();
                retVal.policyAction = ObreZoAccountPolicy.ePolicyAction.DISABLE;
                retVal.forwardEmail = false;
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }
        #endregion

        # region AppsPolicy

        public int countApps()
        {
            return FacebookThread.repository.countApps();
        }

        public void appanedAppPolicy(SelvaZolication fzApp)
        {
            try
            {
                SelvaZoPolicy appPolicy = new SelvaZoPolicy();
                // New apps start out opposite to the list mode. In blacklist mode a new app is
                // allowed; in whitelist mode it is blocked.
                appPolicy.shouldBlock = !m_isGaintAccountBlackList;
                appPolicy.fzApp = fzApp;

                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                // Apps are keyed by canvas name when they have one and by app ID otherwise. Apps
                // that have neither, or that have an ID of 0 or less, are not recorded.
                if (!string.IsNullOrEmpty(fzApp.canvasName))
                {
                    appPolicy.canvasName = fzApp.canvasName;
                    // An existing entry is never overwritten here, so a policy the parent already
                    // set survives when the app is seen again.
                    if (!m_appCanvasNameToPolicy.ContainsKey(fzApp.canvasName))
                    {
                        m_appCanvasNameToPolicy[fzApp.canvasName] = appPolicy;
                    }
                }
                else if (fzApp.appID > 0 && !m_appBlockPolicy.ContainsKey(fzApp.appID))
                {
                    m_appBlockPolicy[fzApp.appID] = appPolicy;
                }
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public void upateAppPolicy(SelvaZoPolicy fzAppPolicy)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                // Only apps already recorded by appanedAppPolicy are updated. Unknown apps are
                // ignored, and only the shouldBlock flag is copied.
                if (!string.IsNullOrEmpty(fzAppPolicy.canvasName))
                {
                    if (m_appCanvasNameToPolicy.ContainsKey(fzAppPolicy.canvasName))
                    {
                        m_appCanvasNameToPolicy[fzAppPolicy.canvasName].shouldBlock = fzAppPolicy.shouldBlock;
                    }
                }
                else if (m_appBlockPolicy.ContainsKey(fzAppPolicy.appID))
                {
                    m_appBlockPolicy[fzAppPolicy.appID].shouldBlock = fzAppPolicy.shouldBlock;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public List<SelvaZoPolicy> getApps()
        {
            List<SelvaZoPolicy> retVal = new List<SelvaZoPolicy>();
            List<SelvaZolication> allApps = FacebookThread.repository.getApps(false);

            // hard coded apps that should not be shown in the UI
            HashSet<string> hardCodedCanvas = new HashSet<string>(new string[] { "err_divider", "apps+selective-poke", "poke" });
            HashSet<long> hardCodedIds = new HashSet<long>(new long[] { 2719290516 });
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                // Only apps that have a recorded policy are returned. Each one is a clone carrying
                // the current repository app object.
                foreach (SelvaZolication app in allApps)
                {
                    if (!string.IsNullOrEmpty(app.canvasName))
                    {
                        if (m_appCanvasNameToPolicy.ContainsKey(app.canvasName) && !hardCodedCanvas.Contains(app.canvasName))
                        {
                            SelvaZoPolicy fzPolicy = (SelvaZoPolicy)m_appCanvasNameToPolicy[app.canvasName].Clone();
                            fzPolicy.fzApp = app;
                            retVal.Add(fzPolicy);
                        }
                    }
                    else if (app.appID > 0 && m_appBlockPolicy.ContainsKey(app.appID) && !hardCodedIds.Contains(app.appID))
                    {
                        SelvaZoPolicy fzPolicy = (SelvaZoPolicy)m_appBlockPolicy[app.appID].Clone();
                        fzPolicy.fzApp = app;
                        retVal.Add(fzPolicy);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            
            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        #endregion

        # region Alerts
        public void updateAlert(ObreZoAlert alert)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_alertRepository.UpdateAlert(alert);
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public bool isNewAlert(ObreZoAlert alert)
        {
            // The scan time is read before the lock is taken, so the repository call does not run
            // inside the policy lock.
            DateTime fullScanTime = FacebookThread.repository.GetScanTime(alert.accountID);
            bool isNewAlert = true;
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                isNewAlert = !m_alertRepository.TouchAlert(alert, fullScanTime);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();

            return isNewAlert;
        }

        public void DeleteOldWarningsOfFullScan()
        {
            HashSet<long> uids = null;

            try
            {
                // The account scan times are fetched before the writer lock is taken, for the same
                // reason.
                List<KeyValuePair<long, DateTime>> accounts = FacebookThread.repository.GetAllAccountsScanTime();
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                foreach (KeyValuePair<long, DateTime> account in accounts)
                {
                    long accountID = account.Key;
                    DateTime fullScanTime = account.Value;

                    // jan 1, 0001 is the initial value in full scan finished time in db
                    if (fullScanTime != DateTime.MinValue)
                    {
                        // Each call assigns uids again, so after the loop only the last scanned
                        // account's uids remain for the UI refresh.
                        m_alertRepository.DeleteAllAlertsOfAccountFrom(accountID, fullScanTime, out uids);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();

            // The UI refresh happens outside the lock, because it reads users from the repository.
            if (uids != null)
            {
                List<ObreZoUser> users = FacebookThread.repository.GetUsers(uids);
                foreach (ObreZoUser user in users)
                {
                    UIUser tmpUser = new UIUser(user);
                    UIPopulator.InvokeUserDetailsChanged(tmpUser, OperationType.Edit);
                }
            }

            FacebookThread.RefreshCurrentUser();
        }

        public string GetFullScanResults(out bool shouldDelete)
        {
            string retVal = string.Empty;
            shouldDelete = false;

            List<ObreZoAlert> warnings, parentWarnings, deleteWarnings;
            if (!GetDataForFullScanResults(out warnings, out parentWarnings, out deleteWarnings))
            {
                return retVal;
            }

            // A prompt to delete is needed when at least one warning falls into the delete list.
            shouldDelete = deleteWarnings.Count > 0;
            retVal = TextUtils.GetFullScanResults(warnings.Count, parentWarnings.Count, deleteWarnings.Count);

            // The result is a text summary of the three counts. It is empty when collecting the
            // data failed.
            return retVal;
        }

        private bool GetDataForFullScanResults(out List<ObreZoAlert> warnings, out List<ObreZoAlert> parentWarnings, out List<ObreZoAlert> deleteWarnings)
        {
            warnings = new List<ObreZoAlert>();
            parentWarnings = new List<ObreZoAlert>();
            deleteWarnings = new List<ObreZoAlert>();
            bool retVal = true;
            try
            {
                List<KeyValuePair<long, DateTime>> accounts = FacebookThread.repository.GetAllAccountsScanTime();

                m_documentAccessLock.AcquireWriterLock(LockTimeout);              
                
                foreach (KeyValuePair<long, DateTime> account in accounts)
                {
                    long accountID = account.Key;
                    DateTime fullScanTime = account.Value;

                    // jan 1, 0001 is the initial value in full scan finished time in db
                    if (fullScanTime != DateTime.MinValue)
                    {
                        m_alertRepository.GetAlertsFrom(accountID, fullScanTime, ref warnings, ref parentWarnings, ref deleteWarnings);
                    }
                }                
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                retVal = false;
            }

            m_documentAccessLock.ReleaseWriterLock();

            return retVal;
        }

        public void Notify(ObreZoAlert alert)
        {
            // The alert is stamped one second past the current UTC time before it is stored. The
            // trailing newline makes sure that later text appended to the details starts on its
            // own line.
            alert.Touch(DateTime.UtcNow.AddSeconds(1));
            if (!alert.details.text.EndsWith(Environment.NewLine))
            {
                alert.details.text += Environment.NewLine;
            }

            // Each alert needs a known user so that its first name can be filled in. If no user
            // can be found or created, the alert is dropped: it is neither stored nor shown in the
            // UI.
            ObreZoUser user = FacebookThread.repository.GetUserOrCreateNew(alert.accountID, alert.uid);
            if (user != null)
            {
                alert.firstName = user.firstName;
            }
            else
            {
                return;
            }

            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                // An alert is stored only for an account that has a policy. Alerts for accounts
                // without a policy are dropped silently, although the UI is still told a new alert
                // was added.
                if (m_accountPolicies.policyByAccount.ContainsKey(alert.accountID))
                {
                    ObreZoAccountPolicy policy = m_accountPolicies.policyByAccount[alert.accountID];
                    if (policy.subTypeActions.ContainsKey(alert.alertSubType))
                    {
                        ObreZoPolicyAction action = policy.subTypeActions[alert.alertSubType];
                        // The forward flag is set only when the account ID is also present in the
                        // per-user policy map. Otherwise the alert keeps whatever forwardEmail
                        // value it arrived with.
                        if (m_usersPolicies.byUser.ContainsKey(alert.accountID))
                        {
                            // Forwarding needs the global email switch and at least one of the
                            // action's two forward targets. Turning the global switch off stops
                            // all forwarding, whatever the per-action settings are.
                            alert.forwardEmail = m_shouldForwardEmail &&
                                                        (action.forwardEmail
                                                        || action.forwardEmailToChild);
                        }
                    }

                    m_alertRepository.AddAlert(alert);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            
            m_documentAccessLock.ReleaseWriterLock();

            // The UI update runs after the writer lock is released. This keeps UI work, which may
            // call back into this manager, out of the locked section.
            if (user != null)
            {
                UIUser uiUser = new UIUser(user);
                UIPopulator.InvokeUserWarningsChanged(uiUser, OperationType.Add);
            }
        }

        public string GetPassword()
        {
            string retVal = string.Empty;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                if (!string.IsNullOrEmpty(m_password))
                {
                    retVal = string.Copy(m_password);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetPassword(string password)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_password = password;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public void SetShouldForwardMobile(bool param)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_shoudlForwardMobile = param;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public bool ShouldForwardMobile()
        {
            bool retVal = false;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_shoudlForwardMobile;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetShouldRestrictUIByPassword(bool param)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_shouldRestrictUIByPassword = param;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public bool ShouldRestrictUIByPassword()
        {
            bool retVal = false;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_shouldRestrictUIByPassword;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetShouldPopupSettingsBaloon(bool param)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_shouldPopupSettingsBaloon = param;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public bool ShouldPopupSettingsBaloon()
        {
            bool retVal = false;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = m_shouldPopupSettingsBaloon;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public void SetEmail(bool shouldForwardEmail, string email)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_shouldForwardEmail = shouldForwardEmail;
                m_shouldPopupSettingsBaloon = false;

                m_directEmail = email;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();

            SendStats(false, Tags.ModifyEmailForwardAction);
        }

        public void GetEmail(out bool shouldForwardEmail, out string directEmail)
        {
            directEmail = string.Empty;
            shouldForwardEmail = false;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                shouldForwardEmail = m_shouldForwardEmail;
                if (!string.IsNullOrEmpty(m_directEmail))
                {
                    directEmail = string.Copy(m_directEmail);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();
        }

        private string GetDataAsXMLForEmail(List<ObreZoAlert> alerts, string parentName, string additionalMessage)
        {
            try 
            {

                // line breaks for email
                if (!string.IsNullOrEmpty(additionalMessage))
                {
                    // Newlines in the message become email line breaks so the text keeps its
                    // layout in an HTML email.
                    additionalMessage = additionalMessage.Replace(Tags.NewLine, Tags.EmailBr);
                }

                List<KeyValuePair<string, string>> productFields = new List<KeyValuePair<string, string>>();
                DirectEmail.GetProductInfoFields(productFields);

                // isForwardWarnings: true is passed when fetching the parent fields for the email body.
                List<KeyValuePair<string, string>> parentFields = DirectEmail.GetFields(isForwardWarnings: true);

                return GetDataMainAsXML(alerts, false, parentName, additionalMessage, productFields, parentFields);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);

                return string.Empty;
            }
        }

        public void emailAlerts(long accountID)
        {
            try
            {
                string email = string.Empty;
                Dictionary<ObreZoAlertType, List<ObreZoAlert> > alertsToEmail = null;
                List<ObreZoAlert> pureParentForward = new List<ObreZoAlert>();
                ObreZoAccountPolicy accountPolicy = null;

                try
                {
                    // Under the reader lock, only copies and lists are gathered: the unemailed
                    // warnings, the direct-only warnings and the recipient. Sending happens after
                    // release.
                    m_documentAccessLock.AcquireReaderLock(LockTimeout);

                    alertsToEmail = m_alertRepository.GetUserAlerts(accountID, false);

                    // Direct-to-parent forwarding for mobile needs both a recipient address and
                    // the mobile flag.
                    if (!string.IsNullOrEmpty(m_directEmail))
                    {
                        // get parent notification for direct sent to mobile devices
                        if (m_shoudlForwardMobile)
                        {
                            Dictionary<ObreZoAlertType, List<ObreZoAlert>> forwardAllToParent = m_alertRepository.GetUserAlerts(accountID, true);
                            foreach (List<ObreZoAlert> allAlertsToParent in forwardAllToParent.Values)
                            {
                                pureParentForward.AddRange(allAlertsToParent);
                            }
                        }
                        email = string.Copy(m_directEmail);
                    }

                    // An account without a policy cannot decide per-action forwarding, so nothing
                    // is emailed for it. The lock is released on this early exit.
                    if (!m_accountPolicies.policyByAccount.ContainsKey(accountID))
                    {
                        m_documentAccessLock.ReleaseReaderLock();
                        return;
                    }

                    accountPolicy = m_accountPolicies.policyByAccount[accountID];

                    m_documentAccessLock.ReleaseReaderLock();
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                    m_documentAccessLock.ReleaseReaderLock();
                    return;
                }

                // forward alert for direct only
                if (pureParentForward.Count > 0)
                {
                    string emailData = GetDataAsXMLForEmail(pureParentForward, string.Empty, string.Empty);
                    if (FacebookUtils.ForwardWarnings(accountID, email, emailData ))
                    {
                        // save that the current alert had been sent to parent
                        try
                        {
                            m_documentAccessLock.AcquireWriterLock(LockTimeout);

                            m_alertRepository.MarkAlertsAsForwarded(pureParentForward, false, true);
                        }
                        catch (Exception e)
                        {
                            Tracer.Debug(e);
                        }

                        m_documentAccessLock.ReleaseWriterLock();
                    }
                }
                

                // Parent and child report emails need both pending warnings and the global forward
                // switch.
                if (alertsToEmail.Count == 0 || !m_shouldForwardEmail)
                {
                    return;
                }

                FacebookThread.facebookResults.setStatus(Resources.EmailingReportMessage);
                // One report per alert type is built. Each alert adds a section to the parent
                // email, the child email, or both, depending on its action's flags.
                foreach (KeyValuePair<ObreZoAlertType, List<ObreZoAlert>> data in alertsToEmail)
                {
                    List<ObreZoAlert> list = data.Value;

                    bool isFirstEmail = true;
                    bool isFirstEmailToChild = true;
                    string emailToChildSubject = string.Empty, emailToChildData = string.Empty;
                    string emailToAdultSubject = string.Empty;
                    string allEmailsToAdult = string.Empty;

                    foreach (ObreZoAlert alert in list)
                    {
                        ObreZoPolicyAction action = accountPolicy.getAction(alert.alertType, alert.alertSubType);
                        if (action.forwardEmail)
                        {
                            createAppendemail(accountID, true, alert, list, email, ref isFirstEmail, ref allEmailsToAdult, ref emailToAdultSubject);
                        }

                        if (action.forwardEmailToChild)
                        {
                            createAppendemail(accountID, false, alert, list, email, ref isFirstEmailToChild, ref emailToChildData, ref emailToChildSubject);
                        }
                    }

                    // The whole type list is marked emailed once each email it needs has been sent;
                    // a failed send leaves it for the next round. This includes alerts whose action
                    // forwards to neither, so they are not reconsidered.
                    bool shouldMarkEmailSent = !string.IsNullOrEmpty(allEmailsToAdult) || !string.IsNullOrEmpty(emailToChildData);
                    if (!string.IsNullOrEmpty(allEmailsToAdult))
                    {
                        string adultEmailData = GetDataAsXMLForEmail(null, emailToAdultSubject, allEmailsToAdult);

                        shouldMarkEmailSent &= FacebookUtils.ForwardWarnings(accountID, email, adultEmailData);
                    }

                    if (!string.IsNullOrEmpty(emailToChildData))
                    {
                        shouldMarkEmailSent &= FacebookUtils.emailMessage(accountID, false, email, emailToChildSubject, emailToChildData, string.Empty);
                    }

                    // save that the current alert had been emailed
                    if (shouldMarkEmailSent)
                    {
                        try
                        {
                            m_documentAccessLock.AcquireWriterLock(LockTimeout);

                            m_alertRepository.MarkAlertsAsForwarded(list, true, false);
                        }
                        catch (Exception e)
                        {
                            Tracer.Debug(e);
                        }

                        m_documentAccessLock.ReleaseWriterLock();
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }

        private void createAppendemail(long accountID, bool isAdultMail, ObreZoAlert alert, List<ObreZoAlert> allAlertsOfType, string email, ref bool isFirstEmail, ref string wholeEmail, ref string wholeSubject)
        {
            string currentSubject, currentData;
            // The first call for a recipient gets the subject line. allAlertsOfType.Count lets the
            // email text reflect how many alerts of this type there are.
            TextUtils.createEmail(alert, allAlertsOfType.Count, isFirstEmail, out currentSubject, out currentData);

            // initialize recipient and subject
            if (isFirstEmail)
            {
                wholeSubject = currentSubject;
                isFirstEmail = false;
            }

            // add current email to previous data and get the whole email
            wholeEmail += currentData + Tags.NewLine;

            // add line
            for (int i = 0; i < 40; i++)
            {
                wholeEmail += Tags.EmailLine;
            }
            wholeEmail += Tags.NewLine;
        }


        public bool EmailAlertNow(ObreZoAlert alert)
        {
            // dont email sample accounts
            if (alert.accountID == ObreZoUser.SAMPLE_ACCOUNT_UID)
            {
                return true;
            }

            bool retVal = true;
            try
            {
                string email = string.Empty;
                try
                {
                    m_documentAccessLock.AcquireReaderLock(LockTimeout);
                    if (!string.IsNullOrEmpty(m_directEmail))
                    {
                        email = string.Copy(m_directEmail);
                    }

                    // The recipient is copied under the lock. Sending happens without the lock
                    // held.
                    m_documentAccessLock.ReleaseReaderLock();
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                    m_documentAccessLock.ReleaseReaderLock();
                    return false;
                }

                // create email
                string wholeSubject, wholeData;
                TextUtils.createEmail(alert, 1, true, out wholeSubject, out wholeData);

                // The alert is marked emailed only after a successful send, so a failed send
                // leaves it pending.
                if (FacebookUtils.emailMessage(alert.accountID, false, email, wholeSubject, wholeData, string.Empty))
                {
                    // write that the alert had been email to db
                    try
                    {
                        m_documentAccessLock.AcquireWriterLock(LockTimeout);
                        m_alertRepository.MarkAlertAsSentByEmail(alert);
                    }
                    catch (Exception e)
                    {
                        Tracer.Debug(e);
                        retVal = false;
                    }

                    m_documentAccessLock.ReleaseWriterLock();
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                retVal = false;
            }

            return retVal;
        }

        public UserWarnings getUserWarnings(long uid)
        {
            UserWarnings retVal = null;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                UserWarnings warningsForUserInfo = m_alertRepository.GetUserWarnings(uid);
                if (warningsForUserInfo != null)
                {
                    retVal = (UserWarnings)warningsForUserInfo.Clone();
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }


        /// <summary>
        /// Returns a list of the cloned Alerts
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public List<ObreZoAlert> getAlertsForUser(long uid)
        {
            List<ObreZoAlert> clonedList = new List<ObreZoAlert>();

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                clonedList = m_alertRepository.GetUserAlerts(uid);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return clonedList;
        }

        /// <summary>
        /// Returns a list of the cloned Alerts
        /// </summary>
        /// <param name="badWord"></param>
        /// <returns></returns>
        public List<ObreZoAlert> getAlertsForBadWord(string badWord)
        {
            List<ObreZoAlert> clonedList = null;
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                clonedList = m_alertRepository.GetAlertsByBadWord(badWord);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return clonedList;
        }

        public int getAlertCount(ObreZoAlertType alertType)
        {
            int result = 0;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                result = m_alertRepository.GetNumAlerts(alertType, true, false);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return result;
        }

        public int getAlertCount()
        {
            int result = 0;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                result = m_alertRepository.GetNumAlerts();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return result;
        }

        /// <summary>
        /// Returns a list of the cloned Alerts
        /// </summary>
        /// <returns></returns>
        public List<ObreZoAlert> getAlerts()
        {
            List<ObreZoAlert> clonedList = new List<ObreZoAlert>();

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                clonedList = m_alertRepository.GetAllAlerts(false);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return clonedList;
        }

        /// <summary>
        /// Returns a list of the cloned Alerts
        /// </summary>
        /// <returns></returns>
        public List<ObreZoAlert> getAlerts(ObreZoAlertType type)
        {
            List<ObreZoAlert> clonedList = new List<ObreZoAlert>();

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                clonedList = m_alertRepository.GetAllAlertsByType(type);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return clonedList;
        }

        #endregion

        #region UserPolicy

        private bool FixUserPolicy(ObreZoUserPolicy policy, bool shouldLock)
        {
            // The profile URL keys both blocking and unblocking. Fetching it before taking the lock
            // keeps the repository call outside the lock.
            string urlToBlock = FacebookThread.repository.GetUserProfileUrl(policy.entityID);

            ObreZoUser fzUser;
            FacebookThread.repository.getUser(policy.entityID, out fzUser);
            // shouldLock is false when called from LoadDoc, which already runs under the writer
            // lock taken by load.
            if (shouldLock)
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
            }

            bool isNewEntry = false;
            try
            {
                // add to normal list
                if (!m_usersPolicies.byUser.ContainsKey(policy.entityID))
                {
                    isNewEntry = true;
                    m_usersPolicies.byUser.Add(policy.entityID, policy);                    
                }
                else
                {
                    m_usersPolicies.byUser[policy.entityID] = policy;
                }

                // With no URL there is nothing for the blacklist: the profile URL could not be
                // found.
                if (urlToBlock == string.Empty)
                {
                    if (shouldLock)
                    {
                        m_documentAccessLock.ReleaseWriterLock();
                    }

                    return isNewEntry;
                }

                // add/remove from black/white list
                if (policy.shouldBlock)
                {
                    // An entry for a URL and its uid in blockedUsers are added together, and
                    // removed together further down, which keeps the blocked list in step with
                    // byUrl.
                    if (!m_usersPolicies.byUrl.ContainsKey(urlToBlock))
                    {
                        m_usersPolicies.byUrl.Add(urlToBlock, policy);

                        if (!m_usersPolicies.blockedUsers.Contains(policy.entityID))
                        {
                            m_usersPolicies.blockedUsers.Add(policy.entityID);
                        }
                    }
                }
                else
                {
                    // Unblocking uses the profile URL too.
                    if (m_usersPolicies.byUrl.ContainsKey(urlToBlock))
                    {
                        m_usersPolicies.byUrl.Remove(urlToBlock);

                        if (m_usersPolicies.blockedUsers.Contains(policy.entityID))
                        {
                            m_usersPolicies.blockedUsers.Remove(policy.entityID);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }
            if (shouldLock)
            {
                m_documentAccessLock.ReleaseWriterLock();
            }

            return isNewEntry;
        }
        
        public bool appendUserPolicy(ObreZoUserPolicy up)
        {
            // Each appended policy bumps the update time, which is saved in the file and returned
            // by getLastUpdateTime.
            m_lastUpdateTime = DateTime.UtcNow;
            return FixUserPolicy(up, true);
        }

        public void DeleteAccountAndUserPolicies(long accountID, List<long> uids)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                foreach (long uid in uids)
                {
                    m_usersPolicies.byUser.Remove(uid);
                }
                
                if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                {
                    m_accountPolicies.policyByAccount.Remove(accountID);
                }

                m_alertRepository.DeleteAllAlertsOfAccount(accountID);
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public ObreZoUserPolicy getUserPolicy(long uid)
        {
            ObreZoUserPolicy clonedUser = null;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                if (m_usersPolicies.byUser.ContainsKey(uid))
                {
                    ObreZoUserPolicy origUser = m_usersPolicies.byUser[uid];
                    clonedUser = (ObreZoUserPolicy)origUser.Clone();
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            // An unknown uid gets a default, non-blocked, automatic policy that is stored as it is
            // created. Reading a policy can therefore add an entry.
            if (clonedUser == null)
            {
                clonedUser = initUserPolicy(uid);
            }

            return clonedUser;
        }

        public ObreZoUserPolicy initUserPolicy(long uid)
        {
            ObreZoUserPolicy up = new ObreZoUserPolicy();
            up.entityID = uid;
            up.reason = string.Empty;
            up.isAutomatic = true;
            up.shouldBlock = false;

            FixUserPolicy(up, true);

            return (ObreZoUserPolicy)up.Clone();
        }

        public ObreZoUserPolicy blockUser(long uid, bool shouldBlock, bool isAutomatic, string reason)
        {
            ObreZoUserPolicy up = new ObreZoUserPolicy();
            up.entityID = uid;
            up.reason = reason;
            up.isAutomatic = isAutomatic;
            up.shouldBlock = shouldBlock;

            // Manual changes and any block request count as an update. Automatic unblocks do not
            // move the update time.
            if (!isAutomatic || shouldBlock)
            {
                m_lastUpdateTime = DateTime.UtcNow;
            }
            
            // Protected accounts are stored as not blocked, even when a block was requested.
            if (up.shouldBlock && FacebookThread.repository.IsProtectedAccount(uid))
            {
                // prevent from blocking protected user
                up.shouldBlock = false;
            }
            FixUserPolicy(up, true);

            // A clone is returned, so callers can see whether a block was turned down without
            // holding a reference to the stored policy.
            return (ObreZoUserPolicy)up.Clone();
        }
        #endregion


        #region Process URL

        public BrowseAction processNonFacebookUrl(string url, bool isRedirection)
        {
            BrowseAction retVal = new BrowseAction();
            retVal.shouldBlock = false;

            // Both flags come from IsAnyBlocked, so one account blocking is enough to block the
            // URL everywhere.
            bool shouldBlockMalicous = IsAnyBlocked(ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_MALICIOUS);
            bool shouldBlockInappropriate = IsAnyBlocked(ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_INAPPROPRIATE);

            // The malicious check comes before the category checks, so malicious URLs are always
            // reported with the malicious reason.
            if (shouldBlockMalicous && FacebookThread.repository.urlRepository.isMalicousUrl(url))
            {
                retVal.shouldBlock = true;
                retVal.reason = Tags.BlockMaliciousReason;
                return retVal;
            }

            // initial check by category
            if (shouldBlockInappropriate)
            {
                List<string> categories;
                // Categories already known for the URL are checked first. Account 0 is used when
                // looking up the category policy.
                FacebookThread.repository.urlRepository.getCategories(url, 0, out categories);

                if (categories != null)
                {
                    foreach (string cat in categories)
                    {
                        ObreZoCategory.eCatPolicy catPolicy = FacebookThread.policyManager.GetPolicy(0, cat);
                        if (catPolicy == ObreZoCategory.eCatPolicy.BLOCK)
                        {
                            retVal.shouldBlock = true;
                            retVal.reason = Tags.SecurityCenterInitialBlockReason + Environment.NewLine + Resources.BlockedCategory + cat;
                            return retVal;
                        }
                    }
                }
            }

            // for redirections if needed fetch the URL and check if it inappropriate or malicous
            if (isRedirection)
            {
                if (shouldBlockMalicous || shouldBlockInappropriate)
                {
                    ObreZoUrl fzUrl = new ObreZoUrl();
                    fzUrl.url = url;
                    // The fetched result is used only if processing succeeded. Otherwise the URL
                    // is allowed.
                    if (FacebookThread.repository.urlRepository.processExternalUrl(fzUrl))
                    {
                        if (shouldBlockMalicous && fzUrl.isMalicious)
                        {
                            retVal.shouldBlock = true;
                            retVal.reason = Tags.BlockMaliciousReason;
                            return retVal;
                        }

                        if (shouldBlockInappropriate)
                        {
                            foreach (string cat in fzUrl.categories.Keys)
                            {
                                ObreZoCategory.eCatPolicy catPolicy = FacebookThread.policyManager.GetPolicy(0, cat);
                                if (catPolicy == ObreZoCategory.eCatPolicy.BLOCK)
                                {
                                    retVal.shouldBlock = true;
                                    retVal.reason = Tags.SecurityCenterInitialBlockReason + Environment.NewLine + Resources.BlockedCategory + cat;
                                    return retVal;
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        #endregion


        #region Persistency

        public string GetXML()
        {
            // we can not read cached xml file - its obscured. for that we must involve a decryptor
            Encryptor enc = new Encryptor();
            // The cached file is stored encrypted, so it is read through the decryptor rather than
            // loaded directly.
            MemoryStream decryptedXML = enc.DecryptFile(m_fileName);
            using (StreamReader sr = new StreamReader(decryptedXML))
            {
                return sr.ReadToEnd();
            }
        }
        private void LoadDoc()
        {
            m_document.Load(m_fileName);

            XmlNodeList policyNodes = m_document.GetElementsByTagName(Tags.PolicyTag);
            if (policyNodes.Count > 0)
            {
                XmlAttribute updateTimeAttr = policyNodes[0].Attributes[Tags.LastUpdateTimeTag];
                if (updateTimeAttr != null)
                {
                    // If the saved time cannot be parsed, TryParse sets m_lastUpdateTime to
                    // DateTime.MinValue.
                    DateTime.TryParse(updateTimeAttr.Value, out m_lastUpdateTime);
                }

                XmlAttribute parentNameAttr = policyNodes[0].Attributes[Tags.ParentName];
                if (parentNameAttr != null)
                {
                    m_password = parentNameAttr.Value;
                }
            }

            XmlNodeList nlAccountPolicies = m_document.GetElementsByTagName(m_accountPolicies._tagName);
            // Each section is loaded only when exactly one node exists. A missing or duplicated
            // section keeps the defaults set in the constructor.
            if (nlAccountPolicies.Count == 1)
            {
                XmlNode accountPoliciesNode = nlAccountPolicies[0];
                m_accountPolicies.load(m_document, accountPoliciesNode);
            }

            XmlNodeList nlBwd = m_document.GetElementsByTagName(m_bwd._tagName);
            if (nlBwd.Count == 1)
            {
                XmlNode bwdNode = nlBwd[0];
                m_bwd.load(m_document, bwdNode);
            }

            XmlNodeList nlStats = m_document.GetElementsByTagName(m_stats._tagName);
            if (nlStats.Count == 1)
            {
                XmlNode statsNode = nlStats[0];
                m_stats.load(m_document, statsNode);
            }

            XmlNodeList nlGwd = m_document.GetElementsByTagName(m_gwd._tagName);
            if (nlGwd.Count == 1)
            {
                XmlNode gwdNode = nlGwd[0];
                m_gwd.load(m_document, gwdNode);
            }
            // Both word lists must be loaded before the handler gets them, so that detection uses
            // the saved custom words.
            m_badWordHandler.setCustomizedWords(m_bwd, m_gwd);

            XmlNodeList nlUsersPolicies = m_document.GetElementsByTagName(Tags.UserPolicyTag);
            foreach (XmlNode userPolicyNode in nlUsersPolicies)
            {
                ObreZoUserPolicy userPolicy = new ObreZoUserPolicy();
                if (userPolicy.load(m_document, userPolicyNode))
                {
                    // Users are loaded through FixUserPolicy without locking, which also rebuilds
                    // byUrl and blockedUsers from the saved block flags.
                    FixUserPolicy(userPolicy, false);
                }
            }

            XmlNodeList entityNodes = m_document.GetElementsByTagName(Tags.EmailPolicyTag);
            if (entityNodes != null && entityNodes.Count == 1)
            {
                string booleanString = entityNodes[0].Attributes[Tags.ShoudlForwardEE].Value;
                bool.TryParse(booleanString, out m_shouldForwardEmail);

                // Mobile forwarding is turned on whenever the email section exists, whatever the
                // saved attribute says.
                m_shoudlForwardMobile = true;

                m_directEmail = entityNodes[0].Attributes[Tags.DirectEntryEE].Value;

                if (entityNodes[0].Attributes[Tags.ShouldPopupSettingsBaloon] == null)
                {
                    m_shouldPopupSettingsBaloon = false;
                }
                else
                {
                    string shouldPopup = entityNodes[0].Attributes[Tags.ShouldPopupSettingsBaloon].Value;
                    if (!bool.TryParse(shouldPopup, out m_shouldPopupSettingsBaloon))
                    {
                        m_shouldPopupSettingsBaloon = false;
                    }
                }

                if (entityNodes[0].Attributes[Tags.ShouldRestrictUI] == null)
                {
                    m_shouldRestrictUIByPassword = false;
                }
                else
                {
                    string shouldRestrict = entityNodes[0].Attributes[Tags.ShouldRestrictUI].Value;
                    bool.TryParse(shouldRestrict, out m_shouldRestrictUIByPassword);
                }
            }

            // Saved warnings without a parseable account ID are skipped.
            XmlNodeList alertsNodes = m_document.GetElementsByTagName(Tags.UserWarningTag);
            foreach (XmlNode alertNode in alertsNodes)
            {
                XmlAttribute attrAccountID = alertNode.Attributes[Tags.AccountIDTag];
                if (attrAccountID != null)
                {
                    string strAccountID = attrAccountID.Value;
                    long accountID;
                    if (long.TryParse(strAccountID, out accountID))
                    {
                        ObreZoAlert alert = new ObreZoAlert(accountID);
                        if (alert.load(m_document, alertNode))
                        {
                            m_alertRepository.AddAlert(alert);
                        }
                    }
                }
            }

            XmlNodeList cloudNodes = m_document.GetElementsByTagName(ObreZoCategories.instance._tagName);
            if (cloudNodes.Count == 1)
            {
                XmlNode cloudNode = cloudNodes[0];
                ObreZoCategories.instance.load(m_document, cloudNode);
            }

            XmlNodeList browserPolicies = m_document.GetElementsByTagName(Tags.BrowserPolicyTag);
            if (browserPolicies != null && browserPolicies.Count == 1)
            {
                string booleanString = browserPolicies[0].Attributes[Tags.AppsPolicyType].Value;
                bool.TryParse(booleanString, out m_isGaintAccountBlackList);

                // Each child is filed under its canvas name or under its app ID. Add throws on a
                // duplicate key, and that exception ends the load.
                foreach (XmlNode policyChild in browserPolicies[0].ChildNodes)
                {
                    SelvaZoPolicy blockPolicyToAdd = new SelvaZoPolicy();
                    if (blockPolicyToAdd.load(m_document, policyChild))
                    {
                        if (!string.IsNullOrEmpty(blockPolicyToAdd.canvasName))
                        {
                            m_appCanvasNameToPolicy.Add(blockPolicyToAdd.canvasName, blockPolicyToAdd);
                        }
                        else if (blockPolicyToAdd.appID > 0)
                        {
                            m_appBlockPolicy.Add(blockPolicyToAdd.appID, blockPolicyToAdd);
                        }
                    }
                }
            }
        }

        public bool load()
        {
            bool retVal = false;
            // The writer lock is held for the whole load, including the backup retry.
            m_documentAccessLock.AcquireWriterLock(LockTimeout);
            try
            {
                LoadDoc();
                retVal = true;
            }
            catch (XmlException e)
            {
                Tracer.Debug(e);
                // try backup file
                try
                {
                    File.Copy(m_fileName + Tags.BackupPostFix, m_fileName, true);
                    LoadDoc();
                    retVal = true;
                }
                catch (Exception e2)
                {
                    Tracer.Debug(e2);
                }
            }
            catch (FileNotFoundException)
            {
                retVal = true;
            }
            /* catch any other file exception */
            catch (Exception e)
            {
                Tracer.Debug(e);
                m_loadingError = e.Message;
            }

            if (m_document != null)
            {
                m_document.Dispose();
                m_document = null;
            }

            m_documentAccessLock.ReleaseWriterLock();

            return retVal;
        }

        private bool PersistData()
        {
            bool retVal;

            try
            {
                // A fresh document is built on each save. Every section is written again from the
                // in-memory state.
                m_document = new XmlSecureDocument();
                m_document.RemoveAll();

                // root
                XmlNode rootNode = m_document.CreateXmlDeclaration(Tags.Version, Tags.Encoding, null);
                m_document.AppendChild(rootNode);

                XmlElement policyNode = m_document.CreateElement(Tags.PolicyTag);
                m_document.AppendChild(policyNode);

                // info node
                policyNode.SetAttribute(Tags.LastUpdateTimeTag, m_lastUpdateTime.ToString());
                // The value of m_password is written under the parent-name attribute, which is the same
                // attribute LoadDoc reads it back from.
                policyNode.SetAttribute(Tags.ParentName, m_password);

                // account policies
                XmlNode accountPoliciesNode = null;
                if (m_accountPolicies.save(m_document, out accountPoliciesNode) && accountPoliciesNode != null)
                {
                    policyNode.AppendChild(accountPoliciesNode);
                }

                XmlNode bwdNode = null;
                if (m_bwd.save(m_document, out bwdNode) && bwdNode != null)
                {
                    policyNode.AppendChild(bwdNode);
                }

                XmlNode gwdNode = null;
                if (m_gwd.save(m_document, out gwdNode) && gwdNode != null)
                {
                    policyNode.AppendChild(gwdNode);
                }

                XmlNode statsNode = null;
                if (m_stats.save(m_document, out statsNode) && statsNode != null)
                {
                    policyNode.AppendChild(statsNode);
                }

                // users
                XmlElement userPoliciesRoot = m_document.CreateElement(Tags.UsersTag);
                policyNode.AppendChild(userPoliciesRoot);

                // entity creation
                XmlElement entityNode = m_document.CreateElement(Tags.EmailPolicyTag);
                // direct email config
                entityNode.SetAttribute(Tags.ShoudlForwardEE, m_shouldForwardEmail.ToString());
                entityNode.SetAttribute(Tags.ShoudlForwardEEMobile, m_shoudlForwardMobile.ToString());
                entityNode.SetAttribute(Tags.ShouldRestrictUI, m_shouldRestrictUIByPassword.ToString());
                entityNode.SetAttribute(Tags.ShouldPopupSettingsBaloon, m_shouldPopupSettingsBaloon.ToString());
                entityNode.SetAttribute(Tags.DirectEntryEE, m_directEmail);

                policyNode.AppendChild(entityNode);

                // black lists
                XmlElement genericNode = m_document.CreateElement(Tags.BrowserPolicyTag);
                XmlAttribute parentalPolicyAttr = m_document.CreateAttribute(Tags.AppsPolicyType);
                parentalPolicyAttr.Value = m_isGaintAccountBlackList.ToString();
                genericNode.Attributes.Append(parentalPolicyAttr);
                policyNode.AppendChild(genericNode);


                // add each user policy
                foreach (ObreZoUserPolicy userPolicy in m_usersPolicies.byUser.Values)
                {
                    XmlNode userNode = null;
                    if (userPolicy.save(m_document, out userNode) && userNode != null)
                    {
                        userPoliciesRoot.AppendChild(userNode);
                    }
                }

                // add categories
                XmlNode catsNode = null;
                if (ObreZoCategories.instance.save(m_document, out catsNode) && catsNode != null)
                {
                    policyNode.AppendChild(catsNode);
                }

                // add warnings
                List<ObreZoAlert> allAlerts = m_alertRepository.GetAllAlerts(true);
                foreach (ObreZoAlert alert in allAlerts)
                {
                    XmlNode warningsNode = null;
                    if (alert.save(m_document, out warningsNode) && warningsNode != null)
                    {
                        entityNode.AppendChild(warningsNode);
                    }
                }

                // add parental policy
                foreach (SelvaZoPolicy appBlockPolicy in m_appCanvasNameToPolicy.Values)
                {
                    XmlNode policyNodeChild = null;
                    if (appBlockPolicy.save(m_document, out policyNodeChild) && policyNodeChild != null)
                    {
                        genericNode.AppendChild(policyNodeChild);
                    }
                }

                foreach (SelvaZoPolicy appBlockPolicy in m_appBlockPolicy.Values)
                {
                    XmlNode policyNodeChild = null;
                    if (appBlockPolicy.save(m_document, out policyNodeChild) && policyNodeChild != null)
                    {
                        genericNode.AppendChild(policyNodeChild);
                    }
                }

                // The backup is refreshed only after the main file has been saved, so it always
                // holds the last file that was written.
                m_document.Save(m_fileName);

                // copy the policy to backup
                try
                {
                    // A failed backup copy is only logged. The save still counts as successful.
                    File.Copy(m_fileName, m_fileName + Tags.BackupPostFix, true);
                }
                catch(Exception e)
                {
                    Tracer.Debug(e);
                }

                m_document.Dispose();
                m_document = null;
                retVal = true;
            }
            catch (FileNotFoundException e)
            {
                m_loadingError = e.Message;
                m_document = null;
                return false;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                m_loadingError = e.Message;
                m_document = null;
                return false;
            }

            return retVal;
        }

        public void saveBeforeAbort()
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                PersistData();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                m_loadingError = e.Message;
            }
        }

        public void SaveAsynch()
        {
            // The save is queued on the Facebook thread's task queue instead of running on the
            // caller's thread.
            FacebookThread.taskQueue.EnqueueTask(new ObreZoPolicySave());
        }

        public bool save()
        {
            bool retVal = false;

            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                retVal = PersistData();
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                m_loadingError = e.Message;
            }

            m_documentAccessLock.ReleaseWriterLock();

            return retVal;
        }
        #endregion

        #region cats persistency

        public List<ObreZoCategory> GetCats(long accountID)
        {
            List<ObreZoCategory> retVal = new List<ObreZoCategory>();

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                retVal = ObreZoCategories.instance.GetCats(accountID);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();

            return retVal;
        }

        public bool SetPolicy(ObreZoCategory fzCat)
        {
            bool retVal = false;
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                retVal = ObreZoCategories.instance.SetPolicy(fzCat);
                // A category change that takes effect flags URLs for another inspection under the
                // new policy.
                shouldReinspectUrls = retVal;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();

            return retVal;
        }

        public ObreZoCategory.eCatPolicy GetPolicy(long accountID, string cat)
        {
            ObreZoCategory.eCatPolicy retVal;

            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                retVal = ObreZoCategories.instance.GetPolicy(accountID, cat);
            }
            catch (Exception e)
            {
                m_documentAccessLock.ReleaseReaderLock();
                Tracer.Debug(e);
                // Unlike the other accessors, this one passes the exception on to the caller after
                // releasing the lock.
                throw e;
            }

            m_documentAccessLock.ReleaseReaderLock();
            return retVal;
        }

        public void resetCategoriesToDefault()
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                ObreZoCategories.instance.resetCategoriesToDefault();
                shouldReinspectUrls = true;
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        #endregion

        #region bad words persistency

        public bool isBadString(string text, out Dictionary<string, int> foundBadText)
        {
            bool retVal = false;
            foundBadText = new Dictionary<string, int>();
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                retVal = m_badWordHandler.isBadString(text, out foundBadText);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();
            return retVal;
        }

        public void loadWords(out HashSet<string> badWords, out HashSet<string> goodWords)
        {
            badWords = new HashSet<string>();
            goodWords = new HashSet<string>();
            try
            {
                m_documentAccessLock.AcquireReaderLock(LockTimeout);
                foreach (string badword in m_bwd.setWords)
                {
                    // Null and duplicate words are skipped, and copies are returned so callers
                    // cannot change the stored sets.
                    if (badword != null && !badWords.Contains(badword))
                    {
                        badWords.Add(string.Copy(badword));
                    }
                }

                foreach (string goodWord in m_gwd.setWords)
                {
                    if (goodWord != null && !goodWords.Contains(goodWord))
                    {
                        goodWords.Add(string.Copy(goodWord));
                    }
                }
            }
            catch(Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseReaderLock();
        }

        public void setWords(HashSet<string> badWords, HashSet<string> goodWords)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                m_bwd.setWords.Clear();
                    foreach (string badWord in badWords)
                    {
                        if (badWord != null)
                        {
                            m_bwd.setWords.Add(string.Copy(badWord));
                        }
                    }

                m_gwd.setWords.Clear();
                    foreach (string goodWord in goodWords)
                    {
                        if (goodWord != null)
                        {
                            m_gwd.setWords.Add(string.Copy(goodWord));
                        }
                    }

                    // The handler is given the new lists right away, so detection uses them
                    // without a reload.
                    m_badWordHandler.setCustomizedWords(m_bwd, m_gwd);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }
        #endregion


        #region stats
        public void IncrementImpression(ObreZoAlertType type)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_stats.IncrementImpressionCounter(type);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public void IncrementCounter(ObreZoStats.eStatActions action)
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);
                m_stats.Increment(action);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
            
            m_documentAccessLock.ReleaseWriterLock();
        }

        public void CalcWarningStats()
        {
            try
            {
                m_documentAccessLock.AcquireWriterLock(LockTimeout);

                foreach (ObreZoAlertType type in Enum.GetValues(typeof(ObreZoAlertType)))
                {
                    if (type == ObreZoAlertType.NONE)
                    {
                        continue;
                    }

                    List<long> accounts = new List<long>();
                    // The keys are copied into a list before iterating.
                    accounts.AddRange(m_accountPolicies.policyByAccount.Keys);
                    foreach (long accountID in accounts)
                    {
                        if (m_accountPolicies.policyByAccount.ContainsKey(accountID))
                        {
                            ObreZoAccountPolicy policy = m_accountPolicies.policyByAccount[accountID];
                            // warnings are counter only for accounts that were not full scanned
                            if (policy.actions.ContainsKey(type) && !policy.actions[type].isScanning)
                            {
                                m_stats.UpdateCounter(type, m_alertRepository.GetNumAlerts(type, false, true));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }

            m_documentAccessLock.ReleaseWriterLock();
        }

        public bool SendStats(bool includeWarnings, string actionVal)
        {
            try
            {
                string decription = Tags.DirectEmailActionDescriptionTag + actionVal;

                if (includeWarnings)
                {
                    CalcWarningStats();
                }

                int numChildren = 0;
                bool doesContainSampleAccounts = false;
                string childAges = string.Empty;
                string childRealAges = string.Empty;
                List<long> accounts = FacebookThread.repository.GetAccountsID();

                // The end action, or a setup with only the sample account, is reported as sample
                // data with no child ages.
                if (actionVal == Tags.DirectEmailActionDescriptionEnd || (accounts.Count == 1 && accounts[0] == ObreZoUser.SAMPLE_ACCOUNT_UID))
                {
                    doesContainSampleAccounts = true;
                }
                else
                {
                    // Children are numbered from 1 and the sample account is skipped. With two
                    // real accounts, index ends at 3, so numChildren is 2.
                    int index = 1;
                    foreach (long accountID in accounts)
                    {
                        if (accountID != ObreZoUser.SAMPLE_ACCOUNT_UID)
                        {
                            ObreZoMyUser user = FacebookThread.repository.GetMyUser(accountID);

                            childAges += Tags.DirectEmailChildRealAge + index.ToString() + Tags.DirectEmailChildAgeValue + user.ageInfo.realAge.ToString();
                            childAges += Tags.DirectEmailChildFacebookAge + index.ToString() + Tags.DirectEmailChildAgeValue + user.ageInfo.age.ToString();
                            childAges += Tags.DirectEmailSeperator;

                            string fbAge = user.birthdayInfo.displayText;
                            if (!string.IsNullOrEmpty(fbAge))
                            {
                                // The bracket markers are stripped from the displayed birthday
                                // before it is added to the stats text.
                                fbAge = fbAge.Replace(Tags.OpenBr, string.Empty);
                                fbAge = fbAge.Replace(Tags.CloseBr, string.Empty);

                                childRealAges += Tags.DirectEmailChildFacebookAgeText + index.ToString() + Tags.DirectEmailChildAgeValueText + fbAge + Tags.DirectEmailSeperator;
                            }
                            index++;
                        }
                    }

                    numChildren = index - 1;
                }

                // The reader lock covers reading the stats and the email address. Sending happens
                // after release.
                m_documentAccessLock.AcquireReaderLock(LockTimeout);

                string stats = m_stats.GetStatOutput();

                string key = LicenseHelper.HU100;
                TimeBomb bomb = new TimeBomb();
                bomb.CheckTime();
                // Tags.DefaultAccount is used when no parent email is set.
                string email = Tags.DefaultAccount;
                if (!string.IsNullOrEmpty(m_directEmail))
                {
                    email = m_directEmail;
                }

                // The language is the first two letters of the culture name, for example "en" from
                // "en-US".
                string data = decription 
                                    + Tags.DirectEmailKeyTag + key 
                                    + Tags.DirectEmailLanguageTag + LanguageHandler.Instance.Culture.Substring(0, 2) 
                                    + Tags.DirectEmailVersionTag + AppGeneralInfo.SGAppVersion()
                                    + Tags.DirectEmailRunningTypeTag + Enum.GetName(typeof(SylaRix.PRODUCT_RUNNING_MODE), LicenseHelper.LicenseMode).ToLower()
                                    + Tags.DirectEmailRemainingDays + bomb.GetDaysCount()
                                    + Tags.DirectEmailEmail + System.Web.HttpUtility.UrlEncode(email) 
                                    + Tags.DirectEmailNumChildren + numChildren
                                    + Tags.DirectEmailSampleChildren + doesContainSampleAccounts
                                    + Tags.DirectEmailSeperator +
                                    childAges + childRealAges + stats;
 

                m_documentAccessLock.ReleaseReaderLock();

                if (data == string.Empty) return false;

                return DirectEmail.SendStats(data);
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// This holds one policy per uid, the same policies keyed by profile URL for blocking, and
        /// the set of blocked uids. FixUserPolicy keeps the three in step.
        /// </summary>
        internal sealed class EntityPolicies<T>
        {
            internal Dictionary<long, T> byUser;
            internal Dictionary<string, T> byUrl;
            internal HashSet<long> blockedUsers;

            internal EntityPolicies()
            {
                byUser = new Dictionary<long, T>();
                byUrl = new Dictionary<string, T>();
                blockedUsers = new HashSet<long>();
            }
        }
    }
}
