/*
 * Builds a fixed list of Facebook extended permissions in the constructor and hands it out either
 * as the list itself or as one comma-separated string of the enum names. Both getters read the
 * same list, so any change a caller makes through GetPermissions shows up in later string output.
 */
using System.Collections.Generic;
using Facebook.Schema;
using Facebook.Schema.Enums;

namespace SelvaZo
{
    /// <summary>
    /// Builds a list of extended permissions required by the ObreZo UserApp.
    /// </summary>
    public class FacebookPermissions
    {
        /// <summary>
        /// Set to a new list in the constructor, so it is non-null for any constructed instance.
        /// </summary>
        private List<ExtendedPermissions> permissions = null;


        /// <summary>
        /// Initializes a new instance of the <see cref="T:FacebookPermissions"/> class.
        /// </summary>
        public FacebookPermissions()
        {
            permissions = new List<ExtendedPermissions>();

            permissions.Add(ExtendedPermissions.about_me);
            permissions.Add(ExtendedPermissions.contact_email);
            permissions.Add(ExtendedPermissions.email);
            permissions.Add(ExtendedPermissions.birthday);
            permissions.Add(ExtendedPermissions.read_friendlists);
            permissions.Add(ExtendedPermissions.read_insights);
            permissions.Add(ExtendedPermissions.manage_pages);
            permissions.Add(ExtendedPermissions.manage_notifications);
            permissions.Add(ExtendedPermissions.read_mailbox);
            permissions.Add(ExtendedPermissions.read_requests);
            permissions.Add(ExtendedPermissions.friends_status);
            permissions.Add(ExtendedPermissions.friends_photos);
            permissions.Add(ExtendedPermissions.read_stream);
            permissions.Add(ExtendedPermissions.offline_access);
            permissions.Add(ExtendedPermissions.share_item);
            permissions.Add(ExtendedPermissions.read_page_mailboxes);
            {
                // The braces only open a nested scope with no condition, so these five permissions
                // are added along with the rest.
                permissions.Add(ExtendedPermissions.publish_stream);
                permissions.Add(ExtendedPermissions.manage_friendlists);
                permissions.Add(ExtendedPermissions.xmpp_login);
                permissions.Add(ExtendedPermissions.ads_management);
                permissions.Add(ExtendedPermissions.create_event);
            }
        }


        /// <summary>
        /// Gets the permissions.
        /// </summary>
        public List<ExtendedPermissions> GetPermissions()
        {
            // Returns the stored list itself, not a copy.
            return permissions;
        }


        /// <summary>
        /// Gets the permissions string.
        /// </summary>
        public string GetPermissionsString()
        {
            string s = string.Empty;
            foreach (ExtendedPermissions ep in permissions)
            {
                // Adds a comma only after the first name, so there is no leading separator:
                // about_me then contact_email gives "about_me,contact_email". An empty list
                // returns the empty string.
                if (s != string.Empty)
                {
                    s += ",";
                }
                // Enum ToString yields the member name, such as "read_stream".
                s += ep.ToString();
            }
            return s;
        }
    }
}
