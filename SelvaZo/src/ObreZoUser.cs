/*
 * Holds a contact's name fields, gender, age data, locations, affiliations, companies, schools,
 * text attributes and one familiarity record per monitored account, and saves or restores them
 * through the DataObject XML buffer. updateDataToXml has each child object write its XML before
 * attaching it and puts the familiarity records in the child list. updateDataFromXml reads them
 * back, loading firstName before name so the name setter can derive familyName. CopyUserTo merges
 * one user into another, and Clone builds on it. The friendship, intimacy and age queries look up
 * the familiarityInfo entry keyed by the account ID, and give false or a default when there is
 * none.
 */
namespace SelvaZo {
using System;
using System.Collections.Generic;

/// <summary>
/// A contact's profile, age data and per-account familiarity with the child, persisted as XML.
/// </summary>
public class ObreZoUser : DataObject, ICloneable
{
        /// <summary>
        /// Backing fields for the properties below; initMembers sets the strings to empty and the
        /// gender to UNKNOWN, so none of them is null on a new user.
        /// </summary>
        private string _name;
        private string _firstName;
        private string _familyName;
        private eGender _gender;
        private string _profileUrl;
        /// <summary>
        /// The user's identity: Equals and GetHashCode use only this value, which stays 0 until it
        /// is set or loaded.
        /// </summary>
        public long uid;
        /// <summary>
        /// Keyed by each text object's tag name; CopyUserTo copies only entries that keep this
        /// rule.
        /// </summary>
        public Dictionary<String, ObreZoTextObject> textAttributes;
        /// <summary>
        /// Saved as the boolean's string form and read back by lowercasing it and comparing it with
        /// ObreZoStrings.TRUE.
        /// </summary>
        private Boolean _isNew = false;

        /// <summary>
        /// Also exposed through AgeInfo; CopyUserTo replaces the destination's instance with a
        /// clone.
        /// </summary>
        public ObreZoUserAge ageInfo;
        public ObreZoUserLocation locationCurrent;
        public ObreZoUserLocation locationHometown;
        public ObreZoAffiliationList affiliationList;
        public ObreZoTextList companies;
        public ObreZoTextList education;
        /// <summary>
        /// One record per monitored account, keyed by the account ID that is also stored in the
        /// record's loggedInUID.
        /// </summary>
        public Dictionary<long, ObreZoFamiliarity> familiarityInfo;
        /// <summary>
        /// Sentinel UIDs, negative so they cannot clash with real network IDs.
        /// </summary>
        public static long UNKNOWN_UID = -1000;
        public static long SAMPLE_ACCOUNT_UID = -2000;

        public static ObreZoUser CreateUnknownUser()
        {
            ObreZoUser user = new ObreZoUser();
            user.uid = UNKNOWN_UID;
            // firstName is set before name so the name setter can use it. The match is
            // case-sensitive, so "unknown" is not found in "Unknown User" and familyName becomes
            // "Unknown User".
            user.firstName = "unknown";
            user.name = "Unknown User";
            return user;
        }

        /// <summary>
        /// Setting name also works out familyName by removing firstName from it, so set firstName
        /// first. Example: firstName "Ann", name "Ann Lee" gives familyName "Lee".
        /// </summary>
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // A null or empty name is stored, but familyName keeps its previous value.
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }
                // Only the first occurrence of firstName is removed. If firstName is empty or not
                // found, the whole name is used: firstName "Bo" with name "Ann Lee" gives
                // familyName "Ann Lee".
                familyName = String.IsNullOrEmpty(firstName) || !_name.Contains(firstName) ? _name : _name.Remove(_name.IndexOf(firstName), firstName.Length);
                // Trim drops the space left behind: "Ann Lee" minus "Ann" is " Lee", which becomes
                // "Lee".
                familyName = familyName.Trim();
            }
        }

        public string firstName
        {
            get
            {
                return _firstName;
            }

            set
            {
                _firstName = value;
            }
        }

        public string familyName
        {
            get
            {
                return _familyName;
            }

            set
            {
                _familyName = value;
            }
        }

        public eGender gender
        {
            get
            {
                return _gender;
            }

            set
            {
                this._gender = value;
            }
        }

        public string profileUrl
        {
            get
            {
                return _profileUrl;
            }

            set
            {
                this._profileUrl = value;
            }
        }

        /// <summary>
        /// A zeroed updateTime loses to any later time when CopyUserTo merges records for the same
        /// account.
        /// </summary>
        public void ResetUpdateTime()
        {
            foreach (ObreZoFamiliarity familiarity in familiarityInfo.Values)
            {
                familiarity.updateTime = 0;
            }
        }

        /// <summary>
        /// False when the user has no familiarity record for this account.
        /// </summary>
        public bool IsFriendlyAdult(long accountID)
        {
            if (familiarityInfo != null && 
                familiarityInfo.ContainsKey(accountID) && 
                familiarityInfo[accountID].isFriendlyAdult)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the stored status only; an account with no record counts as not a friend.
        /// </summary>
        public bool IsFriend(long accountID)
        {
            if (familiarityInfo != null && 
                familiarityInfo.ContainsKey(accountID) && 
                (familiarityInfo[accountID].eFamiliartityStatus == ObreZoFamiliarity.eFamiliartity.FRIEND))
            {
                return true;
            }
            return false;
        }

        public bool isNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// Same lookup as IsFriend, but matches the FORMER_FRIEND status.
        /// </summary>
        public bool IsFormerFriend(long accountID)
        {
            if (familiarityInfo != null
                && familiarityInfo.ContainsKey(accountID)
                && (familiarityInfo[accountID].eFamiliartityStatus == ObreZoFamiliarity.eFamiliartity.FORMER_FRIEND))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads and writes the same object as the public ageInfo field.
        /// </summary>
        public ObreZoUserAge AgeInfo
        {
            get { return ageInfo; }
            set { this.ageInfo = value; }
        }

        public ObreZoUser() : 
            base(obreZoUser) 
        {	
          // Every child object and collection gets a fresh instance here, so the XML methods and
          // the queries can use them without null checks.
          initMembers();
        }

       private void initMembers()
        {
            _gender = eGender.UNKNOWN;
            _firstName = String.Empty;
            _name = String.Empty;
            _familyName = String.Empty;
            _profileUrl = String.Empty;

            ageInfo = new ObreZoUserAge();
            locationCurrent = new ObreZoUserLocation(obreZoLocationCurrent);
            locationHometown = new ObreZoUserLocation(obreZoLocationHometown);
            textAttributes = new Dictionary<string, ObreZoTextObject>();
            affiliationList = new ObreZoAffiliationList();
            this.companies = new ObreZoTextList(obreZoUserData_company);
            this.education = new ObreZoTextList(obreZoUser_education);
            this.familiarityInfo = new Dictionary<long, ObreZoFamiliarity>();
        }

        /// <summary>
        /// Users are equal when their uid matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The is test is also false for null, so Equals(null) returns false.
            if (!(obj is ObreZoUser))
            {
                return false;
            }
            return (((ObreZoUser)obj).uid.Equals(uid));
        }

	    public override int GetHashCode()
        {
            // Equal users share their uid, so the hash is the uid's.
            return uid.GetHashCode();
        }

        /// <summary>
        /// Merges this user into destinationUser. Strings and locations are copied only when not
        /// empty, and familiarity records for the same account are combined rather than replaced.
        /// </summary>
        public virtual void CopyUserTo(ObreZoUser destinationUser)
        {
            // copy strings:
            if (!String.IsNullOrEmpty(firstName))
            {
                // familyName is copied only together with firstName, so the two stay consistent on
                // the destination.
                destinationUser.firstName = String.Copy(this.firstName);
                destinationUser.familyName = String.Copy(this.familyName);
            }
            if (!String.IsNullOrEmpty(this.name))
            {
                // Writing _name directly skips the name setter, so the destination's familyName is
                // not recomputed and comes from the copy above.
                destinationUser._name = String.Copy(this._name);
            }
            // Gender and isNew are copied even when this user's values are defaults, so an UNKNOWN
            // gender overwrites a known one.
            destinationUser.gender = this.gender;
            if (!String.IsNullOrEmpty(this.profileUrl))
            {
                destinationUser.profileUrl = String.Copy(this.profileUrl);
            }

            destinationUser.isNew = this.isNew;

            // copy objects:
            destinationUser.uid = this.uid;
            // Age is taken from the destination into this user first, then cloned back. This
            // user's age object is changed as a side effect.
            if (destinationUser.ageInfo.age > 0)
            {
                // Whenever the destination has a positive declared age, it overrides this user's:
                // destination 14 and source 16 leave both users at 14.
                this.ageInfo.age = destinationUser.ageInfo.age;
                this.ageInfo.birthday = destinationUser.ageInfo.birthday;
            }
            // A real age is copied from the destination only when this user does not have one.
            if (destinationUser.ageInfo.realAge > 0 && this.ageInfo.realAge <= 0)
            {
                this.ageInfo.realAge = destinationUser.ageInfo.realAge;
                this.ageInfo.realBirthday = destinationUser.ageInfo.realBirthday;
            }
            // The destination always receives the result of Clone, never this user's own ageInfo
            // instance.
            destinationUser.ageInfo = (ObreZoUserAge)this.ageInfo.Clone();
            // An empty location leaves the destination's existing location in place.
            if (!this.locationCurrent.IsEmpty())
            {
                destinationUser.locationCurrent = (ObreZoUserLocation)this.locationCurrent.Clone();
            }
            if (!this.locationHometown.IsEmpty())
            {
                destinationUser.locationHometown = (ObreZoUserLocation)this.locationHometown.Clone();
            }
           
            // Clones are collected before any are stored; entries with other tags already on the
            // destination are kept, and same-tag entries are replaced.
            List<ObreZoTextObject> clonedTexts = new List<ObreZoTextObject>();
            foreach (KeyValuePair<String, ObreZoTextObject> pair in textAttributes)
            {
                // Only entries whose key matches their own tag name are copied, because the
                // destination stores them by tag name.
                if (pair.Key != pair.Value._tagName)
                {
                    continue;
                }
                else
                {
                    clonedTexts.Add((ObreZoTextObject)pair.Value.Clone());
                }
            }
            foreach (ObreZoTextObject textObject in clonedTexts)
            {
                destinationUser.textAttributes[textObject._tagName] = textObject;
            }

            // Affiliations, companies and schools replace the destination's lists even when they
            // are empty, unlike the strings and locations above.
            destinationUser.affiliationList = (ObreZoAffiliationList)this.affiliationList.Clone();

            destinationUser.companies = (ObreZoTextList)this.companies.Clone();
            destinationUser.education = (ObreZoTextList)this.education.Clone();

            {
                // Records are cloned first, so a record newly added to the destination is not the
                // same object as this user's record.
                List<ObreZoFamiliarity> clonedFamiliarities = new List<ObreZoFamiliarity>();
                foreach (ObreZoFamiliarity facebookFamiliarity in this.familiarityInfo.Values)
                {
                    clonedFamiliarities.Add((ObreZoFamiliarity)facebookFamiliarity.Clone());
                }
                foreach (ObreZoFamiliarity fam in clonedFamiliarities)
                {
                    // For an account present in both users, activities are added together and the
                    // later updateTime is kept.
                    if (destinationUser.familiarityInfo.ContainsKey(fam.loggedInUID))
                    {
                        ObreZoFamiliarity existing = destinationUser.familiarityInfo[fam.loggedInUID];
                        // The destination's existing record is updated in place, and this user's
                        // activity is added into it.
                        existing._activity.AddActivity(fam._activity);
                        if (fam.updateTime.CompareTo(existing.updateTime) > 0)
                        {
                            existing.updateTime = fam.updateTime;
                        }
                        continue;
                    }
                    // An account the destination lacks gets the cloned record as it is.
                    destinationUser.familiarityInfo[fam.loggedInUID] = fam;
                }
            }
        }

        public virtual object Clone()
        {
            ObreZoUser newObj = new ObreZoUser();
            // The new user starts from initMembers defaults, so fields this user leaves empty stay
            // empty on the clone.
            CopyUserTo(newObj);
            // Builds the XML buffer right away so the clone can be saved immediately.
            newObj.updateDataToXml();
            return newObj;
        }

        /// <summary>
        /// Tells the caller which source the age returned by getAge came from.
        /// </summary>
        public enum eAgeType
        {
            REAL,
            ESTIMATED,
            DECLARED
        }

        /// <summary>
        /// A real age always wins. If estimation is on and an estimate was made for the account (or
        /// for any account when the ID is -1), or no age was declared, the estimate is used.
        /// Otherwise the larger of the declared and estimated ages is returned. Example: declared
        /// 15 and estimated 17 gives 17, ESTIMATED.
        /// </summary>
        public Int32 getAge(long accountID, bool bApplyAgeEstimation, out eAgeType ageType)
        {
            // Starts from the declared age, which a real age or an estimate can replace below.
            int returnAge = ageInfo.age;
            if (ageInfo.realAge > 0)
            {
                ageType = eAgeType.REAL;
                returnAge = ageInfo.realAge;
                return returnAge;
            }
            if (bApplyAgeEstimation)
            {
                bool bUseEstimatedAge = false;
                // An account ID of -1 means any account with an estimate flagged is enough.
                if (accountID == -1)
                {
                    foreach (ObreZoFamiliarity familiarity in familiarityInfo.Values)
                    {
                        if (familiarity.haveEstimatedAge)
                        {
                            bUseEstimatedAge = true;
                            break;
                        }
                    }
                }
                else if (familiarityInfo.ContainsKey(accountID) && familiarityInfo[accountID].haveEstimatedAge)
                {
                    bUseEstimatedAge = true;
                }
                // With no declared age the estimate is used even if none was flagged: declared 0
                // and estimated 0 returns 0 as ESTIMATED.
                if (bUseEstimatedAge || returnAge <= 0)
                {
                    ageType = eAgeType.ESTIMATED;
                    returnAge = ageInfo.estimatedAge;
                }
                else
                {
                    // A tie counts as ESTIMATED: declared 16 and estimated 16 returns 16 as
                    // ESTIMATED.
                    if (returnAge > ageInfo.estimatedAge)
                    {
                        ageType = eAgeType.DECLARED;
                    }
                    else
                    {
                        ageType = eAgeType.ESTIMATED;
                    }

                    returnAge = Math.Max(returnAge, ageInfo.estimatedAge);
                }
            }
            else
            {
                // Without estimation the declared age is returned as it is, even when it is 0 or
                // negative.
                ageType = eAgeType.DECLARED;
            }
            return returnAge;
        }

        public override string ToString()
        {
            return this.name;
        }

        public Boolean isPrivateDirect(long accountID)
        {
            // True only when a record exists for the account and its private-direct activity rate
            // is above zero.
            return this.familiarityInfo.ContainsKey(accountID) && this.familiarityInfo[accountID]._activity.ActivityRate(ObreZoUserActivity.eIntimacyLevel.PRIVATE_DIRECT) > 0;
        }

        public Boolean isPublicDirect(long accountID)
        {
            return this.familiarityInfo.ContainsKey(accountID) && this.familiarityInfo[accountID]._activity.ActivityRate(ObreZoUserActivity.eIntimacyLevel.PUBLIC_DIRECT) > 0;
        }

        public Boolean isPublic(long accountID)
        {
            if (this.familiarityInfo.ContainsKey(accountID))
            {
                ObreZoFamiliarity fam = this.familiarityInfo[accountID];
                // Public-direct activity also counts as public, so a user with only public-direct
                // activity returns true here and in isPublicDirect.
                return ((fam._activity.ActivityRate(ObreZoUserActivity.eIntimacyLevel.PUBLIC) > 0) || (fam._activity.ActivityRate(ObreZoUserActivity.eIntimacyLevel.PUBLIC_DIRECT) > 0));
            }
            return false;
        }

        /// <summary>
        /// -2 marks the cached count as stale; -1 entries are left as they are.
        /// </summary>
        public void CleanCacheNumOfMutualFriends()
        {
            foreach (ObreZoFamiliarity fam in familiarityInfo.Values)
            {
                if (fam.cachedNumOfMutualFriends != -1)
                {
                    fam.cachedNumOfMutualFriends = -2;
                }
            }
        }

        public string getActivityInfo()
        {
            // Returns the same empty string for every user.
            return String.Empty;
        }

        protected internal override void updateDataToXml()
        {
            init();
            try
            {
                // The child list is emptied after init so that familiarity records are not added
                // twice by repeated calls.
                _listObjects.Clear();
                setData(ObreZoUrl.obreZoUserName, name);
                setData(ObreZoUrl.obreZoUserFirstName, firstName);
                setData(ObreZoUrl.obreZoUserUID, uid.ToString());
                String gender;

                // Gender is stored as ObreZoStrings text; any value other than FEMALE or MALE is
                // written as UNKNOWN.
                switch (this.gender)
                {
                    case eGender.FEMALE:
                        gender = ObreZoStrings.FEMALE;
                        break;
                    case eGender.MALE:
                        gender = ObreZoStrings.MALE;
                        break;
                    case eGender.UNKNOWN:
                    default:
                        gender = ObreZoStrings.UNKNOWN;
                        break;
                }

                setData(ObreZoUrl.obreZoUserGender, gender);
                setData(ObreZoUrl.obreZoUserProfilePic, profileUrl);
                setData(ObreZoUrl.obreZoUserIsNew, isNew.ToString());

                // Children refresh their own buffers first; setData then attaches them, so the
                // stored copies hold current values.
                ageInfo.updateDataToXml();
                locationCurrent.updateDataToXml();
                locationHometown.updateDataToXml();
                affiliationList.updateDataToXml();
                companies.updateDataToXml();
                education.updateDataToXml();

                setData(ageInfo);
                setData(locationCurrent);
                setData(locationHometown);
                setData(affiliationList);
                setData(companies);
                setData(education);
                foreach (ObreZoTextObject textObject in textAttributes.Values)
                {
                    setData(textObject);
                }
                // Familiarity records go into the child list, which updateDataFromXml scans for
                // ObreZoFamiliarity objects.
                foreach (ObreZoFamiliarity familiarity in familiarityInfo.Values)
                {
                    _listObjects.Add(familiarity);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the buffer may hold only the values
                // written before it.
                Tracer.Debug(ex);
            }
        }

        protected internal override void updateDataFromXml()
        {
            // firstName must be loaded before name, because the name setter works out familyName
            // from it.
            this.firstName = this.getData(ObreZoUrl.obreZoUserFirstName);
            this.name = this.getData(ObreZoUrl.obreZoUserName);
            // Throws if the UID is missing; callers rely on every stored user having one.
            this.uid = Int64.Parse(this.getData(ObreZoUrl.obreZoUserUID));
            String genderText = getData(ObreZoUrl.obreZoUserGender);
            // Missing or unrecognized gender text loads as UNKNOWN.
            switch (genderText)
            {
                    case ObreZoStrings.FEMALE:
                        gender = eGender.FEMALE;
                        break;
                    case ObreZoStrings.MALE:
                        gender = eGender.MALE;
                        break;
                    case ObreZoStrings.UNKNOWN:
                    default:
                        gender = eGender.UNKNOWN;
                        break;
            }
            profileUrl = this.getData(ObreZoUrl.obreZoUserProfilePic);
            // Throws if the isNew field is missing, because ToLower is called on the value that
            // getData returns.
            isNew = getData(ObreZoUrl.obreZoUserIsNew).ToLower().Equals(ObreZoStrings.TRUE);
            // Each child is passed by ref, so getData can fill it or replace it with the stored
            // object.
            getData(ref ageInfo);
            getData(ref locationCurrent);
            getData(ref locationHometown);
            getData(ref affiliationList);
            getData(ref companies);
            getData(ref education);

            foreach (KeyValuePair<String, DataObject> kvp in this._dictObjects)
            {
                // An exact type check, so subclasses of ObreZoTextObject found among the stored
                // objects are not added.
                if (kvp.Value.GetType() == typeof(ObreZoTextObject))
                {
                    ObreZoTextObject textObject = kvp.Value as ObreZoTextObject;
                    // Only text attributes not already present are added, so existing entries win
                    // over stored ones.
                    if (!this.textAttributes.ContainsKey(kvp.Key))
                    {
                        this.textAttributes.Add(kvp.Key, textObject);
                    }
                }
            }
			// The records are rebuilt from the stored data alone; Dictionary.Add throws if two
			// stored records share a loggedInUID.
			this.familiarityInfo.Clear();
			foreach (DataObject dataObject in this._listObjects)
	        {
                if (dataObject.GetType() == typeof(ObreZoFamiliarity))
                {
                    ObreZoFamiliarity familiarity = dataObject as ObreZoFamiliarity;
                    this.familiarityInfo.Add(familiarity.loggedInUID, familiarity);
                }
	        }
			// Runs only after every value and child has been read out of the buffer.
			ClearXMLData();
        }

        public void SetFamiliairty(long accountID, ObreZoFamiliarity.eFamiliartity familiarity)
        {
            // An existing record keeps its activity and times; only its status changes.
            if (familiarityInfo.ContainsKey(accountID))
            {
                this.familiarityInfo[accountID].eFamiliartityStatus = familiarity;
            }
            else
            {
                // A new record gets loggedInUID set to the account ID, so its key and its own ID
                // match.
                ObreZoFamiliarity fam = new ObreZoFamiliarity();
                fam.loggedInUID = accountID;
                fam.eFamiliartityStatus = familiarity;
                this.familiarityInfo[accountID] = fam;
            }
        }

        /// <summary>
        /// Adds each affiliation, company and school name with a count of 1, keeping any count
        /// already in freqDict. Returns false if an exception occurred.
        /// </summary>
        public override bool ExtractWordFreq(System.Collections.Generic.Dictionary<String, int> freqDict)
        {
            try
            {
                foreach (ObreZoUserAffiliation affiliation in this.affiliationList.affiliations)
                {
                    if (affiliation != null && affiliation.network != null && !String.IsNullOrEmpty(affiliation.network.text))
                    {
                        // Words already present keep their count: a word already at 3 stays 3 and
                        // is not incremented.
                        if (!freqDict.ContainsKey(affiliation.network.text))
                        {
                            freqDict[affiliation.network.text] = 1;
                        }
                    }
                }
                // An exception in any of the loops, for example from a null entry, is caught
                // below, and the method returns false after adding only the words before it.
                foreach (ObreZoTextObject txtObj in companies.list)
                {
                    if (!String.IsNullOrEmpty(txtObj.text) && !freqDict.ContainsKey(txtObj.text))
                    {
                        freqDict[txtObj.text] = 1;
                    }
                }

                foreach (ObreZoTextObject txtObj in education.list)
                {
                    if (!String.IsNullOrEmpty(txtObj.text) && !freqDict.ContainsKey(txtObj.text))
                    {
                        freqDict[txtObj.text] = 1;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            } 
            return false;
        }
    }
}
