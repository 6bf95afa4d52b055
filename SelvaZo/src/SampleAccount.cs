using System;
using System.Collections.Generic;
using System.Globalization;
using SelvaZo.Properties;

namespace SelvaZo
{
    /// <summary>
    /// The sample account that the "see demo" choice opens: a monitored girl with four contacts,
    /// the policy that RunFirst gives a minor, one sample link and the alerts that Inspector's own
    /// rules raise on them. Its ids are negative, so no poller scans it, and its pictures are the
    /// sample_* files that the desktop program writes to the images folder.
    /// </summary>
    public static class SampleAccount
    {
        private const string SampleUrl = "http://sample.example/free-gift";

        /// <summary>
        /// Creates the sample account unless it is stored already.
        /// </summary>
        public static void CreateOnce()
        {
            long acc = ObreZoUser.SAMPLE_ACCOUNT_UID;
            DataRepository repository = FacebookThread.repository;
            if (repository.IsProtectedAccount(acc))
                return;

            repository.SetFirstTimeState(acc, FirstTimeHandler.eFirstTimeState.DONE);
            ObreZoMyUser myUser = repository.GetMyUser(acc);
            describe(myUser, Resources.Sample_Account_User_Name_First, Resources.Sample_Account_User_Name_Family, eGender.FEMALE, 13, "sample_account_square.bmp", "sample_account_large.png");
            myUser.ageInfo.realAge = myUser.ageInfo.age;
            myUser.ageInfo.realBirthday = myUser.ageInfo.birthday;
            myUser.SetFamiliairty(acc, ObreZoFamiliarity.eFamiliartity.SELF);

            // A stranger who writes in private, and three friends who are friends of each other.
            ObreZoUser stranger = addContact(acc - 1, Resources.Sample_User_1_Female_First, Resources.Sample_User_1_Female_Last, eGender.FEMALE, 15, "sample_female_1", ObreZoFamiliarity.eFamiliartity.STRANGER);
            ObreZoUser friend = addContact(acc - 2, Resources.Sample_User_2_Female_First, Resources.Sample_User_2_Female_Last, eGender.FEMALE, 13, "sample_female_2", ObreZoFamiliarity.eFamiliartity.FRIEND);
            ObreZoUser boy1 = addContact(acc - 3, Resources.Sample_User_1_Male_First, Resources.Sample_User_1_Male_Last, eGender.MALE, 14, "sample_male_1", ObreZoFamiliarity.eFamiliartity.FRIEND);
            ObreZoUser boy2 = addContact(acc - 4, Resources.Sample_User_2_Male_First, Resources.Sample_User_2_Male_Last, eGender.MALE, 13, "sample_male_2", ObreZoFamiliarity.eFamiliartity.FRIEND);
            repository.AddFriendshipRelations(acc, friend.uid, new HashSet<string> { friend.uid + "->" + boy1.uid, boy1.uid + "->" + boy2.uid });

            // Nothing scans the sample, so no type stays shown as scanning.
            FacebookThread.policyManager.RunFirst(acc);
            foreach (ObreZoAlertType type in Enum.GetValues(typeof(ObreZoAlertType)))
                FacebookThread.policyManager.SetScanningState(acc, type, false);

            ObreZoUrl url = new ObreZoUrl { url = SampleUrl, isMalicious = true, firstTime = DateTime.UtcNow };
            url.dictUIDs[stranger.uid] = new ObreZoURLContext { id = stranger.uid, idType = StringEnum.GetStringValue(EN_STRINGS.STRING_UID),
                accountID = acc, msg = Resources.Sample_User_1_Female_Warning_2, creationTime = DateTime.UtcNow };
            repository.urlRepository.AppendSampleUrl(url);

            // The stranger writes bad words in private, with a grown-up's estimated age on a
            // child's profile, and sends the link; the friend writes bad words on the wall.
            Inspector inspector = new Inspector(acc);
            repository.setUserActivity(acc, stranger.uid, ObreZoUserActivity.eActivitySource.INBOX_SOURCE, DateTime.UtcNow);
            repository.SetEstimatedAge(acc, stranger.uid, 35);
            inspector.inspectText(stranger.uid, new ObreZoTextObject("message", Resources.Sample_User_1_Female_Warning_1), ObreZoAlertSubType.VERBAL_ABUSE_ON_INBOX, string.Empty);
            inspector.inspectStrangerInteraction(stranger, FacebookThread.policyManager.GetAccountPolicy(acc));
            inspector.inspectAgeMismatch(stranger);
            inspector.inspectText(friend.uid, new ObreZoTextObject("message", Resources.Sample_User_2_Female_Warning_1), ObreZoAlertSubType.VERBAL_ABUSE_ON_WALL, string.Empty);
            Inspector.inspectUrl(url);

            repository.save();
            FacebookThread.policyManager.save();
        }

        private static ObreZoUser addContact(long uid, string firstName, string familyName, eGender gender, int age, string picture, ObreZoFamiliarity.eFamiliartity familiarity)
        {
            ObreZoUser user = new ObreZoUser();
            user.uid = uid;
            describe(user, firstName, familyName, gender, age, picture + "_square.png", picture + "_large.png");
            user.SetFamiliairty(ObreZoUser.SAMPLE_ACCOUNT_UID, familiarity);
            FacebookThread.repository.appendUser(user);
            return user;
        }

        private static void describe(ObreZoUser user, string firstName, string familyName, eGender gender, int age, string squarePicture, string largePicture)
        {
            user.firstName = firstName;
            user.name = firstName + " " + familyName;
            user.gender = gender;
            user.ageInfo.age = age;
            user.ageInfo.birthday = ObreZoUserAge.getBirthdayByAge(age);
            user.ageInfo.birthdayDate = user.ageInfo.birthday.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            FacebookThread.repository.appendImage(new ObreZoImage { id = user.uid, isBigger = false, fileName = squarePicture });
            FacebookThread.repository.appendImage(new ObreZoImage { id = user.uid, isBigger = true, fileName = largePicture });
        }
    }
}
