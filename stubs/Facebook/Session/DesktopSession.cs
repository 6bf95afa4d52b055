// Stand-in for the social network API library's ("Facebook Developer Toolkit") desktop session. Login
// shows no dialog: it signs in the account that the social-network stand-in's data names (see
// SocialNetwork) and raises LoginCompleted before it returns.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Linq;
using Facebook.Schema.Enums;

namespace Facebook.Session
{
    public class DesktopSession
    {
        public event EventHandler<AsyncCompletedEventArgs> LoginCompleted;

        public long UserId { get; set; }
        public string AccessToken { get; set; }
        public string SessionKey { get; set; }
        public string SessionSecret { get; set; }
        public bool SessionExpires { get; set; }
        public bool IsOAuth2 { get; set; }
        public bool IsAborted { get; set; }
        public List<ExtendedPermissions> RequiredPermissions { get; set; }
        public Exception lastException { get; internal set; }
        // The last place the session called.
        public string Urls { get; internal set; }

        // The third argument is always false in the callers; the stand-in does not use it.
        public DesktopSession(string appId, string apiKey, bool flag)
        {
            RequiredPermissions = new List<ExtendedPermissions>();
        }

        // Cancelled when the data names no account to sign in; Error when the data cannot be read.
        public void Login(string caption, string instructions, string instructions2, Control banner, bool allowCancel)
        {
            if (IsAborted)
            {
                return;
            }
            AsyncCompletedEventArgs result;
            try
            {
                Urls = SocialNetwork.Path + "#login";
                XElement root = SocialNetwork.Load();
                XElement account = SocialNetwork.Account(root, (string)root.Attribute("login"));
                if (account == null)
                {
                    result = new AsyncCompletedEventArgs(null, true, null);
                }
                else
                {
                    UserId = long.Parse(SocialNetwork.Column(account, "uid"));
                    AccessToken = SocialNetwork.Column(account, "token");
                    SessionExpires = false;
                    result = new AsyncCompletedEventArgs(null, false, null);
                }
            }
            catch (Exception e)
            {
                lastException = e;
                result = new AsyncCompletedEventArgs(e, false, null);
            }
            if (LoginCompleted != null)
            {
                LoginCompleted(this, result);
            }
        }

        public void Logout()
        {
            AccessToken = null;
        }
    }
}
