using System;

namespace SelvaZo
{
    /// <summary>
    /// A plain enum: each alert has exactly one subtype, and NONE is the last value, 13, not zero.
    /// </summary>
    public enum ObreZoAlertSubType
    {
        VERBAL_ABUSE_ON_WALL = 0,
        VERBAL_ABUSE_ON_INBOX = 1,
        VERBAL_ABUSE_ON_COMMENT = 2,
        VERBAL_ABUSE_OTHER = 3,
        AGE_FRIENDLY_ADULT = 4,
        AGE_CHANGE = 5,
        AGE_FAKE_CHILD = 6,
        AGE_FAKE_ADULT = 7,
        AGE_LIMIT = 8,
        URLS_MALICIOUS = 9,
        URLS_INAPPROPRIATE = 10,
        SECURITY_THREATS_LINKS = 11,
        SECURITY_THREATS_UNAUTHIRIZED = 12,
        NONE = 13
    }

    /// <summary>
    /// Bit flags, so several types can be combined in one value; NONE is zero and matches no type.
    /// </summary>
    [Flags]
    public enum ObreZoAlertType
    {
        NONE = 0x00,
        SECURITY_THREATS = 0x01,
        URLS = 0x02,
        INTERACTION_WITH_STRANGERS = 0x04,
        VERBAL_ABUSE = 0x08,
        AGE = 0x10,
        // a type that nothing raises yet; AlertsRepository leaves it out of its type index
        FACE_TAG = 0x20,
        // the stats' name for the NONE placeholder
        WARNING_NULL = NONE,
    }
}
