// Stand-in for the social network API library's ("Facebook Developer Toolkit") permission enum: the
// member names are the permission scopes a login asks for (FacebookPermissions, FacebookThread).
namespace Facebook.Schema.Enums
{
    public enum ExtendedPermissions
    {
        about_me, contact_email, email, birthday, read_friendlists, read_insights, manage_pages,
        manage_notifications, read_mailbox, read_requests, friends_status, friends_photos, read_stream,
        offline_access, share_item, read_page_mailboxes, publish_stream, manage_friendlists, xmpp_login,
        ads_management, create_event
    }
}
