using System;

namespace SelvaZo
{
    /// <summary>
    /// Names and fixed texts of the policy file, the toolbar and export XML, e-mails and stats.
    /// </summary>
    public static class Tags
    {
        // policy file
        public const string PolicyFile = "policy.xml";
        public const string BackupPostFix = ".bak";
        public const string Version = "1.0";
        public const string Encoding = "utf-8";
        public const string PolicyTag = "policy";
        public const string LastUpdateTimeTag = "last_update_time";
        public const string ParentName = "parent_name";
        public const string UsersTag = "users";
        public const string UserPolicyTag = "user_policy";
        public const string EmailPolicyTag = "email_policy";
        public const string ShoudlForwardEE = "forward_email";
        public const string ShoudlForwardEEMobile = "forward_mobile";
        public const string ShouldRestrictUI = "restrict_ui";
        public const string ShouldPopupSettingsBaloon = "popup_settings_baloon";
        public const string DirectEntryEE = "direct_email";
        public const string BrowserPolicyTag = "browser_policy";
        public const string AppsPolicyType = "apps_policy_type";
        // the element of an alert (ObreZoAlert's tag)
        public static readonly string UserWarningTag = j.bv(-2096840731);
        public const string BadWordsTag = "bad_words";
        public const string GoodWordsTag = "good_words";

        // toolbar and export XML
        public const string InboxToolbarTag = "toolbar";
        public const string InboxWarningsTag = "warnings";
        public const string ProductFieldsTag = "product";
        public const string ParentFieldsTag = "parent";
        public const string Message = "message";
        public const string Size = "size";
        public const string UserWarningsTag = "user_warnings";
        public const string UserTag = "user";
        public const string UidTag = "uid";
        public const string UserNameTag = "name";
        public const string GenderTag = "gender";
        public const string UserPicTag = "pic";
        public const string WarningTag = "warning";
        public const string CreationDateTag = "created";
        // an alert's account ID attribute (as ObreZoAlert writes it)
        public static readonly string AccountIDTag = j.bv(-2096851163);
        public const string AlertSeverityTag = "severity";
        public const string AlertTypeTag = "alert_type";
        public const string ShortDescTag = "short_desc";
        public const string AccountsTag = "accounts";
        public const string AccessTokenTag = "access_token";

        // e-mail text
        public static readonly string NewLine = Environment.NewLine;
        public const string EmailBr = "<br/>";
        public const string EmailLine = "<hr/>";
        public const string OpenBr = "(";
        public const string CloseBr = ")";

        // block reasons
        public const string ManuallyBlockedReason = "Blocked by the parent";
        public const string UnknownBlockedReason = "Blocked: ";
        public const string BlockMaliciousReason = "Malicious site";
        public const string SecurityCenterInitialBlockReason = "Blocked site category";

        // stats sent to the mail service, as name=value pairs
        public const string ModifyEmailForwardAction = "modify_email_forward";
        public const string DirectEmailActionDescriptionTag = "action=";
        public const string DirectEmailActionDescriptionEnd = "end";
        public const string DirectEmailKeyTag = "&key=";
        public const string DirectEmailLanguageTag = "&lang=";
        public const string DirectEmailVersionTag = "&version=";
        public const string DirectEmailRunningTypeTag = "&mode=";
        public const string DirectEmailRemainingDays = "&days=";
        public const string DirectEmailEmail = "&email=";
        public const string DirectEmailNumChildren = "&children=";
        public const string DirectEmailSampleChildren = "&sample=";
        public const string DirectEmailSeperator = "&";
        public const string DirectEmailChildRealAge = "child_real_age";
        public const string DirectEmailChildFacebookAge = "&child_network_age";
        public const string DirectEmailChildAgeValue = "=";
        public const string DirectEmailChildFacebookAgeText = "child_network_birthday";
        public const string DirectEmailChildAgeValueText = "=";
        public const string DefaultAccount = "none";
    }
}
