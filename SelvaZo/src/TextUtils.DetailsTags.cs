namespace SelvaZo
{
    /// <summary>
    /// The placeholders that the warning and e-mail texts hold and GetWarningDetails / AdaptString
    /// fill in.
    /// </summary>
    public partial class TextUtils
    {
        public static string DETAILS_TAG_MY_FIRST_NAME = "[MY_FIRST_NAME]";
        public static string DETAILS_TAG_VICTIM_FIRST_NAME = "[VICTIM_FIRST_NAME]";
        public static string DETAILS_TAG_SUSPECT_FIRST_NAME = "[SUSPECT_FIRST_NAME]";
        public static string DETAILS_TAG_STRANGER_NAME = "[STRANGER_NAME]";
        public static string DETAILS_TAG_STRANGER_INFO = "[STRANGER_INFO]";
        public static string DETAILS_TAG_STRANGER_PERSONAL_INFORMATION = "[STRANGER_PERSONAL_INFORMATION]";
        public static string DETAILS_TAG_STRANGER_MUTUAL_FRIENDS = "[STRANGER_MUTUAL_FRIENDS]";
        public static string DETAILS_TAG_ORIGINAL_MESSAGE = "[ORIGINAL_MESSAGE]";
        public static string DETAILS_TAG_CAT_LINK = "[CAT_LINK]";
        public static string DETAILS_TAG_CAT_NAME = "[CAT_NAME]";
        public static string DETAILS_TAG_CAT_NAME_LINK = "[CAT_NAME_LINK]";
        public static string DETAILS_TAG_AGE = "[AGE]";
        public static string DETAILS_TAG_AGE_INFO = "[AGE_INFO]";
        public static string DETAILS_TAG_AGE_EXTRA_INFO = "[AGE_EXTRA_INFO]";
    }
}
