// Stand-in for the social network's server. Its data is an XML file named by the environment variable
// SOCIAL_NETWORK_DATA (example: stubs/Facebook/example-network.xml). Every child of the root is a row of
// the table its element name names (user, friend, stream, comment, message, application, group, ...);
// a row's columns are its attributes and child elements. <account uid token/> rows are the accounts
// that can sign in, and the root's "login" attribute names the account that signs in next.
// Writes (posts, mails) are appended to the same file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Facebook.Utility;

namespace Facebook
{
    internal static class SocialNetwork
    {
        public const string DataVariable = "SOCIAL_NETWORK_DATA";
        private static readonly object fileLock = new object();

        public static string Path
        {
            get { return Environment.GetEnvironmentVariable(DataVariable); }
        }

        public static XElement Load()
        {
            if (string.IsNullOrEmpty(Path))
            {
                throw new FacebookException(DataVariable + " names no data file.", 1);
            }
            try
            {
                lock (fileLock)
                {
                    return XDocument.Load(Path).Root;
                }
            }
            catch (Exception e)
            {
                throw new FacebookException("The social network's data could not be read: " + e.Message, 1);
            }
        }

        // Appends the row that makeRow builds from the current data.
        public static void Append(Func<XElement, XElement> makeRow)
        {
            lock (fileLock)
            {
                XDocument doc = XDocument.Load(Path);
                doc.Root.Add(makeRow(doc.Root));
                doc.Save(Path);
            }
        }

        // A friendship is stored once and answered in both directions.
        public static IEnumerable<XElement> Rows(XElement root, string table)
        {
            foreach (XElement row in root.Elements(table))
            {
                yield return row;
                if (table == "friend")
                {
                    yield return new XElement("friend", new XAttribute("uid1", Column(row, "uid2")),
                        new XAttribute("uid2", Column(row, "uid1")));
                }
            }
        }

        // The column's text, null when the row has no such column.
        public static string Column(XElement row, string name)
        {
            XAttribute attribute = row.Attribute(name);
            if (attribute != null)
            {
                return attribute.Value;
            }
            XElement element = row.Element(name);
            return element == null ? null : element.Value;
        }

        // The column as an answer element; attributes of nested elements become child elements, so
        // <current_location country="x"/> answers as <current_location><country>x</country></current_location>.
        public static XElement Answer(XElement row, string name)
        {
            XAttribute attribute = row.Attribute(name);
            if (attribute != null)
            {
                return new XElement(name, attribute.Value);
            }
            XElement element = row.Element(name);
            return element == null ? null : Flatten(element);
        }

        private static XElement Flatten(XElement element)
        {
            return new XElement(element.Name,
                element.Attributes().Select(a => new XElement(a.Name.LocalName, a.Value)),
                element.Nodes().Select(n => n is XElement ? Flatten((XElement)n) : n));
        }

        public static HashSet<long> FriendsOf(XElement root, long uid)
        {
            string id = uid.ToString();
            return new HashSet<long>(Rows(root, "friend").Where(r => Column(r, "uid1") == id)
                .Select(r => long.Parse(Column(r, "uid2"))));
        }

        public static XElement Account(XElement root, string uid)
        {
            return root.Elements("account").FirstOrDefault(a => Column(a, "uid") == uid);
        }

        public static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
