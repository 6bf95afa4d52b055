/*
 * Builds localized text for monitoring alerts, scan summaries and notification e-mails from
 * resource strings, choosing each text by alert type, subtype, gender and count. GetWarningDetails
 * is the main path: it picks a type-based text, lets a subtype-based text override it, fills
 * sender, recipient and info tags, handles the link-category tags, and finishes with an
 * AdaptString pass. Every AdaptString overload ends in NormalizeText, so the text that comes back
 * has its product-name placeholders replaced. The overloads that take only an alert read the
 * sender and the monitored account from FacebookThread.repository, keyed by the alert's uid and
 * accountID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaZo
{
    public partial class TextUtils
    {
        /// <summary>
        /// Maps a category name to its localized name and, for some categories, an encyclopedia
        /// link. Matching is exact and case-sensitive. Unmatched names are returned unchanged with
        /// an empty link.
        /// </summary>
        public static void GetLocalizedCatAndWikiLink(string catName, out string locCatName, out string wikiLink)
        {
            // Both out parameters are assigned before the switch, as C# requires. A null catName
            // matches no string case, so it comes back as null with an empty link and no
            // exception.
            locCatName = catName;
            wikiLink = string.Empty;
            switch (catName)
            {
                case "Alcohol":
                    // The outputs are resource strings, so they follow the current UI culture.
                    // Each case sets the name first and then sets the link only where a link
                    // resource exists.
                    locCatName = Properties.Resources.Cat_Alcohol;
                    wikiLink = Properties.Resources.Cat_Alcohol_Wikipedia;
                    break;
                case "Botnets":
                    locCatName = Properties.Resources.Cat_Botnets;
                    wikiLink = Properties.Resources.Cat_Botnets_Wikipedia;
                    break;
                // Gambling and several later cases set only the localized name. wikiLink therefore
                // stays empty, and GetWarningDetails removes the learn-more tag for these
                // categories.
                case "Gambling":
                    locCatName = Properties.Resources.Cat_Gambling;
                    break;
                case "Hacking":
                    locCatName = Properties.Resources.Cat_Hacking;
                    wikiLink = Properties.Resources.Cat_Hacking_Wikipedia;
                    break;
                case "Hate":
                    locCatName = Properties.Resources.Cat_Hate;
                    wikiLink = Properties.Resources.Cat_Hate_Wikipedia;
                    break;
                case "Illegal/Questionable":
                    locCatName = Properties.Resources.Cat_Illegal_Questionable;
                    break;
                case "Illegal Drugs":
                    locCatName = Properties.Resources.Cat_Illegal_Drugs;
                    wikiLink = Properties.Resources.Cat_Illegal_Drugs_Wikipedia;
                    break;
                case "Nudity":
                    locCatName = Properties.Resources.Cat_Nudity;
                    break;
                case "Personals/Dating":
                    locCatName = Properties.Resources.Cat_Personals_Dating;
                    break;
                case "Phishing":
                    locCatName = Properties.Resources.Cat_Phishing;
                    wikiLink = Properties.Resources.Cat_Phishing_Wikipedia;
                    break;
                case "Pornography":
                    locCatName = Properties.Resources.Cat_Pornography;
                    break;
                case "Sex Education":
                    locCatName = Properties.Resources.Cat_Sex_Education;
                    break;
                case "Spam":
                    locCatName = Properties.Resources.Cat_Spam;
                    wikiLink = Properties.Resources.Cat_Spam_Wikipedia;
                    break;
                case "Spyware/Malware":
                    locCatName = Properties.Resources.Cat_Spyware_Malware;
                    wikiLink = Properties.Resources.Cat_Spyware_Malware_Wikipedia;
                    break;
                case "Offensive/Tasteless":
                    locCatName = Properties.Resources.Cat_Offensive_Tasteless;
                    break;
                case "Violence":
                    locCatName = Properties.Resources.Cat_Violence;
                    break;
                case "Weapons":
                    locCatName = Properties.Resources.Cat_Weapons;
                    break;
            }
        }


        /// <summary>
        /// A new-alert count of 0 gives the no-warnings text, above 1 the counted text, and
        /// anything else gives the one-warning text. That includes negative counts.
        /// </summary>
        public static string GetFullScanResults(int newAlertNum, int existingAlertNum, int oldAlertNum)
        {
            // returnString gets a value in each of the three branches below, which satisfies
            // definite assignment without an initial value.
            string returnString;
            if (newAlertNum == 0)
            {
                // The trailing newline separates the headline from any old-warnings paragraph
                // appended below. Example: 0 new and 0 old warnings gives only this text and a
                // newline.
                returnString = Properties.Resources.FullScanResultNoWarnings + Environment.NewLine;
                returnString = NormalizeText(returnString);
            }
            else if (newAlertNum > 1)
            {
                // Example: 5 new warnings formats the string "5" into the counted text. This
                // branch does not call NormalizeText, so its placeholders are resolved by the
                // final pass at the end.
                returnString = string.Format(Properties.Resources.FullScanResultFoundWarnings, newAlertNum.ToString()) + Environment.NewLine;
            }
            else
            {
                returnString = Properties.Resources.FullScanResultFoundOneWarning + Environment.NewLine;
                returnString = NormalizeText(returnString);
            }

            // Old warnings add a found-and-delete paragraph only when there are any. Zero or a
            // negative count adds nothing.
            if (oldAlertNum > 1)
            {
                // Example: 3 old warnings gives the headline, a newline, the counted old-warnings
                // text, two newlines, and then the delete text. The int is passed straight to
                // string.Format, which formats it the same way ToString would.
                string oldAlertString = string.Format(Properties.Resources.FullScanResultFoundOldWarnings, oldAlertNum)
                                          + Environment.NewLine + Environment.NewLine;
                returnString += oldAlertString;

                // The delete text ends the string with no trailing newline, so anything a caller
                // appends runs straight on.
                returnString += Properties.Resources.FullScanResultDeleteOldWarnings;
            }
            else if (oldAlertNum == 1)
            {
                string oldAlertString = Properties.Resources.FullScanResultFoundOneOldWarning + Environment.NewLine + Environment.NewLine;
                // The singular branch normalizes its own piece before appending. The final pass
                // below normalizes the whole string again.
                oldAlertString = NormalizeText(oldAlertString);
                returnString += oldAlertString;

                returnString += Properties.Resources.FullScanResultDeleteOneOldWarning;
            }
            // This final pass also normalizes the counted branches, which skip the per-branch
            // NormalizeText calls.
            returnString = NormalizeText(returnString);

            return returnString;
        }

        /// <summary>
        /// Replaces the product placeholders with the UI product names.
        /// </summary>
        public static string NormalizeText(string text)
        {
            // The underscored tag must be replaced first. It contains the bare tag, so reversing
            // the order would put the long name between stray underscores instead of using the
            // short name.
            string normalizedText = text.Replace("_ObreZo_", Properties.Resources.ProductNameUIShort);
            // string.Replace with two strings is ordinal and case-sensitive, so a placeholder
            // written in different casing is left untouched. A null text throws at the first
            // Replace instead of passing through.
            normalizedText = normalizedText.Replace("ObreZo", Properties.Resources.ProductNameUI);
            return normalizedText;
        }

        /// <summary>
        /// Builds at most two sentences on how a user's age was estimated, from the friendly-adult
        /// flag, school and job years, and job count. Returns empty when no age estimate exists,
        /// meaning the estimate is zero or negative.
        /// </summary>
        public static string GetAgeEstimationDescription(ObreZoAlert alert, ObreZoUser user)
        {
            // ageInfo is read before any other check, so it must be non-null. familiarityInfo is
            // read on the next step for every user that has a positive estimate.
            if (user.ageInfo.estimatedAge <= 0)
            {
                return string.Empty;
            }

            // lineCounter holds how many sentences are already in buffer and keeps the total at
            // two or fewer. Each later branch checks buffer.Length to decide between the
            // stand-alone Name form and the gendered form that continues a text.
            int lineCounter = 0;
            string buffer = string.Empty;

            // The friendly-adult line counts as one of the two allowed sentences, so with it only
            // one education or job sentence follows.
            if (user.familiarityInfo.ContainsKey(alert.accountID) &&
                user.familiarityInfo[alert.accountID].isFriendlyAdult)
            {
                ++lineCounter;
                // The trailing space separates this sentence from whichever sentence is appended
                // after it.
                buffer = Properties.Resources.WarningFriendlyAdult + " ";
            }

            // High school has no lineCounter check, because at most one sentence, the
            // friendly-adult line, can come before it.
            if (user.ageInfo.yearHighSchool > 0)
            {
                ++lineCounter;
                // The first sentence uses the "Name" variant. Later sentences are appended using
                // the gendered variant, which refers back to the person.
                if (buffer.Length > 0)
                {
                    // A gender outside the three cases appends nothing here, but lineCounter has
                    // already been raised, so that sentence slot still counts as used.
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationHighSchoolFemale,
                                                    user.ageInfo.yearHighSchool.ToString());
                            break;
                        case eGender.MALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationHighSchoolMale,
                                                    user.ageInfo.yearHighSchool.ToString());
                            break;
                        case eGender.UNKNOWN:
                            buffer += string.Format(Properties.Resources.AgeEstimationHighSchoolGenderUnknown,
                                                    user.ageInfo.yearHighSchool.ToString());
                            break;
                    }
                }
                else
                {
                    // With nothing in buffer yet, the Name form replaces it, and the year is
                    // formatted in as a string.
                    buffer = string.Format(Properties.Resources.AgeEstimationHighSchoolName,
                                                user.ageInfo.yearHighSchool.ToString());
                }
                // The school and first-job branches end with a space, but the job-count branch
                // below does not, so the final text may or may not end with one.
                buffer += " ";
            }

            // Sentences are capped by lineCounter < 2. Friendly adult plus high school plus higher
            // education yields only the first two.
            if (user.ageInfo.yearHigherEducation > 0 && lineCounter < 2)
            {
                // Example: no friendly-adult flag, high school 2010 and higher education 2014 give
                // the Name form of the high-school sentence and then the gendered higher-education
                // sentence. lineCounter then ends at 2, so no job sentence follows.
                ++lineCounter;
                if (buffer.Length > 0)
                {
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationHigherEducationFemale,
                                                    user.ageInfo.yearHigherEducation.ToString());
                            break;
                        case eGender.MALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationHigherEducationMale,
                                                    user.ageInfo.yearHigherEducation.ToString());
                            break;
                        case eGender.UNKNOWN:
                            buffer += string.Format(Properties.Resources.AgeEstimationHigherEducationGenderUnknown,
                                                    user.ageInfo.yearHigherEducation.ToString());
                            break;
                    }
                }
                else
                {
                    buffer = string.Format(Properties.Resources.AgeEstimationHigherEducationName,
                                            user.ageInfo.yearHigherEducation.ToString());
                }
                buffer += " ";
            }

            // A known first-job year takes precedence over the job count. The count is used only
            // when no year is set.
            if (user.ageInfo.yearFirstJob > 0 && lineCounter < 2)
            {
                // This point is reached only while at most one sentence is present, so the job
                // sentence can be either the first or the second.
                ++lineCounter;
                if (buffer.Length > 0)
                {
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationFirstJobFemale,
                                                    user.ageInfo.yearFirstJob.ToString());
                            break;
                        case eGender.MALE:
                            buffer += string.Format(Properties.Resources.AgeEstimationFirstJobMale,
                                                    user.ageInfo.yearFirstJob.ToString());
                            break;
                        case eGender.UNKNOWN:
                            buffer += string.Format(Properties.Resources.AgeEstimationFirstJobGenderUnknown,
                                                    user.ageInfo.yearFirstJob.ToString());
                            break;
                    }
                }
                else
                {
                    buffer = string.Format(Properties.Resources.AgeEstimationFirstJobName,
                                            user.ageInfo.yearFirstJob.ToString());
                }
                buffer += " ";
            }
            else if (user.ageInfo.jobCount > 0 && lineCounter < 2)
            {
                // The job count is used only when the first-job year is zero or negative. A count
                // of 1 picks a fixed text with no number, and 2 or more has the count formatted
                // in.
                ++lineCounter;
                if (buffer.Length > 0)
                {
                    // One job uses the singular text, and more jobs have the count formatted in.
                    if (user.ageInfo.jobCount == 1)
                    {
                        switch (user.gender)
                        {
                            case eGender.FEMALE:
                                buffer += Properties.Resources.AgeEstimationOneJobFemale;
                                break;
                            case eGender.MALE:
                                buffer += Properties.Resources.AgeEstimationOneJobMale;
                                break;
                            case eGender.UNKNOWN:
                                buffer += Properties.Resources.AgeEstimationOneJobGenderUnknown;
                                break;
                        }
                    }
                    else
                    {
                        switch (user.gender)
                        {
                            case eGender.FEMALE:
                                buffer += string.Format(Properties.Resources.AgeEstimationJobsFemale,
                                                        user.ageInfo.jobCount.ToString());
                                break;
                            case eGender.MALE:
                                buffer += string.Format(Properties.Resources.AgeEstimationJobsMale,
                                                        user.ageInfo.jobCount.ToString());
                                break;
                            case eGender.UNKNOWN:
                                buffer += string.Format(Properties.Resources.AgeEstimationJobsGenderUnknown,
                                                        user.ageInfo.jobCount.ToString());
                                break;
                        }
                    }
                }
                else
                {
                    if (user.ageInfo.jobCount == 1)
                    {
                        // As the first sentence, the single-job text uses its Name form, which
                        // needs no gender.
                        buffer = Properties.Resources.AgeEstimationOneJobName;
                    }
                    else
                    {
                        buffer = string.Format(Properties.Resources.AgeEstimationJobsName,
                                            user.ageInfo.jobCount.ToString());
                    }
                }
            }

            // Fills the remaining name tags with this user's names.
            return AdaptString(buffer, user);
        }

        /// <summary>
        /// Fills tags from the user first and then from myUser. Because the user pass already
        /// consumes the victim, suspect and stranger tags, only tags still left, such as the
        /// my-first-name tag, take myUser's values.
        /// </summary>
        public static string AdaptString(string text, ObreZoUser user, ObreZoMyUser myUser)
        {
            // The ObreZoUser pass runs first and reads user's names directly, so user must be
            // non-null. myUser may be null, and in that case the outer call only normalizes
            // product names again.
            return AdaptString(AdaptString(text, user), myUser);
        }

        /// <summary>
        /// Fills the my-first-name and victim tags with this account's first name, then runs the
        /// general user pass on the same object. A null user only normalizes product names.
        /// </summary>
        public static string AdaptString(string text, ObreZoMyUser user)
        {
            // adapted stays equal to text when user is null, so only the final NormalizeText
            // changes it.
            string adapted = text;

            if (user != null)
            {
                // The general ObreZoUser pass does not touch the my-first-name tag, so it has to
                // be filled here.
                adapted = adapted.Replace(DETAILS_TAG_MY_FIRST_NAME, user.firstName);
                adapted = adapted.Replace(DETAILS_TAG_VICTIM_FIRST_NAME, user.firstName);

                // The cast to ObreZoUser makes overload resolution pick the base-type overload.
                // Without the cast the call would bind to this same method and recurse without
                // end.
                adapted = AdaptString(adapted, user as ObreZoUser);
            }

            // Normalization runs whether or not user is null. When user is set, the text has
            // already been normalized once by the inner pass.
            return NormalizeText(adapted);

        }

        /// <summary>
        /// Victim and suspect tags both get this user's first name, and the stranger tag gets the
        /// full name. Which person a tag means therefore depends on which user the caller passes.
        /// </summary>
        public static string AdaptString(string text, ObreZoUser user)
        {
            // user and text are both dereferenced here, so neither may be null. A caller that
            // needs the suspect and victim tags to mean different people must fill one of them
            // before calling.
            string adapted = text.Replace(DETAILS_TAG_VICTIM_FIRST_NAME, user.firstName);
            adapted = adapted.Replace(DETAILS_TAG_SUSPECT_FIRST_NAME, user.firstName);
            adapted = adapted.Replace(DETAILS_TAG_STRANGER_NAME, user.name);
            // Normalizing last also resolves any product placeholder that arrived inside the
            // replaced names.
            return NormalizeText(adapted);
        }

        /// <summary>
        /// Looks up the sender by alert uid and the recipient by the monitored account, then builds
        /// the text.
        /// </summary>
        public static string GetWarningDetails(ObreZoAlert alert, string info, string info2, string category = "")
        {
            // The sender comes from the alert's uid and the recipient from its accountID. For an
            // alert written by the monitored account itself, both lookups use the same id.
            ObreZoUser sender;
            FacebookThread.repository.getUser(alert.uid, out sender);

            ObreZoUser recipient = FacebookThread.repository.GetMyUser(alert.accountID);

            return GetWarningDetails(alert, sender, recipient, info, info2, category);
        }

        /// <summary>
        /// isShort takes precedence over isSummary. Only the stranger type has a distinct long
        /// text, and the other types use the same text for summary and long.
        /// </summary>
        public static string GetWarningStringByType(ObreZoAlertType type, bool isSummary, bool isShort = false)
        {
            // Any type without a case here falls out of the switch and gets the empty string at
            // the end, whatever the flags say.
            switch (type)
            {
                case ObreZoAlertType.INTERACTION_WITH_STRANGERS:
                    if (isShort)
                    {
                        return Properties.Resources.WarningTypeStranger_Short;
                    }
                    else if(isSummary)
                    {
                        return Properties.Resources.WarningTypeStranger;
                    }
                    // Example for strangers: isShort true gives the short text even when isSummary
                    // is also true, isSummary alone gives the summary text, and both false give
                    // the long text.
                    return Properties.Resources.WarningTypeStranger_Long;
                case ObreZoAlertType.AGE:
                    if (isShort)
                    {
                        return Properties.Resources.WarningTypeAge_Short;
                    }
                    // The age type, like the ones below, gives the same text whatever isSummary
                    // is. Only isShort changes it.
                    return Properties.Resources.WarningTypeAge;
                case ObreZoAlertType.URLS:
                    if (isShort)
                    {
                        return Properties.Resources.WarningTypeLinks_Short;
                    }
                    return Properties.Resources.WarningTypeLinks;
                case ObreZoAlertType.SECURITY_THREATS:
                    if (isShort)
                    {
                        return Properties.Resources.WarningTypeHackedAccount_Short;
                    }
                    return Properties.Resources.WarningTypeHackedAccount;
                case ObreZoAlertType.VERBAL_ABUSE:
                    if (isShort)
                    {
                        return Properties.Resources.WarningTypeCyberbullying_Short;
                    }
                    return Properties.Resources.WarningTypeCyberbullying;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the settings-screen label for each of the four cyberbullying subtypes. Any other
        /// subtype gets an empty string.
        /// </summary>
        public static string GetCyberbullyingSubTypeStringForSettings(ObreZoAlertSubType subType)
        {
            switch (subType)
            {
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_COMMENT:
                    return Properties.Resources.WarningSubTypeCyberbullyingComment_Short_ForSettings;
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL:
                    return Properties.Resources.WarningSubTypeCyberbullyingWall_Short_ForSettings;
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX:
                    return Properties.Resources.WarningSubTypeCyberbullyingMessages_Short_ForSettings;
                case ObreZoAlertSubType.VERBAL_ABUSE_OTHER:
                    return Properties.Resources.WarningSubTypeCyberbullyingOther_Short_ForSettings;
            }

            return string.Empty;
        }

        /// <summary>
        /// Summaries ignore number and gender. Otherwise a number of 1 or less, including the
        /// default 0, selects the singular text.
        /// </summary>
        public static string GetWarningStringBySubType(ObreZoAlertSubType subType, bool isSummary, int number = 0, eGender gender = eGender.UNKNOWN)
        {
            // Every subtype without a case here, including NONE, reaches the empty return at the
            // end. The cases that end in break reach it only through an unmatched gender.
            switch (subType)
            {
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_COMMENT:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeCyberbullyingComment_Short;
                    }
                    else
                    {
                        // Example: a number of 3 formats "3" into the plural comment text. A
                        // number of 1, 0 or below picks the singular text.
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeCyberbullyingComment_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeCyberbullyingComment_Long_One;
                        }
                    }
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeCyberbullyingWall_Short;
                    }
                    else
                    {
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeCyberbullyingWall_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeCyberbullyingWall_Long_One;
                        }
                    }
                case ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeCyberbullyingMessages_Short;
                    }
                    else
                    {
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeCyberbullyingMessages_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeCyberbullyingMessages_Long_One;
                        }
                    }
                case ObreZoAlertSubType.VERBAL_ABUSE_OTHER:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeCyberbullyingOther_Short;
                    }
                    else
                    {
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeCyberbullyingOther_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeCyberbullyingOther_Long_One;
                        }
                    }
                // The friendly-adult subtype has no count form and no gender form, so isSummary
                // alone decides the text.
                case ObreZoAlertSubType.AGE_FRIENDLY_ADULT:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeAgeFriendlyAdult_Short;
                    }
                    return Properties.Resources.WarningSubTypeAgeFriendlyAdult_Long;
                case ObreZoAlertSubType.AGE_CHANGE:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeAgeChange_Short;
                    }
                    else
                    {
                        // Age change is the only subtype here whose long text depends on both the
                        // count and the gender. Example: 2 changes for a female user gives the
                        // female plural text with "2" formatted in.
                        if (number > 1)
                        {
                            switch (gender)
                            {
                                case eGender.FEMALE:
                                    return string.Format(Properties.Resources.WarningSubTypeAgeChange_Long_Female, number.ToString());
                                case eGender.MALE:
                                    return string.Format(Properties.Resources.WarningSubTypeAgeChange_Long_Male, number.ToString());
                                case eGender.UNKNOWN:
                                    return string.Format(Properties.Resources.WarningSubTypeAgeChange_Long_GenderUnknown, number.ToString());
                            }
                        }
                        else
                        {
                            switch (gender)
                            {
                                case eGender.FEMALE:
                                    return Properties.Resources.WarningSubTypeAgeChange_Long_Female_One;
                                case eGender.MALE:
                                    return Properties.Resources.WarningSubTypeAgeChange_Long_Male_One;
                                case eGender.UNKNOWN:
                                    return Properties.Resources.WarningSubTypeAgeChange_Long_GenderUnknown_One;
                            }
                        }
                    }
                    // Reached only when gender is none of the three handled values, so such a
                    // gender yields an empty string.
                    break;
                case ObreZoAlertSubType.AGE_LIMIT:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeAgeLimit_Short;
                    }
                    return Properties.Resources.WarningSubTypeAgeLimit_Long;
                case ObreZoAlertSubType.AGE_FAKE_CHILD:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeAgeFakeChild_Short;
                    }
                    else
                    {
                        // The fake-child and fake-adult long texts depend on gender but ignore
                        // number.
                        switch (gender)
                        {
                            case eGender.FEMALE:
                                return Properties.Resources.WarningSubTypeAgeFakeChild_Long_Female;
                            case eGender.MALE:
                                return Properties.Resources.WarningSubTypeAgeFakeChild_Long_Male;
                            case eGender.UNKNOWN:
                                return Properties.Resources.WarningSubTypeAgeFakeChild_Long_GenderUnknown;
                        }
                    }
                    // Reached only for a gender outside the three cases, and it leads to the empty
                    // return.
                    break;
                case ObreZoAlertSubType.AGE_FAKE_ADULT:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeAgeFakeAdult_Short;
                    }
                    else
                    {
                        switch (gender)
                        {
                            case eGender.FEMALE:
                                return Properties.Resources.WarningSubTypeAgeFakeAdult_Long_Female;
                            case eGender.MALE:
                                return Properties.Resources.WarningSubTypeAgeFakeAdult_Long_Male;
                            case eGender.UNKNOWN:
                                return Properties.Resources.WarningSubTypeAgeFakeAdult_Long_GenderUnknown;
                        }
                    }
                    break;
                case ObreZoAlertSubType.SECURITY_THREATS_LINKS:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Short;
                    }
                    else
                    {
                        // The dangerous-links subtype combines the count split with the gender
                        // split, like age change.
                        if (number > 1)
                        {
                            switch (gender)
                            {
                                case eGender.FEMALE:
                                    return string.Format(Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_Female, number.ToString());
                                case eGender.MALE:
                                    return string.Format(Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_Male, number.ToString());
                                case eGender.UNKNOWN:
                                    return string.Format(Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_GenderUnknown, number.ToString());
                            }
                        }
                        else
                        {
                            switch (gender)
                            {
                                case eGender.FEMALE:
                                    return Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_Female_One;
                                case eGender.MALE:
                                    return Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_Male_One;
                                case eGender.UNKNOWN:
                                    return Properties.Resources.WarningSubTypeHackedAccountDangerousLinks_Long_GenderUnknown_One;
                            }
                        }
                    }
                    break;
                // The password subtype depends on gender only, and number is ignored.
                case ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeHackedAccountPassword_Short;
                    }
                    else
                    {
                        switch (gender)
                        {
                            case eGender.FEMALE:
                                return Properties.Resources.WarningSubTypeHackedAccountPassword_Long_Female;
                            case eGender.MALE:
                                return Properties.Resources.WarningSubTypeHackedAccountPassword_Long_Male;
                            case eGender.UNKNOWN:
                                return Properties.Resources.WarningSubTypeHackedAccountPassword_Long_GenderUnknown;
                        }
                    }
                    break;
                // The two URL subtypes depend on the count only, in the same way as the
                // cyberbullying subtypes.
                case ObreZoAlertSubType.URLS_MALICIOUS:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeLinksDangerous_Short;
                    }
                    else
                    {
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeLinksDangerous_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeLinksDangerous_Long_One;
                        }
                    }
                case ObreZoAlertSubType.URLS_INAPPROPRIATE:
                    if (isSummary)
                    {
                        return Properties.Resources.WarningSubTypeLinksInappropriate_Short;
                    }
                    else
                    {
                        if (number > 1)
                        {
                            return string.Format(Properties.Resources.WarningSubTypeLinksInappropriate_Long, number.ToString());
                        }
                        else
                        {
                            return Properties.Resources.WarningSubTypeLinksInappropriate_Long_One;
                        }
                    }

            }

            // Unlisted subtypes and unmatched genders both end here with an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Builds the detail text in order. First a type-based text is chosen, then a subtype-based
        /// text overwrites it for link and hacked-account subtypes. After that, tags are filled in,
        /// and finally the link-category parts are substituted.
        /// </summary>
        public static string GetWarningDetails(ObreZoAlert alert, ObreZoUser sender, ObreZoUser recipient, string info, string info2, string category)
        {
            // The three link-related subtypes set this flag, and it later turns on the
            // category-name and learn-more tag handling.
            bool isLinkAlert = false;
            // The URL and security-threat types have no case in the type switch. They start from
            // this empty string and depend on the subtype switch for their text.
            string returnString = string.Empty;
            switch (alert.alertType)
            {
                case ObreZoAlertType.INTERACTION_WITH_STRANGERS:
                    // sender is the stranger here, and recipient is the monitored account, whose
                    // uid keys the stranger's familiarity entry.
                    returnString = GetWarningDetailsForStrangers(alert, sender, recipient);
                    break;
                case ObreZoAlertType.AGE:
                    // info and info2 are used for the age tags inside that method. The same values
                    // are offered again to the stranger and message tags further down.
                    returnString = GetWarningDetailsForAge(alert, sender, recipient, info, info2);
                    break;
                case ObreZoAlertType.VERBAL_ABUSE:
                    // && binds tighter than ||. The recipient counts as known when the subtype is
                    // not "other" and either named recipients exist with the child as author, or
                    // the sender differs from the recipient.
                    if (alert.alertSubType != ObreZoAlertSubType.VERBAL_ABUSE_OTHER &&
                        (!string.IsNullOrEmpty(alert.recipients) && alert.uid == alert.accountID ||
                        sender.uid != recipient.uid))
                    {
                        // Example: a wall alert written by the child to named recipients gives the
                        // known-recipient text. Any alert with the "other" subtype gives the
                        // unknown-recipient text.
                        returnString = Properties.Resources.WarningDetailsCyberbullyingKnownRecipient;
                    }
                    else
                    {
                        // When the first conjunction is false, the uids of sender and recipient
                        // are compared, so both must be non-null in that case.
                        returnString = Properties.Resources.WarningDetailsCyberbullyingUnknownRecipient;
                    }

                    // The blank line separates the recipient paragraph from the perpetrator
                    // paragraph or the suffix paragraph.
                    returnString = returnString + System.Environment.NewLine + System.Environment.NewLine;

                    // When the alert's author is the monitored account itself, the child is
                    // described as the perpetrator.
                    if (alert.uid == alert.accountID)
                    {
                        // The gendered text follows sender.gender. A gender outside the three
                        // cases adds only the space below.
                        switch (sender.gender)
                        {
                            case eGender.FEMALE:
                                returnString += Properties.Resources.WarningDetailsCyberbullyingOurChildPerpetrator_Female;
                                break;
                            case eGender.MALE:
                                returnString += Properties.Resources.WarningDetailsCyberbullyingOurChildPerpetrator_Male;
                                break;
                            case eGender.UNKNOWN:
                                returnString += Properties.Resources.WarningDetailsCyberbullyingOurChildPerpetrator_GenderUnknown;
                                break;
                        }
                        returnString += " ";
                    }
                    else
                    {
                        // When another account is the author, a fixed suffix with no gender form
                        // is added.
                        returnString += Properties.Resources.WarningDetailsCyberbullyingUnknownRecipientSuffix;
                        returnString += " ";
                    }
                    break;
            }

            // Cyberbullying subtypes have no case here, so the text built in the type switch stays
            // as it is. NONE is listed only to leave the text unchanged.
            switch (alert.alertSubType)
            {
                // The no-recipient text is used only when no recipients are named and either there
                // is no recipient user or recipient and sender are the same.
                case ObreZoAlertSubType.URLS_INAPPROPRIATE:
                    if (string.IsNullOrEmpty(alert.recipients) && (recipient == null || recipient.uid == sender.uid))
                    {
                        // Example: no named recipients and a recipient uid equal to the sender
                        // uid, meaning the child posted the link, gives the plain
                        // inappropriate-link text.
                        returnString = Properties.Resources.WarningDetailsLinks_Inappropriate;
                    }
                    else
                    {
                        // A null recipient still lands here when a recipients string exists,
                        // because the string alone makes the recipient known.
                        returnString = Properties.Resources.WarningDetailsLinks_Inappropriate_RecipientKnown;
                    }
                    if (!string.IsNullOrEmpty(info2))
                    {
                        // The quoted original message is appended only when info2 has text,
                        // trimmed inside the quote marks.
                        returnString = returnString + Environment.NewLine + Environment.NewLine + Properties.Resources.WarningOriginalMessageStartsHere + Environment.NewLine + Properties.Resources.EnumerationLogic_QuoteBegin + info2.Trim() + Properties.Resources.EnumerationLogic_QuoteEnd;
                    }
                    isLinkAlert = true;
                    break;
                case ObreZoAlertSubType.URLS_MALICIOUS:
                    if (string.IsNullOrEmpty(alert.recipients) && (recipient == null || recipient.uid == sender.uid))
                    {
                        returnString = Properties.Resources.WarningDetailsLinks_Dangerous;
                    }
                    else
                    {
                        returnString = Properties.Resources.WarningDetailsLinks_Dangerous_RecipientKnown;
                    }
                    if (!string.IsNullOrEmpty(info2))
                    {
                        returnString = returnString + Environment.NewLine + Environment.NewLine + Properties.Resources.WarningOriginalMessageStartsHere + Environment.NewLine + Properties.Resources.EnumerationLogic_QuoteBegin + info2.Trim() + Properties.Resources.EnumerationLogic_QuoteEnd;
                    }
                    isLinkAlert = true;
                    break;
                case ObreZoAlertSubType.SECURITY_THREATS_LINKS:
                    // The flag is set before the branches, so category handling runs even if
                    // neither gender switch assigns text.
                    isLinkAlert = true;
                    // A real, distinct recipient is required for the known-recipient text. An
                    // unknown-uid recipient is treated like none.
                    if (recipient != null && sender.uid != recipient.uid && recipient.uid != ObreZoUser.UNKNOWN_UID)
                    {
                        // Unlike the URL subtypes, the recipients string has no effect here. Only
                        // the recipient object and its uid decide which text is used.
                        switch (sender.gender)
                        {
                            case eGender.FEMALE:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_Dangerous_Female;
                                break;
                            case eGender.MALE:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_Dangerous_Male;
                                break;
                            case eGender.UNKNOWN:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_Dangerous_GenderUnknown;
                                break;
                        }
                    }
                    else
                    {
                        // A null recipient, a recipient with the sender's uid, or one with the
                        // unknown uid all lead here. An unmatched gender leaves the type-switch
                        // text, which is empty for this type.
                        switch (sender.gender)
                        {
                            case eGender.FEMALE:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_DangerousUnknownRecipient_Female;
                                break;
                            case eGender.MALE:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_DangerousUnknownRecipient_Male;
                                break;
                            case eGender.UNKNOWN:
                                returnString = Properties.Resources.WarningDetailsHackedAccount_Links_DangerousUnknownRecipient_GenderUnknown;
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(info2))
                    {
                        returnString = returnString + Environment.NewLine + Environment.NewLine + Properties.Resources.WarningOriginalMessageStartsHere + Environment.NewLine + Properties.Resources.EnumerationLogic_QuoteBegin + info2.Trim() + Properties.Resources.EnumerationLogic_QuoteEnd;
                    }
                    break;
                case ObreZoAlertSubType.SECURITY_THREATS_UNAUTHIRIZED:
                    // The password subtype replaces the text with a fixed string. It gets no
                    // quoted message and no category handling.
                    returnString = Properties.Resources.WarningDetailsHackedAccount_Password;
                    break;
                case ObreZoAlertSubType.NONE:
                    break;
            }


            // The method as a whole needs a non-null sender, because the closing AdaptString call
            // reads its first name and full name.
            if (sender != null)
            {
                // Explicit tag filling happens before the final AdaptString so the suspect tag
                // gets the sender's first name.
                returnString = returnString.Replace(DETAILS_TAG_SUSPECT_FIRST_NAME, sender.firstName);
            }
            if (recipient != null)
            {
                // A named recipients string takes precedence over the recipient user's first name
                // for the my-first-name tag.
                if (!string.IsNullOrEmpty(alert.recipients))
                {
                    // Example: a recipients string listing two names is inserted as is, even
                    // though a recipient user with its own first name exists.
                    returnString = returnString.Replace(DETAILS_TAG_MY_FIRST_NAME, alert.recipients);
                }
                else
                {
                    returnString = returnString.Replace(DETAILS_TAG_MY_FIRST_NAME, recipient.firstName);
                }
            }
            // Both stranger tags take the same info value.
            returnString = returnString.Replace(DETAILS_TAG_STRANGER_INFO, info);
            returnString = returnString.Replace(DETAILS_TAG_STRANGER_PERSONAL_INFORMATION, info);
            // Replace accepts a null new value and treats it as empty, so a null info or info2
            // removes these tags.
            returnString = returnString.Replace(DETAILS_TAG_ORIGINAL_MESSAGE, info2);

            if (isLinkAlert)
            {
                // catName is assigned in both branches: the generic dangerous name, or the
                // localized or unchanged category name.
                string catName;
                if (string.IsNullOrEmpty(category))
                {
                    // An empty or null category uses the generic dangerous-category name, and the
                    // learn-more tag is dropped with no link.
                    catName = Properties.Resources.Cat_Dangerous;
                    // The tag is removed together with its following line break first, so that no
                    // empty line is left behind. The bare tag is then removed where it has no line
                    // break.
                    returnString = returnString.Replace(DETAILS_TAG_CAT_LINK + Environment.NewLine, string.Empty);
                    returnString = returnString.Replace(DETAILS_TAG_CAT_LINK, string.Empty);
                }
                else
                {
                    string wikiLink;
                    // An unrecognised category keeps its raw name and gets no link.
                    GetLocalizedCatAndWikiLink(category, out catName, out wikiLink);                    

                    if (string.IsNullOrEmpty(wikiLink))
                    {
                        returnString = returnString.Replace(DETAILS_TAG_CAT_LINK + Environment.NewLine, string.Empty);
                        returnString = returnString.Replace(DETAILS_TAG_CAT_LINK, string.Empty);
                    }
                    else
                    {
                        // The learn-more template has its own link tag. It is filled with the
                        // encyclopedia link before the template replaces the category-link tag in
                        // the main text.
                        string catString = Properties.Resources.Cat_LearnMore;
                        catString = catString.Replace(DETAILS_TAG_CAT_NAME_LINK, wikiLink);
                        // Here the tag is replaced without removing its line break, so the
                        // learn-more text keeps its own line.
                        returnString = returnString.Replace(DETAILS_TAG_CAT_LINK, catString);
                    }
                }

                // The category name is lower-cased so it reads as part of a sentence.
                returnString = returnString.Replace(DETAILS_TAG_CAT_NAME, catName.ToLower());
            }
            // Any victim, suspect or stranger tags still present are filled with the sender's
            // names.
            returnString = AdaptString(returnString, sender);
            return returnString;
        }

        /// <summary>
        /// The friendship-dependent prefix is kept for the fake-adult and age-limit subtypes, which
        /// append to it. The fake-child, friendly-adult and age-change subtypes assign their text
        /// and drop the prefix.
        /// </summary>
        private static string GetWarningDetailsForAge(ObreZoAlert alert, ObreZoUser user, ObreZoUser myUser, string info, string info2)
        {
            // details stays empty only for a gender outside the three cases. Even then a newline
            // is added, because both branches below append one after the switch.
            string details = string.Empty;

            // Friendship is checked against the monitored account's id, which picks the friend or
            // the non-friend set of prefixes.
            if (user.IsFriend(alert.accountID))
            {
                switch (user.gender)
                {
                    case eGender.FEMALE:
                        details = Properties.Resources.WarningDetailsAge_Prefix_Female;
                        break;
                    case eGender.MALE:
                        details = Properties.Resources.WarningDetailsAge_Prefix_Male;
                        break;
                    case eGender.UNKNOWN:
                        details = Properties.Resources.WarningDetailsAge_Prefix_GenderUnknown;
                        break;
                }
                details += Environment.NewLine;
            }
            else
            {
                switch (user.gender)
                {
                    case eGender.FEMALE:
                        details = Properties.Resources.WarningDetailsAge_Prefix_NoFriend_Female;
                        break;
                    case eGender.MALE:
                        details = Properties.Resources.WarningDetailsAge_Prefix_NoFriend_Male;
                        break;
                    case eGender.UNKNOWN:
                        details = Properties.Resources.WarningDetailsAge_Prefix_NoFriend_GenderUnknown;
                        break;
                }
                details += Environment.NewLine;
            }

            // Example: a fake-adult alert for a non-friend gives the non-friend prefix, a newline,
            // the fake-adult text, a blank line and the age-estimate paragraph.
            switch (alert.alertSubType)
            {
                case ObreZoAlertSubType.AGE_FAKE_CHILD:
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            // This assignment discards the prefix built above, so fake-child text
                            // starts without it.
                            details = Properties.Resources.WarningDetailsAge_FakeChild_Female;
                            break;
                        case eGender.MALE:
                            details = Properties.Resources.WarningDetailsAge_FakeChild_Male;
                            break;
                        case eGender.UNKNOWN:
                            details = Properties.Resources.WarningDetailsAge_FakeChild_GenderUnknown;
                            break;
                    }
                    // The age-estimation paragraph follows after a blank line, and it is empty
                    // when no estimate exists.
                    details = details + Environment.NewLine + Environment.NewLine + GetAgeEstimationDescription(alert, user);
                    break;
                case ObreZoAlertSubType.AGE_FAKE_ADULT:
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            details += Properties.Resources.WarningDetailsAge_FakeAdult_Female;
                            break;
                        case eGender.MALE:
                            details += Properties.Resources.WarningDetailsAge_FakeAdult_Male;
                            break;
                        case eGender.UNKNOWN:
                            details += Properties.Resources.WarningDetailsAge_FakeAdult_GenderUnknown;
                            break;
                    }
                    details = details + Environment.NewLine + Environment.NewLine + GetAgeEstimationDescription(alert, user);
                    break;
                case ObreZoAlertSubType.AGE_LIMIT:
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            details += Properties.Resources.WarningDetailsAge_Limit_Female;
                            break;
                        case eGender.MALE:
                            details += Properties.Resources.WarningDetailsAge_Limit_Male;
                            break;
                        case eGender.UNKNOWN:
                            details += Properties.Resources.WarningDetailsAge_Limit_GenderUnknown;
                            break;
                    }
                    // The age-limit text gets no age-estimation paragraph.
                    break;
                case ObreZoAlertSubType.AGE_FRIENDLY_ADULT:
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            details = Properties.Resources.WarningDetailsAge_FriendlyAdult_Female;
                            break;
                        case eGender.MALE:
                            details = Properties.Resources.WarningDetailsAge_FriendlyAdult_Male;
                            break;
                        case eGender.UNKNOWN:
                            details = Properties.Resources.WarningDetailsAge_FriendlyAdult_GenderUnknown;
                            break;
                    }
                    break;
                case ObreZoAlertSubType.AGE_CHANGE:
                    switch (user.gender)
                    {
                        case eGender.FEMALE:
                            details = Properties.Resources.WarningDetailsAge_AgeChange_Female;
                            break;
                        case eGender.MALE:
                            details = Properties.Resources.WarningDetailsAge_AgeChange_Male;
                            break;
                        case eGender.UNKNOWN:
                            details = Properties.Resources.WarningDetailsAge_AgeChange_GenderUnknown;
                            break;
                    }
                    break;
            }

            // Age tags are filled here with the user's age and the two info strings.
            details = details.Replace(DETAILS_TAG_AGE, user.ageInfo.age.ToString());
            // The tags are filled after the estimate paragraph is joined, so tags in either part
            // are covered. A null info string removes its tag, because Replace treats a null
            // replacement as empty.
            details = details.Replace(DETAILS_TAG_AGE_INFO, info);
            details = details.Replace(DETAILS_TAG_AGE_EXTRA_INFO, info2);

            return details;
        }

        /// <summary>
        /// Returns empty when the stranger has no familiarity entry for myUser's account. The text
        /// describes the main activity, then the relation, which depends on friendship and on
        /// whether mutual friends exist.
        /// </summary>
        private static string GetWarningDetailsForStrangers(ObreZoAlert alert, ObreZoUser stranger, ObreZoUser myUser)
        {
            // Familiarity is read from the stranger's side, keyed by the monitored account's uid.
            // stranger and myUser must both be non-null.
            if (!stranger.familiarityInfo.ContainsKey(myUser.uid))
            {
                return string.Empty;
            }

            // The first paragraph is the activity text that GetActivityDescription picks from this
            // familiarity entry, followed by a blank line.
            string sentence_description = GetActivityDescription(stranger.familiarityInfo[myUser.uid]._activity);
            sentence_description = sentence_description + Environment.NewLine + Environment.NewLine;

            switch (stranger.gender)
            {
                case eGender.FEMALE:
                    sentence_description += Properties.Resources.WarningDetailsStrangerRelationPrefix_Female;
                    break;
                case eGender.MALE:
                    sentence_description += Properties.Resources.WarningDetailsStrangerRelationPrefix_Male;
                    break;
                case eGender.UNKNOWN:
                    sentence_description += Properties.Resources.WarningDetailsStrangerRelationPrefix_GenderUnknown;
                    break;
            }

            // A single newline separates the relation prefix from the relation sentence.
            sentence_description += Environment.NewLine;

            // The returned list is treated as the mutual friends of the two uids. It must be
            // non-null, because its Count is read directly.
            List<ObreZoUser> mutualFriends = FacebookThread.repository.GetFriends(myUser.uid, stranger.uid);
            int mutualFriendsNum = mutualFriends.Count;

            // With no mutual friends, the text depends only on whether the two are friends. The
            // mutual-friends tag is filled only in the other branch.
            if (mutualFriendsNum == 0)
            {
                // Example: a stranger who is a friend of the child but shares no mutual friends
                // gets the no-mutuals text. A stranger who is not a friend gets the no-friends
                // text.
                if (stranger.IsFriend(myUser.uid))
                {
                    switch (stranger.gender)
                    {
                        case eGender.FEMALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoMutuals_Female;
                            break;
                        case eGender.MALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoMutuals_Male;
                            break;
                        case eGender.UNKNOWN:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoMutuals_GenderUnknown;
                            break;
                    }
                }
                else
                {
                    switch (stranger.gender)
                    {
                        case eGender.FEMALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriends_Female;
                            break;
                        case eGender.MALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriends_Male;
                            break;
                        case eGender.UNKNOWN:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriends_GenderUnknown;
                            break;
                    }
                }
            }
            else
            {
                if (stranger.IsFriend(myUser.uid))
                {
                    switch (stranger.gender)
                    {
                        case eGender.FEMALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_FriendWithFewMutuals_Female;
                            break;
                        case eGender.MALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_FriendWithFewMutuals_Male;
                            break;
                        case eGender.UNKNOWN:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_FriendWithFewMutuals_GenderUnknown;
                            break;
                    }
                }
                else
                {
                    switch (stranger.gender)
                    {
                        case eGender.FEMALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriendWithFewMutuals_Female;
                            break;
                        case eGender.MALE:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriendWithFewMutuals_Male;
                            break;
                        case eGender.UNKNOWN:
                            sentence_description += Properties.Resources.WarningDetailsStrangerRelation_NoFriendWithFewMutuals_GenderUnknown;
                            break;
                    }
                }

                // Full names are collected for the list, not first names.
                List<string> mutualFriendsNames = new List<string>();
                foreach (ObreZoUser user in mutualFriends)
                {
                    mutualFriendsNames.Add(user.name);
                }

                // At most three mutual friends are listed. With five, two names are shown followed
                // by the few-others text.
                string mutualFriendsSentence = GetSentence(mutualFriendsNames, Math.Min(3, mutualFriendsNames.Count), false, Properties.Resources.EnumerationLogic_FewOthers);

                sentence_description = sentence_description.Replace(DETAILS_TAG_STRANGER_MUTUAL_FRIENDS, mutualFriendsSentence);
            }

            return sentence_description;
        }
        /// <summary>
        /// Picks the single activity with the lowest enum value and a non-zero count, and describes
        /// it with that count. For example, if the source with value 2 has count 5 and the source
        /// with value 7 has count 1, the text is built from value 2 with count 5.
        /// </summary>
        public static string GetActivityDescription(ObreZoUserActivity activity)
        {
            string warning_info = string.Empty;

            // find more important activity
            int enumVal = 20;
            // The starting value 20 sits above the compared values, so the first non-zero entry
            // always replaces it. If every count is zero, it stays 20 and the switch adds text
            // only if 20 is a listed member.
            int activityCount = 0;
            // Any count other than zero counts as activity, so a negative count can also be
            // selected.
            foreach (KeyValuePair<ObreZoUserActivity.eActivitySource, int> kvp in activity.activityCounts)
            {
                if (kvp.Value != 0)
                {
                    int sourceValue = (int)kvp.Key;
                    // Only a strictly lower value wins. The count always comes from the same entry
                    // as the chosen value.
                    if (enumVal > sourceValue)
                    {
                        enumVal = sourceValue;
                        activityCount = kvp.Value;
                    }
                }
            }

            // The chosen value is cast back to the enum. The inbox and outbox sources share one
            // message text.
            switch ((ObreZoUserActivity.eActivitySource)enumVal)
            {
                case ObreZoUserActivity.eActivitySource.INBOX_SOURCE:
                case ObreZoUserActivity.eActivitySource.OUTBOX:
                    // A count of 1 uses the singular text, and larger counts are formatted in.
                    if (activityCount > 1)
                    {
                        // Example: an inbox source with count 4 formats "4" into the message text.
                        // Count 1 gives the singular text.
                        warning_info += string.Format(Properties.Resources.WarningDetailsStrangerActivityMessage, activityCount.ToString());
                    }
                    else
                    {
                        warning_info += Properties.Resources.WarningDetailsStrangerActivityMessage_One;
                    }
                    break;
                case ObreZoUserActivity.eActivitySource.FRIEND_REQUEST:
                    // Friend requests and direct comments use fixed texts and ignore the count.
                    warning_info += Properties.Resources.WarningDetailsStrangerActivityFriendRequest;
                    break;
                case ObreZoUserActivity.eActivitySource.POST_COMMENT_SOURCE_DIRECT:
                    warning_info += Properties.Resources.WarningDetailsStrangerActivityComment;
                    break;
                case ObreZoUserActivity.eActivitySource.POST_LIKE_SAMPLE_DIRECT:
                case ObreZoUserActivity.eActivitySource.POST_LIKE_DIRECT:
                    if (activityCount > 1)
                    {
                        warning_info += string.Format(Properties.Resources.WarningDetailsStrangerActivityLikes, activityCount.ToString());
                    }
                    else
                    {
                        warning_info += Properties.Resources.WarningDetailsStrangerActivityLikes_One;
                    }
                    break;
                case ObreZoUserActivity.eActivitySource.LIKE_DIRECT:
                    if (activityCount > 1)
                    {
                        // Direct likes use their own info texts, separate from the two post-like
                        // sources above.
                        warning_info += string.Format(Properties.Resources.WarningDetailsStrangerActivityLikesInfo, activityCount.ToString());
                    }
                    else
                    {
                        warning_info += Properties.Resources.WarningDetailsStrangerActivityLikesInfo_One;
                    }
                    break;
                case ObreZoUserActivity.eActivitySource.WALL_DIRECT:
                    if (activityCount > 1)
                    {
                        warning_info += string.Format(Properties.Resources.WarningDetailsStrangerActivityWall, activityCount.ToString());
                    }
                    else
                    {
                        warning_info += Properties.Resources.WarningDetailsStrangerActivityWall_One;
                    }
                    break;
                case ObreZoUserActivity.eActivitySource.TAG_PHOTO_DIRECT:
                    if (activityCount > 1)
                    {
                        warning_info += string.Format(Properties.Resources.WarningDetailsStrangerActivityPhotoTag, activityCount.ToString());
                    }
                    else
                    {
                        warning_info += Properties.Resources.WarningDetailsStrangerActivityPhotoTag_One;
                    }
                    break;
            }

            // An empty result stays empty after normalization.
            warning_info = NormalizeText(warning_info);

            return warning_info;
        }

        /// <summary>
        /// Joins up to len words as "A, B and C". When more words exist than len and moreString is
        /// set, the last slot becomes moreString. For example, [A,B,C,D] with len 3 gives "A, B and
        /// " plus moreString.
        /// </summary>
        public static string GetSentence(List<string> words, int len, bool includeQuotes, string moreString)
        {
            string sentence = string.Empty;

            // A null list or len 0 gives an empty string. An empty list with len above 0 also
            // returns empty, because the loop never runs.
            if (words == null || len == 0)
                return sentence;

            // A single word is returned alone, optionally quoted, whatever len is.
            if (words.Count == 1)
            {
                if (includeQuotes)
                    return Properties.Resources.EnumerationLogic_QuoteBegin + words[0] + Properties.Resources.EnumerationLogic_QuoteEnd;
                else
                    return words[0];
            }

            // counter is the index of the word being placed, and it decides which separator
            // follows that word.
            int counter = 0;
            
            // Example: [A,B,C] with len 3 and no moreString: A gets a comma and a space, B gets "
            // and ", and C gets nothing, which gives "A, B and C".
            foreach (string word in words)
            {
                // The counter > 0 check keeps len 1 from replacing the only shown word with
                // moreString.
                if (counter == len - 1 && counter > 0 && words.Count > len && !string.IsNullOrEmpty(moreString))
                {
                    // moreString is appended without quote marks even when includeQuotes is set,
                    // and it ends the sentence.
                    sentence = sentence + moreString;
                    break;
                }

                if (includeQuotes)
                    sentence = sentence + Properties.Resources.EnumerationLogic_QuoteBegin + word + Properties.Resources.EnumerationLogic_QuoteEnd;
                else
                    sentence += word;

                // Items before the second-to-last get a comma, and the second-to-last gets " and
                // ". The last shown item gets no separator.
                if (len > 1)
                {
                    if (counter < len - 2)
                    {
                        // With len 2 no comma is ever added, because counter < 0 never holds.
                        // [A,B] gives "A and B".
                        sentence = sentence + Properties.Resources.EnumerationLogic_Comma + " ";
                    }
                    else if (counter == len - 2)
                    {
                        sentence = sentence + " " + Properties.Resources.EnumerationLogic_And + " ";
                    }
                }

                counter++;
            }

            return sentence;
        }

        /// <summary>
        /// Summary form, built with no count and unknown gender, then tag-filled from sender and
        /// account.
        /// </summary>
        public static string getRestrictionSubTypeSummaryName(ObreZoAlert alert)
        {
            // The summary text ignores count and gender, so 0 and UNKNOWN only fill the
            // parameters.
            string result = GetWarningStringBySubType(alert.alertSubType, true, 0, eGender.UNKNOWN);
            ObreZoUser sender;
            FacebookThread.repository.getUser(alert.uid, out sender);

            ObreZoMyUser recipient = FacebookThread.repository.GetMyUser(alert.accountID);

            // The three-argument AdaptString fills the sender's tags first and the account's
            // my-first-name tag after that.
            result = AdaptString(result, sender, recipient);

            return result;
        }

        /// <summary>
        /// Returns the long subtype text for number grouped warnings, tag-filled the same way as
        /// the summary. The account from GetMyUser must be non-null, because its gender picks the
        /// gendered text.
        /// </summary>
        public static string getRestrictionSubTypeDetailsName(ObreZoAlert alert, int number)
        {
            ObreZoUser sender;
            FacebookThread.repository.getUser(alert.uid, out sender);

            ObreZoMyUser recipient = FacebookThread.repository.GetMyUser(alert.accountID);

            // The long form is gendered by the monitored account's gender.
            string result = GetWarningStringBySubType(alert.alertSubType, false, number, recipient.gender);

            result = AdaptString(result, sender, recipient);

            return result;
        }

        /// <summary>
        /// Maps the three severity levels to their resource labels. Any other value gives an empty
        /// string, which leaves the e-mail severity line with only its label.
        /// </summary>
        public static string SeverityToString(ObreZoAlertSeverity severity)
        {
            switch (severity)
            {
                case ObreZoAlertSeverity.HIGH:
                    return Properties.Resources.SeverityHigh;
                case ObreZoAlertSeverity.MEDIUM:
                    return Properties.Resources.SeverityMedium;
                case ObreZoAlertSeverity.LOW:
                    return Properties.Resources.SeverityLow;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the notification e-mail. The subject and the greeting or severity header are
        /// produced only when includeSubject is set. Without it, the body starts directly at the
        /// suspect or time line.
        /// </summary>
        public static void createEmail(ObreZoAlert alert, int expectedWarningCount, bool includeSubject, out string subject, out string body)
        {
            // Both outputs start empty, so a call without includeSubject returns an empty subject.
            subject = string.Empty;
            body = string.Empty;

            ObreZoUser user;
            // user.name is read right below without any condition, so the repository must supply a
            // user for the alert's uid even when that uid is zero or less.
            FacebookThread.repository.getUser(alert.uid, out user);

            // me is read only for the greeting inside the includeSubject block and for the
            // source-link line.
            ObreZoMyUser me = FacebookThread.repository.GetMyUser(alert.accountID);

            string suspectName = user.name;

            if (includeSubject)
            {
                subject = Properties.Resources.ProductNameUI + " " + Properties.Resources.NotificationSubject1 + " ";
            }
            // The summary form of the type text is used for the subject and again for the reason
            // line.
            string warningType = GetWarningStringByType(alert.alertType, true);
            if (includeSubject)
            {
                subject = subject + warningType;
            }

            if (includeSubject)
            {
                // The greeting is formatted with the account holder's first name.
                body = string.Format(Properties.Resources.EmailPrefix, me.firstName);

                body = body + Environment.NewLine + Environment.NewLine +
                            Properties.Resources.EmailSeverity + " " + SeverityToString(alert.severity) + Environment.NewLine;

                // Only the greeting and severity part is normalized here. The suspect, time,
                // reason and details lines appended below get no NormalizeText pass.
                body = NormalizeText(body);
            }

            // A uid of zero or less means no suspect, so both the suspect line and the warning
            // count in the subject are left out.
            if (alert.uid > 0)
            {
                if (includeSubject && expectedWarningCount > 1)
                {
                    // Example: uid 42 with 3 expected warnings adds the count text with "3" to the
                    // subject. A count of 1 or less adds nothing.
                    subject = subject + " " + string.Format(Properties.Resources.EmailSubjectWarningCount, expectedWarningCount.ToString());
                }

                // The suspect line is added even when includeSubject is false.
                body = body + string.Format(Properties.Resources.EmailSuspect, suspectName) + Environment.NewLine;
            }

            // The creation time is shown in local time, formatted by the current culture.
            body = body + string.Format(Properties.Resources.EmailWarningTime, alert.creationTime.ToLocalTime().ToString()) + Environment.NewLine;

            // The reason line appears only for grouped warnings, meaning a count above 1.
            if (expectedWarningCount > 1)
            {
                body = body + Properties.Resources.EmailReason + " " + warningType + Environment.NewLine;
            }

            // The title markers around the original-message heading in stored details are replaced
            // by the plain heading text for e-mail.
            if (!string.IsNullOrEmpty(alert.details.text))
                body = body + Environment.NewLine + Properties.Resources.EmailDetails + Environment.NewLine + alert.details.text.Replace("[SEVERITY_IMAGE_TITLE] " + Properties.Resources.OriginalMessage + "[SEVERITY_IMAGE_TITLE_END]", Properties.Resources.OriginalMessage);

            // The source-link line is formatted with the URL and the account's first name, so me
            // must be non-null whenever a source URL is present.
            if (!string.IsNullOrEmpty(alert.sourceUrl))
                body = body + Environment.NewLine + Environment.NewLine + string.Format(Properties.Resources.EmailOriginalMessageLink, alert.sourceUrl, me.firstName) + Environment.NewLine;
        }
    }

}
