using System;
using System.Collections.Generic;
using System.Linq;
using SelvaZo.Properties;

namespace SelvaZo
{
    /// <summary>
    /// The producer of alerts. Each check builds an ObreZoAlert with the account's policy action
    /// (severity and forwarding), skips what the policy disables, and hands a new alert on to the
    /// policy manager. The key is made of the account, the user, the type, the subtype and what
    /// was found, so the same finding found again gets the same key and is only touched.
    /// </summary>
    public class Inspector
    {
        private long m_accountID;

        public Inspector(long accountID)
        {
            m_accountID = accountID;
        }

        /// <summary>
        /// Builds the alert for a finding as the policy asks for it, or returns null when the
        /// policy disables the type or subtype.
        /// </summary>
        public ObreZoAlert createAlert(long uid, ObreZoAlertType type, ObreZoAlertSubType subType, string finding, ObreZoAccountPolicy policy)
        {
            if (policy == null)
            {
                return null;
            }

            ObreZoPolicyAction action = policy.getAction(type, subType);
            if (action.policyAction == ObreZoAccountPolicy.ePolicyAction.DISABLE)
            {
                return null;
            }

            ObreZoAlert alert = new ObreZoAlert(m_accountID);
            alert.uid = uid;
            alert.alertType = type;
            alert.alertSubType = subType;
            alert.key = m_accountID + "_" + uid + "_" + (int)type + "_" + (int)subType + "_" + DirectEmail.GetMd5Hash(finding);
            alert.severity = action.severity;
            alert.forwardEmail = action.forwardEmail || action.forwardEmailToChild;
            return alert;
        }

        /// <summary>
        /// Inspects a text of a user for bad words; a text holding more than the parent allows
        /// ("fewer alerts" allows one) raises a VERBAL_ABUSE alert of the given subtype (wall,
        /// inbox, comment or other). Returns whether bad words were found.
        /// </summary>
        public bool inspectText(long uid, ObreZoTextObject textObject, ObreZoAlertSubType subType, string sourceUrl)
        {
            Dictionary<string, int> foundBadWords;
            if (textObject == null || string.IsNullOrEmpty(textObject.text) ||
                !FacebookThread.policyManager.isBadString(textObject.text, out foundBadWords))
            {
                return false;
            }

            if (foundBadWords.Values.Sum() <= FacebookThread.policyManager.GetMaxAllowedBadWords())
            {
                return true;
            }

            ObreZoAlert alert = createAlert(uid, ObreZoAlertType.VERBAL_ABUSE, subType, textObject.text,
                                            FacebookThread.policyManager.GetAccountPolicy(m_accountID));
            if (alert != null)
            {
                alert.badWords.UnionWith(foundBadWords.Keys);
                alert.sourceUrl = sourceUrl ?? string.Empty;
                notify(alert, string.Empty, textObject.text, string.Empty);
            }
            return true;
        }

        public void inspectStrangerInteraction(ObreZoUser user, ObreZoAccountPolicy policy)
        {
            if (policy == null || user == null || user.uid == m_accountID)
            {
                return;
            }

            // a stranger is someone the child interacts with directly without enough mutual friends
            if (!user.isPrivateDirect(m_accountID) && !user.isPublicDirect(m_accountID))
            {
                return;
            }

            if (FacebookThread.repository.GetFriends(m_accountID, user.uid).Count >= policy.minAllowedMutualFriends)
            {
                return;
            }

            ObreZoAlert alert = createAlert(user.uid, ObreZoAlertType.INTERACTION_WITH_STRANGERS, ObreZoAlertSubType.NONE, string.Empty, policy);
            notify(alert, user.getActivityInfo(), string.Empty, string.Empty);
        }

        public void notifyFriendlyAdult(ObreZoUser user, int maxAge)
        {
            ObreZoAlert alert = createAlert(user.uid, ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_FRIENDLY_ADULT, string.Empty,
                                            FacebookThread.policyManager.GetAccountPolicy(m_accountID));
            notify(alert, maxAge.ToString(), user.ageInfo.estimatedAge.ToString(), string.Empty);
        }

        public void inspectAge(ObreZoUser user, ObreZoAccountPolicy policy)
        {
            if (policy == null || user.ageInfo.age <= policy.maxAllowedAge)
            {
                return;
            }

            ObreZoAlert alert = createAlert(user.uid, ObreZoAlertType.AGE, ObreZoAlertSubType.AGE_LIMIT, string.Empty, policy);
            notify(alert, policy.maxAllowedAge.ToString(), string.Empty, string.Empty);
        }

        /// <summary>
        /// A profile age on one side of 18 and an estimated age on the other: a child's profile
        /// with an adult's estimate is a fake child, the reverse a fake adult.
        /// </summary>
        public void inspectAgeMismatch(ObreZoUser user)
        {
            int age = user.ageInfo.age;
            int estimatedAge = user.ageInfo.estimatedAge;
            if (age <= 0 || estimatedAge <= 0 || (age < 18) == (estimatedAge < 18))
            {
                return;
            }

            ObreZoAlertSubType subType = age < 18 ? ObreZoAlertSubType.AGE_FAKE_CHILD : ObreZoAlertSubType.AGE_FAKE_ADULT;
            ObreZoAlert alert = createAlert(user.uid, ObreZoAlertType.AGE, subType, string.Empty,
                                            FacebookThread.policyManager.GetAccountPolicy(m_accountID));
            notify(alert, estimatedAge.ToString(), string.Empty, string.Empty);
        }

        /// <summary>
        /// Raises the link alerts of each user that shared the link: a malicious link gives
        /// URLS_MALICIOUS, and SECURITY_THREATS_LINKS when a friend's account spread it; a link in
        /// a category the account warns about or blocks gives URLS_INAPPROPRIATE.
        /// </summary>
        public static void inspectUrl(ObreZoUrl url)
        {
            foreach (ObreZoURLContext context in url.dictUIDs.Values)
            {
                try
                {
                    ObreZoAccountPolicy policy = FacebookThread.policyManager.GetAccountPolicy(context.accountID);
                    if (policy == null)
                    {
                        continue;
                    }

                    Inspector inspector = new Inspector(context.accountID);
                    if (url.isMalicious)
                    {
                        inspector.notifyUrl(context, url.url, ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_MALICIOUS, string.Empty, policy);
                        if (context.id != context.accountID)
                        {
                            inspector.notifyUrl(context, url.url, ObreZoAlertType.SECURITY_THREATS, ObreZoAlertSubType.SECURITY_THREATS_LINKS, string.Empty, policy);
                        }
                    }

                    foreach (string cat in url.categories.Keys)
                    {
                        ObreZoCategory.eCatPolicy catPolicy = FacebookThread.policyManager.GetPolicy(context.accountID, cat);
                        if (catPolicy == ObreZoCategory.eCatPolicy.WARN || catPolicy == ObreZoCategory.eCatPolicy.BLOCK)
                        {
                            inspector.notifyUrl(context, url.url, ObreZoAlertType.URLS, ObreZoAlertSubType.URLS_INAPPROPRIATE, cat, policy);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.Debug(e);
                }
            }
        }

        private void notifyUrl(ObreZoURLContext context, string url, ObreZoAlertType type, ObreZoAlertSubType subType, string category, ObreZoAccountPolicy policy)
        {
            ObreZoAlert alert = createAlert(context.id, type, subType, url, policy);
            if (alert == null)
            {
                return;
            }

            alert.sourceUrl = context.sourceUrl ?? string.Empty;
            if (context.creationTime != DateTime.MinValue)
            {
                alert.creationTime = context.creationTime;
            }
            notify(alert, url, context.msg, category);
        }

        /// <summary>
        /// Fills the details and hands a new alert on; one found again is only touched by
        /// isNewAlert.
        /// </summary>
        private void notify(ObreZoAlert alert, string info, string info2, string category)
        {
            if (alert == null)
            {
                return;
            }

            try
            {
                alert.details.text = TextUtils.GetWarningDetails(alert, info, info2, category);
                // the text itself follows the details, headed as the link alerts head it
                if (alert.alertType == ObreZoAlertType.VERBAL_ABUSE)
                {
                    alert.details.text += Environment.NewLine + Environment.NewLine + Resources.WarningOriginalMessageStartsHere + Environment.NewLine
                                          + Resources.EnumerationLogic_QuoteBegin + info2.Trim() + Resources.EnumerationLogic_QuoteEnd;
                }

                if (FacebookThread.policyManager.isNewAlert(alert))
                {
                    FacebookThread.policyManager.Notify(alert);
                }
            }
            catch (Exception e)
            {
                Tracer.Debug(e);
            }
        }
    }
}
