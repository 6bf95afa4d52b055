using System;
using System.Reflection;

namespace SelvaZo
{
    /// <summary>
    /// Fixed values stored in the data files.
    /// </summary>
    public static class ObreZoStrings
    {
        public const string FEMALE = "female";
        public const string MALE = "male";
        public const string UNKNOWN = "unknown";
        // Compared with a lower-cased bool.ToString().
        public const string TRUE = "true";
        // The id type of a link context seen from a user; UrlRepository writes it through
        // EN_STRINGS.STRING_UID, which has this value.
        public const string TAG_FZID_USER = "uid";
    }

    /// <summary>
    /// Strings of the link store, each read with StringEnum.GetStringValue.
    /// </summary>
    public enum EN_STRINGS
    {
        [StringValue("")] STRING_Null,
        [StringValue("https://")] STRING_CHAR_HTTPS,
        [StringValue("http://")] STRING_CHAR_HTTP,
        [StringValue("www.")] STRING_CHAR_WWW,
        [StringValue("www2.")] STRING_CHAR_WWW2,
        [StringValue("/")] STRING_SLASH,
        [StringValue("\\")] STRING_BACK_SLASH,
        [StringValue("Invalid URI: The hostname could not be parsed.")] STRING_INVALID_URL,
        [StringValue("HEAD")] STRING_HTTP_HEAD,
        [StringValue("GET")] STRING_HTTP_GET,
        [StringValue(ObreZoStrings.TAG_FZID_USER)] STRING_UID,
        [StringValue("gid")] STRING_GID,
        [StringValue("page_id")] STRING_PAGEID,
        [StringValue("Malware")] STRING_Malware,
        [StringValue("Malware Deposits")] STRING_MalwareDepocsits,
        [StringValue("Trojan")] STRING_Trojan,
        [StringValue("Phishing")] STRING_Phishing,
        [StringValue("Scam")] STRING_Scam,
        [StringValue("Adult")] STRING_Adult,
        [StringValue("|")] STRING_PIPE,
        [StringValue(": ")] STRING_COLON,
        [StringValue("\r\n")] STRING_LINE
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public readonly string Value;

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class StringEnum
    {
        /// <summary>
        /// The StringValue of an enum member, or null when it has none.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            StringValueAttribute attr = (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute));
            return attr == null ? null : attr.Value;
        }
    }
}
