// Stand-in for the social network API library's ("Facebook Developer Toolkit") REST client. Every call
// goes to the social-network stand-in's data (see SocialNetwork) and needs the session of one of its
// accounts with that account's token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Facebook.Schema;
using Facebook.Session;
using Facebook.Utility;

namespace Facebook.Rest
{
    public class Api
    {
        internal readonly DesktopSession session;

        public Fql Fql { get; private set; }
        public Friends Friends { get; private set; }
        public Batch Batch { get; private set; }
        public Notifications Notifications { get; private set; }
        public StreamPublisher Stream { get; private set; }

        public Api(DesktopSession session)
        {
            this.session = session;
            Fql = new Fql(this);
            Friends = new Friends(this);
            Batch = new Batch();
            Notifications = new Notifications(this);
            Stream = new StreamPublisher(this);
        }

        // The stand-in's data, once the session is known to be signed in.
        internal XElement Open(string method)
        {
            try
            {
                session.Urls = SocialNetwork.Path + "#" + method;
                XElement root = SocialNetwork.Load();
                XElement account = SocialNetwork.Account(root, session.UserId.ToString());
                if (account == null || string.IsNullOrEmpty(session.AccessToken) ||
                    SocialNetwork.Column(account, "token") != session.AccessToken)
                {
                    throw new FacebookException("Invalid OAuth access token.", 190);
                }
                return root;
            }
            catch (FacebookException e)
            {
                session.lastException = e;
                throw;
            }
        }

        internal void Append(string method, Func<XElement, XElement> makeRow)
        {
            Open(method);
            SocialNetwork.Append(makeRow);
        }
    }

    public class Fql
    {
        private readonly Api api;

        // The stand-in answers in XML only.
        public bool UseJson { get; set; }

        internal Fql(Api api)
        {
            this.api = api;
        }

        public string Query(string query)
        {
            if (UseJson)
            {
                throw new NotSupportedException("The social-network stand-in answers FQL in XML only.");
            }
            return FqlQuery.Answer(api.Open("fql.query"), query);
        }
    }

    public class Friends
    {
        public delegate void GetMutualFriendsCallback(IList<long> result, object state, FacebookException error);

        private readonly Api api;

        internal Friends(Api api)
        {
            this.api = api;
        }

        // The friends that uid shares with the session's account, answered on a worker thread.
        public void GetMutualFriendsAsync(long uid, GetMutualFriendsCallback callback, object state)
        {
            api.Batch.Run(() =>
            {
                List<long> mutual = null;
                FacebookException error = null;
                try
                {
                    XElement root = api.Open("friends.getMutualFriends");
                    HashSet<long> mine = SocialNetwork.FriendsOf(root, api.session.UserId);
                    mutual = SocialNetwork.FriendsOf(root, uid).Where(mine.Contains).ToList();
                }
                catch (FacebookException e)
                {
                    error = e;
                }
                callback(mutual, state, error);
            });
        }
    }

    public class Batch
    {
        // The calls queued since BeginBatch; null when no batch is open.
        private List<Action> queued;

        public void BeginBatch()
        {
            queued = new List<Action>();
        }

        // Runs the queued calls, each on a worker thread.
        public void ExecuteBatchAsync()
        {
            List<Action> calls = queued ?? new List<Action>();
            queued = null;
            foreach (Action call in calls)
            {
                ThreadPool.QueueUserWorkItem(_ => call());
            }
        }

        internal void Run(Action call)
        {
            if (queued != null)
            {
                queued.Add(call);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => call());
            }
        }
    }

    public class Notifications
    {
        private readonly Api api;

        internal Notifications(Api api)
        {
            this.api = api;
        }

        // Recorded as an <email> row.
        public void SendEmail(List<long> recipients, string subject, string text, string fbml)
        {
            api.Append("notifications.sendEmail", root => new XElement("email",
                new XAttribute("sender", api.session.UserId),
                new XAttribute("recipients", string.Join(",", recipients)),
                new XAttribute("subject", subject ?? string.Empty), new XAttribute("text", text ?? string.Empty),
                new XAttribute("fbml", fbml ?? string.Empty), new XAttribute("time", SocialNetwork.Now())));
        }
    }

    // The api.Stream calls (not named Stream: the engine's files use System.IO.Stream beside these namespaces).
    public class StreamPublisher
    {
        private readonly Api api;

        internal StreamPublisher(Api api)
        {
            this.api = api;
        }

        // Recorded as a <stream> row on targetId's wall, written by uid.
        public void Publish(string message, object attachment, List<action_link> actionLinks, string targetId, long uid)
        {
            api.Append("stream.publish", root => Post(root, targetId, uid, message,
                new XElement("action_links", (actionLinks ?? new List<action_link>()).Select(l =>
                    new XElement("action_link", new XAttribute("href", l.href ?? ""), new XAttribute("text", l.text ?? ""))))));
        }

        // Recorded as a <stream> row on the account's own wall that only the account sees.
        public void PublishPrivate(string message)
        {
            long uid = api.session.UserId;
            api.Append("stream.publish", root => Post(root, uid.ToString(), uid, message, new XAttribute("privacy", "SELF")));
        }

        private static XElement Post(XElement root, string wall, long uid, string message, XObject extra)
        {
            return new XElement("stream",
                new XAttribute("post_id", wall + "_" + (root.Elements("stream").Select(p => PostNumber((string)p.Attribute("post_id")))
                    .DefaultIfEmpty(0).Max() + 1)),
                new XAttribute("source_id", wall), new XAttribute("actor_id", uid),
                new XAttribute("created_time", SocialNetwork.Now()), new XAttribute("message", message ?? ""), extra);
        }

        // The number after the wall id in a post id ("1001_7" gives 7).
        private static long PostNumber(string postId)
        {
            long number;
            long.TryParse((postId ?? "").Substring((postId ?? "").IndexOf('_') + 1), out number);
            return number;
        }
    }
}
