/*
 * Static helpers built on the Facebook REST client and on plain HTTP: posting to a user's stream,
 * sending email directly or as a platform notification, raw GET/POST and image downloads, a
 * connectivity probe, simple FQL queries with XML result parsing, URL extraction from post text,
 * cached profile image refresh, and age estimation from birthday, schooling and jobs. Most methods
 * catch every exception, log it through Tracer.Debug and signal failure with a false, null or
 * empty result instead of throwing. Queries run runQuery → buildSimpleFQL (values passed through
 * escapeFqlValue) → api.Fql.Query in XML mode → loadResults. Age estimation runs
 * calculateAge(user) → calculateAge(string) → getAgeBySchoolAndJob → getAgeByLocation, filling the
 * caller's ObreZoUserAge in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Facebook;
using Facebook.Schema;
using System.Net;
using System.IO;
using Facebook.Rest;
using Facebook.Session;
using System.Drawing;
using SelvaZo.Properties;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using System.Globalization;

namespace SelvaZo
{

    //
    // Summary:
    //     Utilities to connect and send requests to API.
    public partial class FacebookUtils
    {
        /// <summary>
        /// Shared across every caller and thread: the runQuery overloads overwrite it on invalid
        /// parameters or exceptions, and nothing clears it after a successful query, so it holds
        /// the last failure message rather than the status of the latest call.
        /// </summary>
        public static string error;
        /// <summary>
        /// Windows API from wininet; reports whether the machine has an internet connection and
        /// fills the flags argument with the connection kind.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(ref FlagsInternet connectionDescription, int ReservedValue);

        /// <summary>
        /// Returns true once the publish call returns without an exception; any failure from the
        /// API, including an invalid session, is logged and turned into false.
        /// </summary>
        public static bool PostStamp(Api api, bool isPublic, long accountId)
        {
            bool retVal = true;
            try
            {
                if (isPublic)
                {
                    // The public post carries one action link, and both the target and the posting
                    // uid are the given account, so the post goes to that account's own stream.
                    action_link actionLink = new action_link();
                    actionLink.href = "http://www.fb.com/samplevendor.page";
                    actionLink.text = "Don't Forget SampleVendor";

                    List<action_link> actionLinks = new List<action_link>();
                    actionLinks.Add(actionLink);
                    api.Stream.Publish(TextUtils.NormalizeText(Resources.POST_STAMP_PUBLIC),
null, actionLinks, accountId.ToString(), accountId);
                }
                else
                {
                    // The non-public branch sends only the normalized text, with no action link
                    // and no account id.
                    api.Stream.PublishPrivate(TextUtils.NormalizeText(Resources.POST_STAMP));
                }
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Always takes the direct path of emailMessage with an empty subject and body, so the work
        /// is done by DirectEmail.ForwardWarnings when xml is non-empty, or by an empty-content
        /// DirectEmail.Send when it is empty.
        /// </summary>
        public static bool ForwardWarnings(long accountID, string emailAddress, string xml = "")
        {
            return emailMessage(accountID,true, emailAddress, string.Empty, string.Empty, xml);
        }

        /// <summary>
        /// Returns true without sending anything in two cases: a direct send with an empty
        /// emailAddress, and a platform send for a user whose stored session key is empty. Any
        /// exception, including a missing user or thread, is logged and gives false.
        /// </summary>
        public static bool emailMessage(long accountID, bool isDirect, string emailAddress, string subject, string message, string xml = "")
        {
            try
            {
                Api api = null;
                long accountId = 0;
                bool retVal = true;
                if (isDirect)
                {
                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        if (string.IsNullOrEmpty(xml))
                        {
                            // Without xml the address, subject and message go straight to
                            // DirectEmail.Send and its result becomes the return value.
                            retVal = DirectEmail.Send(emailAddress, subject, message, false);
                        }
                        else
                        {
                            // With xml only the xml is passed on; the emailAddress is checked for
                            // emptiness above but not forwarded to this call.
                            retVal = DirectEmail.ForwardWarnings(
                                xml);
                        }
                    }
                }
                else
                {
               
                    // The platform path needs the account's stored session: if GetMyUser returns
                    // null or the user has no sessionData, the resulting exception is caught below
                    // and the method returns false.
                    ObreZoMyUser u = FacebookThread.repository.GetMyUser(accountID);
                    ObreZoSessionData data = u.sessionData;
                    if (!string.IsNullOrEmpty(data.sessionKey))
                    {
                        FacebookThread zoneThread = FacebookThread.Instance(accountID);
                        if (zoneThread == null)
                        {
                            // Thrown rather than returned so the shared catch logs it and the
                            // method reports false.
                            throw new Exception("Could not fetch admin ID.");
                        }
                        api = new Api(zoneThread.facebookSession);

                        // The email recipient is the uid of the thread's own session, not a
                        // separate address, so the notification is sent to the logged-in account
                        // itself.
                        accountId = zoneThread.facebookSession.UserId;
                        List<long> sendTo = new List<long>();
                        sendTo.Add(accountId);
                        api.Notifications.SendEmail(sendTo, subject, message, string.Empty);
                    }
                }
                return retVal;
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                return false;
            }
        }
        /// <summary>
        /// Never throws: on any failure the exception, and for a WebException also the server's
        /// error body, is logged, and whatever text was read so far is returned, which is an empty
        /// string if the request failed before the response arrived.
        /// </summary>
        public static string GetResponse(string url, string body, bool isPost)
        {
            string dataString = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (isPost)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                }
                else
                {
                    request.Method = "GET";
                }
                // Default Windows credentials go to the proxy when one is set and to the target
                // server, so authenticated proxies and intranet hosts can answer.
                request.KeepAlive = true;
                if (request.Proxy != null)
                {
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                request.Credentials = CredentialCache.DefaultCredentials;
                // The body is only sent for POST; for GET it is ignored. ContentLength has to be
                // set before GetRequestStream is called, because HttpWebRequest fixes the header
                // once the stream is opened.
                if (isPost)
                {
                    // Create POST data and convert it to a byte array.
                    byte[] byteArray = Encoding.UTF8.GetBytes(body);

                    // Set the ContentLength property of the WebRequest.
                    request.ContentLength = byteArray.Length;

                    // Get the request stream.
                    using (Stream dataStream = request.GetRequestStream())
                    {


                        // Write the data to the request stream.
                        dataStream.Write(byteArray, 0, byteArray.Length);
                        // Close the Stream object.
                        dataStream.Close();
                    }
                }
                // Get the original response.
                WebResponse httpWebResponse = request.GetResponse();
                
                {
                    int bufferSize = -1;
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        // The response is read in 4096-char chunks and appended to dataString
                        // until Read returns 0.
                        char[] buffer = new char[4096];
                        while (0 < (bufferSize = streamReader.Read(buffer, 0, buffer.Length)))
                        {
                            // new string(buffer) always has 4096 chars, so a shorter read is cut
                            // to bufferSize; otherwise chars left over from the previous chunk
                            // would be appended. Example: a final read of 100 chars keeps only the
                            // first 100 of the buffer.
                            string str = new string(buffer);
                            if (str.Length > bufferSize)
                            {
                                str = str.Substring(0, bufferSize);
                            }
                            dataString += str;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                if (e is WebException)
                {
                    WebException fex = e as WebException;
                    if (fex.Response != null)
                    {
                        // An HTTP error status still carries a response; its body is logged before
                        // the exception itself because it often holds the server's error details.
                        using (Stream stream = fex.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string message = reader.ReadToEnd();
                            Tracer.Debug(message);
                        }
                    }
                }
                Tracer.Debug(e);
            }

            return dataString;
        }

        /// <summary>
        /// Writes the downloaded bytes to filenameFullPath, replacing any existing file, then loads
        /// the Bitmap from that file. Returns null on a non-200 status, on an empty body (the empty
        /// file stays on disk), on an unreadable image (the file is deleted) and on any exception.
        /// </summary>
        public static Bitmap downloadBitmap(string url, string filenameFullPath)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(url);
                // A 5 second timeout keeps a slow image host from blocking the caller for long.
                webRequest.Timeout = 5000;

                int bytesRead = -1;
                int totalBytesRead = 0;
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)webRequest.GetResponse())
                {
                    if (HttpStatusCode.OK != response.StatusCode)
                    {
                        return null;
                    }
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // Create truncates an existing file, so no old bytes stay at the end.
                        using (FileStream imageFileStream = new FileStream(filenameFullPath, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[4096];
                            while (0 < (bytesRead = responseStream.Read(buffer, 0, buffer.Length)))
                            {
                                imageFileStream.Write(buffer, 0, bytesRead);
                                totalBytesRead += bytesRead;
                            }
                        }
                        if (totalBytesRead > 0)
                        {
                            // try to load  image
                            Bitmap bmp = null;
                            try
                            {
                                // The Bitmap is built from the saved file rather than from the
                                // stream, so the caller gets both a cached file and the loaded
                                // image.
                                bmp = new Bitmap(filenameFullPath);

                                return bmp;
                            }
                            catch (Exception fex)
                            {
                                Tracer.Debug(fex);
                                // delete corrupted image
                                File.Delete(filenameFullPath);
                            }
                        }
                    }

                }
            }
            catch (WebException)
            {
                
            }
            catch (Exception fex)
            {
                // WebExceptions such as timeouts and 404s fall into the silent catch above; only
                // other exceptions reach this log.
                Tracer.Debug(fex);
               
            }
            return null;
        }

        /// <summary>
        /// Sends a HEAD request to a fixed host to check that HTTP traffic gets out through the
        /// configured proxy. Returns true whenever any response arrives; a non-200 success status
        /// still returns true but fills error with the status description and all headers.
        /// Exceptions other than WebException, for example from request setup, are not caught here.
        /// </summary>
        public static bool TestBrowser(out string error)
        {
            error = string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.samplevendor.example");

            // A 20 second timeout bounds how long the probe can block.
            request.Timeout = 20000;

            // Set the Method property of the request to HEAD.
            request.Method = "HEAD";

            request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            request.Credentials = CredentialCache.DefaultCredentials;
            // Get the response.
            WebResponse response = null;
            try
            {

                response = request.GetResponse();
                HttpWebResponse httpResponse = response as HttpWebResponse;
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    error = httpResponse.StatusDescription;
                    foreach (string key in httpResponse.Headers.AllKeys)
                    {
                        string value = httpResponse.Headers[key];
                        error += "; key: " + key + " value: " + value;
                    }
                }
                return true;
            }
            catch (WebException fex)
            {
                // No response at all (DNS failure, refused connection, timeout) gives false with
                // only the exception message.
                if (fex.Response == null)
                {
                    error = fex.Message;
                    return false;
                }
                // Statuses that HttpWebRequest treats as errors arrive here with a response; error
                // is built the same way as in the success branch, as status description followed
                // by "; key: ... value: ..." for every header.
                HttpWebResponse webResponse = fex.Response as HttpWebResponse;
                error = webResponse.StatusDescription;
                foreach (string key in webResponse.Headers.AllKeys)
                {
                    string value = webResponse.Headers[key];
                    error += "; key: " + key + " value: " + value;
                }
                Tracer.Debug(new Exception("Exception: " + fex.Message, fex));

                return false;
            }
        }
        /// <summary>
        /// Only reports whether Windows sees any internet connection; the connection flags are
        /// discarded and no server is contacted. A failure to call the native function, such as a
        /// missing DLL, is logged and gives false.
        /// </summary>
        public static bool checkFBConnectivity()
        {
            bool returnValue = false;
            FlagsInternet flags = 0;
            try
            {
                returnValue = FacebookUtils.InternetGetConnectedState(ref flags, 0);
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                return false;
            }
            return returnValue;
        }
        /// <summary>
        /// Gets the <see cref="DateTime"/> which corresponds to the timestamp given.
        /// </summary>
        /// <param name="timestamp">A timestamp containing seconds since Jan 1, 1970.</param>
        /// <returns>A <see cref="DateTime"/> corresponding to the date and time in the
        /// timestamp given.</returns>
        public static DateTime getTime(long timestamp)
        {
            // The result has Kind Utc. Example: a timestamp of 86400 gives exactly one day after
            // the Unix epoch, and 0 gives the epoch itself.
            DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Jan1st1970 = Jan1st1970.AddSeconds(timestamp);
            return Jan1st1970;
        }

        /// <summary>
        /// Gets the seconds since Jan 1, 1970 for the given date.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static long getTime(DateTime dt)
        {
            // DateTime.MinValue is treated as "no date" and maps to 0, the same value as the
            // epoch, instead of a large negative count.
            if (dt == DateTime.MinValue)
            {
                return 0;
            }
            DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime.Subtract compares ticks without looking at Kind, so a local-time argument
            // is counted as if it were UTC; fractional seconds are dropped by the cast to long.
            return (long)dt.Subtract(Jan1st1970).TotalSeconds;
        }

        /// <summary>
        /// Runs "SELECT field FROM tableName WHERE conditionField='conditionValue'" and returns
        /// every value of that field in document order. elementName is passed on, but the
        /// single-field loadResults finds values by the field's tag name alone, anywhere in the
        /// response.
        /// </summary>
        public static bool runQuery(Api api, string tableName, string elementName,
             string field, string conditionField, string conditionValue, out List<string> listResults)
        {
            try
            {
                if (api == null || field == null)
                {
                    // On invalid input the out list is null, not empty, so callers must check the
                    // return value before using it.
                    error = "Parameter invalid";
                    listResults = null;
                    return false;
                }

                List<KeyValuePair<string, string>> conditionsFieldAndValue = new List<KeyValuePair<string, string>>();
                KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(conditionField, conditionValue);
                conditionsFieldAndValue.Add(kvp);

                HashSet<string> fields = new HashSet<string>();
                fields.Add(field);

                string queryString = buildSimpleFQL(fields, tableName, conditionsFieldAndValue);

                // The loadResults helpers parse XML, so JSON output is switched off on the shared
                // Fql object before every query.
                api.Fql.UseJson = false;
                string docXML = api.Fql.Query(queryString);
                
                // get multiple outcomes
                return loadResults(docXML, elementName, field, out listResults);
                
                
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                error = "Unexpected Exception: " + fex.Message;
                listResults = null;
                return false;
            }
        }


        /// <summary>
        /// Convenience overload that wraps a single condition and delegates to the list-based
        /// runQuery; operandIsOr is passed as true but has no effect with one condition.
        /// </summary>
        public static bool runQuery(Api api, string tableName,
            string elementName, HashSet<string> fields,
            string conditionField, string conditionValue,
            out List<Dictionary<string, string>> dictResults)
        {
            List<KeyValuePair<string, string>> conditionsFieldAndValue =
                new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(conditionField, conditionValue);
            conditionsFieldAndValue.Add(kvp);
            return runQuery(api, tableName, elementName, fields, conditionsFieldAndValue,
               true, out dictResults);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order the backslash
        /// added before each quote would itself be doubled. Example: O'Neil becomes O\'Neil and a\b
        /// becomes a\\b. A null value becomes an empty string, so the condition compares with ''.
        /// </summary>
        private static string escapeFqlValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Builds a query such as "SELECT uid,name FROM user WHERE uid='1' OR uid='2'". Field names
        /// are joined by commas in HashSet enumeration order, and the table name, field names and
        /// condition keys are inserted as given; only the condition values are quoted and escaped.
        /// An empty condition list leaves out the WHERE clause.
        /// </summary>
        private static string buildSimpleFQL(HashSet<string> fields, string tableName,
            List<KeyValuePair<string, string>> conditionsFieldAndValue, bool operandIsOr = true)
        {
            string fieldsOnly = string.Empty;
                foreach (string item in fields)
                {
                    if (fieldsOnly != string.Empty)
                    {
                        fieldsOnly += ",";
                    }
                    fieldsOnly += item;
                }

                string queryString = "SELECT " + fieldsOnly + " FROM " + tableName;

                // Every condition is joined by the same operator, so mixed AND/OR logic cannot be
                // expressed.
                if (conditionsFieldAndValue.Count > 0)
                {
                    queryString += " WHERE ";
                    string temp = string.Empty;
                    foreach (KeyValuePair<string, string> kvp in conditionsFieldAndValue)
                    {
                        if (temp != string.Empty)
                        {
                            if (operandIsOr)
                            {
                                temp += " OR ";
                            }
                            else
                            {
                                temp += " AND ";
                            }
                        }
                        temp += kvp.Key + "='" + escapeFqlValue(kvp.Value) + "'";
                    }
                    queryString += temp;
                }
                return queryString;
        }

           
        /// <summary>
        /// Returns one dictionary per elementName node, holding only the requested fields that
        /// appear as its direct children. On invalid input or any exception the out list is null
        /// and error is set; a parse failure inside loadResults gives false with a partly filled
        /// list instead.
        /// </summary>
        public static bool runQuery(Api api, string tableName,
           string elementName, HashSet<string> fields,
           List<KeyValuePair<string, string>> conditionsFieldAndValue, bool operandIsOr,
           out List<Dictionary<string, string>> dictResults)
        {
            try
            {
                if (api == null || fields == null)
                {
                    error = "Parameter invalid";
                    dictResults = null;
                    return false;
                }

                string queryString = buildSimpleFQL(fields, tableName, conditionsFieldAndValue, operandIsOr);


                api.Fql.UseJson = false;
                string docXML = api.Fql.Query(queryString);

                return loadResults(docXML, elementName, fields, out dictResults);
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                error = "Unexpected Exception: " + fex.Message;
                dictResults = null;
                return false;
            }
        }

        /// <summary>
        /// Like loadResults but keyed by the text of each row's KeyField child, which does not have
        /// to be one of the requested fields. A row without that child is stored under the empty
        /// string.
        /// </summary>
        public static bool loadResultsByKey(string xmlResults, string elementName, string KeyField,
            HashSet<string> fields, out Dictionary<string, Dictionary<string, string>> dictResults)
        {
            dictResults = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlResults);
                XmlNodeList nodes = xmldoc.GetElementsByTagName(elementName);
                foreach (XmlNode node in nodes)
                {
                    Dictionary<string, string> resultedRow = new Dictionary<string, string>();
                    string keyValue = string.Empty;
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (fields.Contains(childNode.Name))
                        {
                            resultedRow.Add(childNode.Name, childNode.InnerText);
                        }
                        if (childNode.Name == KeyField)
                        {
                            keyValue = childNode.InnerText;
                        }
                    }
                    // Dictionary.Add throws on a duplicate key, for example two rows with the same
                    // key or two rows both lacking KeyField; the catch then returns false with the
                    // rows read so far still in dictResults.
                    dictResults.Add(keyValue, resultedRow);
                }

                return true;
               
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
            }
            return false; 

        }


        /// <summary>
        /// GetElementsByTagName matches elementName at any depth, and each match gives one row even
        /// if none of its children is a requested field, so rows can be empty dictionaries.
        /// </summary>
        public static bool loadResults(string xmlResults, string elementName,
            HashSet<string> fields, out List<Dictionary<string, string>> dictResults)
        {
            dictResults = new List<Dictionary<string, string>>();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlResults);
                XmlNodeList nodes = xmldoc.GetElementsByTagName(elementName);
                foreach (XmlNode node in nodes)
                {
                    Dictionary<string, string> resultedRow = new Dictionary<string, string>();
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                       if (fields.Contains(childNode.Name))
                       {
                           // A repeated child name within one row makes Add throw, which ends
                           // parsing with false and leaves only the earlier rows in the list.
                           resultedRow.Add(childNode.Name, childNode.InnerText);
                       }
                    }
                    dictResults.Add(resultedRow);
                }
               
                return true;

            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
            }
            return false;

        }

        /// <summary>
        /// Only field is used to locate values; each element with that tag name anywhere in the
        /// document adds its inner text, so identically named elements in other parts of the
        /// response are included as well.
        /// </summary>
        public static bool loadResults(string xmlResults, string elementName,
           string field, out List<string> listResults)
        {
            listResults = new List<string>();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlResults);
                XmlNodeList nodes = xmldoc.GetElementsByTagName(field);
                foreach (XmlNode node in nodes)
                {
                    listResults.Add(node.InnerText);
                }
                return true;

            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
            }
            return false;

        }


        /// <summary>
        /// Not wrapped in a try block: malformed XML, or a uid that appears twice, throws to the
        /// caller. Each user element yields an entry only when both a non-zero uid and a parseable
        /// profile_update_time were found.
        /// </summary>
        public static void loadUsersProfileUpdateTime(string xmlResults, out Dictionary<long,
            DateTime> dictProfileUpdateTime)
        {
            dictProfileUpdateTime = new Dictionary<long, DateTime>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xmlResults);
            XmlNodeList nodes = xmldoc.GetElementsByTagName("user");

            foreach (XmlNode node in nodes)
            {
                long uid = 0;
                // MaxValue marks "no time found"; a parse failure below is logged and leaves this
                // marker, so that user is skipped.
                DateTime lastUpdate = DateTime.MaxValue;
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "uid")
                    {
                        long parsedUid;
                        // A uid that fails to parse becomes 0, which excludes the user at the
                        // check below.
                        long.TryParse(childNode.InnerText, out parsedUid);
                        uid = parsedUid;
                    }
                    else if (childNode.Name == "profile_update_time")
                    {
                        try
                        {
                            lastUpdate = getTime(long.Parse(childNode.InnerText));
                        }
                        catch (Exception fex)
                        {
                            Tracer.Debug(fex);
                        }
                    }
                }
                if (uid != 0 && lastUpdate != DateTime.MaxValue)
                {
                    dictProfileUpdateTime.Add(uid, lastUpdate);
                }

            }
        }
        /// <summary>
        /// reverse enconding of urls from post body
        /// </summary>
        /// <param name="encodedUrl"></param>
        /// <returns></returns>
        public static string decodeUrl(string encodedUrl)
        {
            string url;
            // Decoding only applies to links wrapped in this redirect prefix; any other input
            // comes back unchanged.
            string expectedPrefix = "http://www.facebook.com/l.php?u=";
            if (encodedUrl.StartsWith(expectedPrefix))
            {
                // The search starts after the prefix so that only the parameters after the wrapped
                // URL are dropped; a '&' inside the still-encoded target shows up as %26 and so
                // survives.
                int index = encodedUrl.IndexOf('&', expectedPrefix.Length);
                if (index > 0)
                {
                    // get rid of the extra data after url in fb query
                    encodedUrl = encodedUrl.Substring(0, index);
                }
                string decodedUrl = HttpUtility.UrlDecode(encodedUrl);
                // If a single decode leaves the target without an "http" start (for example it
                // still begins with "http%3A"), the text was encoded twice and is decoded again.
                if (!decodedUrl.Substring(expectedPrefix.Length).StartsWith("http"))
                {
                    // it has double encoding
                    url = HttpUtility.UrlDecode(decodedUrl);
                }
                else
                {
                    url = decodedUrl;
                }

                
                int start = url.IndexOf("http://www.", 1);
                if (start == -1)
                {

                    start = url.IndexOf("http://", 1);
                    if (start == -1)
                    {
                        start = url.IndexOf("https://", 1);

                        if (start == -1)
                        {
                            return encodedUrl;
                        }

                    }
                }
                return url.Substring(start);

            }
            return encodedUrl;
        }

        /// <summary>
        /// When the URL contains the given search-engine prefix, everything before the next "http"
        /// after that prefix is removed, leaving the embedded target. A URL without the prefix, or
        /// whose next "http" is the last character, is left unchanged.
        /// </summary>
        private static void removeFacebookPlusGooglePrefix(ref string url)
        {
            string expectedPrefix = "http://www.google";
            int index = url.IndexOf(expectedPrefix, 0);
            if (index == -1)
            {
                return;
            }

            int httpIndex = url.IndexOf("http", index + expectedPrefix.Length);
            if (httpIndex > 0 && httpIndex < url.Length - 1)
            {
                // get rid of the extra data up to the first http
                url = url.Substring(httpIndex);
            }

        }

        /// <summary>
        /// Appends candidate URLs found in InputText to listUrls and never clears it, so repeated
        /// calls accumulate results, duplicates included. The whole text is passed through
        /// decodeUrl first, then split into tokens.
        /// </summary>
        public static void extractUrls(string InputText, bool isTextDeclaredAsURLField, ref List<string> listUrls)
        {
            if (InputText == null)
            {
                return;
            }
            string decodedUrl = decodeUrl(InputText);

            // do not  get rid of double slash
            string[] possibleUrls = decodedUrl.Split(new string[] { " ", 
                "\\", 
                "; key: ","\"", "&lt;/pre&gt;&lt;/a&gt;&lt" }, StringSplitOptions.RemoveEmptyEntries);
            string item;
            foreach (string initialItem in possibleUrls)
            {
                item = initialItem;
                if (item.StartsWith("pre&gt;&lt;a"))
                {
                    if (!item.StartsWith("http://www."))
                    {
                        // apparently, the text has url in pieces
                        //(similar coding as xml appears to be in place)
                        item = item.Substring(5);
                        item = "http://www." + item;
                    }
                }
                // With isTextDeclaredAsURLField set, every token is accepted whatever its start;
                // otherwise only tokens starting with a scheme or with "onclick" are kept.
                if (isTextDeclaredAsURLField || item.StartsWith("http://www.") || item.StartsWith("http://") ||
                    item.StartsWith("https://") || (item.StartsWith("onclick")))
                {
                    removeFacebookPlusGooglePrefix(ref item);

                    string pinterestUrl;
                    // A URL-encoded link nested inside the token is added as a separate entry,
                    // before the token itself.
                    getPinterest(item, out pinterestUrl);
                    if (!string.IsNullOrEmpty(pinterestUrl))
                    {
                        listUrls.Add(pinterestUrl);
                    }

                    // Links to the same host that TestBrowser probes are left out; the nested link
                    // found above is added even then.
                    if (!item.StartsWith("http://www.samplevendor.example"))
                    {
                        listUrls.Add(UrlRepository.normalizeUrl(item));
                    }
                }
            }
            return;
        }

        private static void getPinterest(string item, out string pinterestUrl)
        {
            pinterestUrl = string.Empty;
            if (item.Length < 10)
            {
                return;
            }
            int loc = item.IndexOf("http%3", 7);
            if (loc < 0)
            {
                return;
            }
                string norm = item.Substring(loc);
                norm = HttpUtility.UrlDecode(norm);
                // After decoding, every space is replaced with "http".
                norm = norm.Replace(" ", "http");
                if (norm.StartsWith("http://www.") || norm.StartsWith("http://" ))
                {
                    pinterestUrl = UrlRepository.normalizeUrl(norm);
                }
            
        }

        /// <summary>
        /// Shortcut that always loads asynchronously.
        /// </summary>
        public static void handleImage(long id, eObjectType objectType,bool isBig, string newUrl)
        {
            handleImage(id, objectType, true, isBig, newUrl);
         
        }

        public static void handleImage(ObreZoUser user, bool isAsynch,bool isBig, string newUrl)
        {
            eObjectType itemType = eObjectType.USER;

            // A gender of 0 selects the USER_FEMALE image type; every other value uses USER.
            if (user.gender == 0)
            {
                itemType = eObjectType.USER_FEMALE;
            }
            handleImage(user.uid, itemType, isAsynch, isBig, newUrl);
        }

        /// <summary>
        /// Compares newUrl with the URL cached for this id, type and size. The image is reloaded
        /// when the URL changed, when no newUrl was given, or whenever the call is synchronous; an
        /// asynchronous call with an unchanged URL does nothing.
        /// </summary>
        public static void handleImage(long id, eObjectType objectType, bool isAsynch, bool isBig, string newUrl)
        {
          
            string  curUrl ;

            FacebookThread.repository.getImageAndURL( id, objectType, 
                isBig, out curUrl); 

            // resolve image
            if (curUrl != newUrl || newUrl == string.Empty || (!isAsynch))
            {
                ObreZoImage faceImage = new ObreZoImage();
                faceImage.isBigger = isBig;
                faceImage.id = id;
                faceImage.idType = objectType;
                // in case img not sent, get it from our cache , although may be stale
                if (newUrl != string.Empty)
                {
                    faceImage.imgURL = newUrl;
                }
                else
                {
                    faceImage.imgURL = curUrl;
                }
                faceImage.loadImage(isAsynch);

            }
               
        }

        /// <summary>
        /// Returns 21 when the current location or hometown country is brazil, the locale is pt_br,
        /// or any listed job is located in brazil (all compared case-insensitively); otherwise 18.
        /// getAgeBySchoolAndJob treats this as the age at the earliest higher-education year minus
        /// 3.
        /// </summary>
        private static int getAgeByLocation (user u)
        {
            int defaultAge = 18;
            if (u.current_location != null && u.current_location.country!= null && 
                (u.current_location.country.ToLower() == "brazil") ||
                (u.hometown_location != null && u.hometown_location.country != null && 
                u.hometown_location.country.ToLower() == "brazil") || 
                (u.locale != null && u.locale.ToLower() == "pt_br"))
            {
                defaultAge = 21;
            }
            else  
            {
                if (u.work_history != null)
                {
                    foreach (work_info work in u.work_history.work_info)
                    {
                        if (work.location != null && work.location.country != null &&
                        work.location.country.ToLower() == "brazil")
                        {
                            defaultAge = 21;
                            break;
                        }

                    }
                }
            }
            return defaultAge;
        }

        /// <summary>
        /// Fills age in place: collects school and company names into the given lists and records
        /// yearHighSchool, yearHigherEducation, yearFirstJob and jobCount. It estimates a birthday
        /// from, in order of preference, the high school graduation year, the earliest education
        /// year and the first job, stopping at the first estimate made. Any exception is logged and
        /// leaves the fields set so far.
        /// </summary>
        private static void getAgeBySchoolAndJob(user u, ref ObreZoUserAge age, ObreZoTextList companyNames, ObreZoTextList educationNames)
        {
            try
            {
                // -1 marks "no estimate", in case no rule below applies.
                age.estimatedAge = -1;
                bool hsDone = false;

                int minYear = -1;
                bool hasHighSchoolYear = false;
                if (u.hs_info != null)
                {
                    if (u.hs_info.grad_year !=null)
                    {
                        if (u.hs_info.grad_year !=null)
                        {
                            if (!string.IsNullOrEmpty(u.hs_info.hs1_name))
                            {
                                educationNames.list.Add(new ObreZoTextObject(ObreZoTextObject.EDUCATION, u.hs_info.hs1_name));
                            }
                            if (!string.IsNullOrEmpty(u.hs_info.hs2_name))
                            {
                                educationNames.list.Add(new ObreZoTextObject(ObreZoTextObject.EDUCATION, u.hs_info.hs2_name));
                            }
                            int year = u.hs_info.grad_year.Value;
                            // Only graduation years within the last 101 years and before the
                            // current year are used.
                            if (year > DateTime.Now.Year - 102)
                            {
                                if (year < DateTime.Now.Year)
                                {
                                    // the high school graduation year is known
                                    age.yearHighSchool = u.hs_info.grad_year.Value;
                                    hasHighSchoolYear = true;
                                    // Assumes graduation at 18, so a graduation year Y gives an
                                    // estimated birthday of January 1 of Y - 18.
                                    DateTime dt = new DateTime(age.yearHighSchool - 18, 1, 1);
                                    int tempAge = ObreZoUserAge.getAgeByDate(dt);
                                    // This estimate is kept only when the age already set from the
                                    // birthday exceeds it by more than 6 years; with an unknown
                                    // age of -1 the test fails, so the later rules still run.
                                    if (age.age - tempAge > 6)
                                    {

                                        age.estimatedBirthday = dt;
                                        age.estimatedAge = tempAge;
                                        hsDone = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (u.education_history != null && u.education_history.education_info!= null)
                {
                    foreach (education_info info in u.education_history.education_info)
                    {
                        if (!string.IsNullOrEmpty(info.name))
                        {
                            educationNames.list.Add(new ObreZoTextObject(ObreZoTextObject.EDUCATION, info.name));
                        }
                        // Education names are always collected, but the earliest nonzero year is
                        // tracked only when no high school estimate was kept.
                        if (!hsDone && info.year != 0)
                        {

                            if (minYear == -1 || info.year < minYear)
                            {
                                minYear = info.year;
                                age.yearHigherEducation = info.year;
                            }
                        }
                    }
                }
                int yearsToCount = getAgeByLocation(u);
                if (minYear != -1)
                {

                    if (minYear > DateTime.Today.Year - 120)
                    {
                        if (minYear < DateTime.Today.Year)
                        {
                            if (!hsDone)
                            {
                                // The birthday is placed yearsToCount + 3 years before the
                                // earliest education year. Example: that year Y with the default
                                // 18 gives January 1 of Y - 21, and with 21 gives Y - 24.
                                age.estimatedBirthday = new DateTime(minYear - yearsToCount - 3, 1, 1);
                                age.estimatedAge = ObreZoUserAge.getAgeByDate(age.estimatedBirthday);
                                hsDone = true;
                            }
                        }
                    }
                }
                int firstJobYear = -1;
                if (u.work_history != null && u.work_history.work_info != null)
                {
                    // jobCount counts every listed job, including those without a usable start
                    // date.
                    age.jobCount = u.work_history.work_info.Count;
                    foreach (work_info info in u.work_history.work_info)
                    {
                        if (!string.IsNullOrEmpty(info.company_name))
                        {
                            companyNames.list.Add(new ObreZoTextObject(ObreZoTextObject.JOB, info.company_name));
                        }

                        try
                        {
                            // "0000-00" and empty strings mean no start date; such jobs still add
                            // their company name.
                            if (info.start_date == "0000-00")
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(info.start_date))
                            {
                                continue;
                            }
                            string start_date = info.start_date;
                            // Month or day being 0 causes error
                            DateTime dtJobStart = DateTime.Parse(start_date);
                            if ((firstJobYear == -1) || (dtJobStart.Year < firstJobYear))
                            {
                                firstJobYear = dtJobStart.Year;
                                age.yearFirstJob = dtJobStart.Year;
                            }
                        }
                        catch (Exception)
                        {
                            // When DateTime.Parse fails, for example on a month of 00, a year is
                            // still taken from the first 4 chars if the string is exactly 4 chars
                            // or has '-' at index 4.
                            string rawStartDate = info.start_date;
                            if (rawStartDate.Length == 4 || (rawStartDate.Length > 4 && rawStartDate[4] == '-'))
                            {
                                string yearText = rawStartDate.Substring(0, 4);
                                int parsedYear = -1;
                                if (int.TryParse(yearText, out parsedYear))
                                {
                                    if ((firstJobYear == -1) || parsedYear < firstJobYear)
                                    {
                                        firstJobYear = parsedYear;
                                        age.yearFirstJob = parsedYear;
                                    }
                                }
                            }
                        }
                    }
                    // Once a school-based estimate exists, the job loop only collected names and
                    // yearFirstJob and no job-based estimate is made.
                    if (hsDone)
                    {
                        return;
                    }
                    // Three extra years are subtracted only when a high school graduation year was
                    // known.
                    int ageHS = 3;
                    if (!hasHighSchoolYear)
                    {
                        ageHS = 0;
                    }
                    yearsToCount = 15;
                    // A job-based estimate needs more than one job; with zero or one job
                    // estimatedAge stays -1.
                    if (age.jobCount > 1)
                    {

                        if (firstJobYear != -1)
                        {
                            if (firstJobYear > DateTime.Today.Year - 120)
                            {
                                if (firstJobYear < DateTime.Today.Year)
                                {
                                    // Assumes about 15 years, or 18 with a known high school year,
                                    // before the first job. Example: first job in year Y, no high
                                    // school year, gives January 1 of Y - 15.
                                    age.estimatedBirthday = new DateTime(firstJobYear - ageHS - yearsToCount, 1, 1);
                                    age.estimatedAge = ObreZoUserAge.getAgeByDate(age.estimatedBirthday);
                                }
                                else
                                {
                                    // A first job in the current or a future year falls back on
                                    // the job count. Example: 3 jobs and a known high school year
                                    // give January 1 of the current year minus 6 + 3 + 15.
                                    age.estimatedBirthday = new DateTime(DateTime.Today.Year - (age.jobCount * 2) - ageHS - yearsToCount, 1, 1);
                                    age.estimatedAge = ObreZoUserAge.getAgeByDate(age.estimatedBirthday);
                                }
                            }
                            else
                            {
                                // treat the job count as two years of age 
                                age.estimatedBirthday = new DateTime(DateTime.Today.Year - (age.jobCount * 2) - ageHS - yearsToCount, 1, 1);
                                age.estimatedAge = ObreZoUserAge.getAgeByDate(age.estimatedBirthday);
                            }
                        }
                        else
                        {
                            // treat the job count as two years of age 
                            age.estimatedBirthday = new DateTime(DateTime.Today.Year - (age.jobCount * 2) - ageHS - yearsToCount, 1, 1);
                            age.estimatedAge = ObreZoUserAge.getAgeByDate(age.estimatedBirthday);
                        }
                    }

                }
                return;
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
            }
            return;
        }
        // calculate ages based on the birth date
        public static void calculateAge(string birthdayDate, ref ObreZoUserAge fzAge)
        {
            try
            {
                // The raw text is stored before parsing, so it is kept even when parsing fails.
                fzAge.birthdayDate = birthdayDate;
                // Strings of 5 chars or fewer, such as "MM/DD" with no year, give MinValue, which
                // is an unknown age like a birthday in the current year.
                if (birthdayDate.Length <= 5)
                {
                    fzAge.birthday = DateTime.MinValue;
                }
                else
                {
                    // birth date is formatted like that
                    fzAge.birthday =
                   DateTime.Parse(birthdayDate, new System.Globalization.CultureInfo("en-US"));
                }
                // A birth year equal to the current year is treated like a missing year and gives
                // an unknown age of -1.
                if (fzAge.birthday.Year == DateTime.Today.Year || fzAge.birthday == DateTime.MinValue)
                {
                    fzAge.age = -1;
                }
                else
                {
                    // Counts whole years and takes one off when this year's birthday is still
                    // ahead. Example: born in June 30 years ago and checked in March gives 30 - 1
                    // = 29.
                    fzAge.age = DateTime.Now.Year - fzAge.birthday.Year;
                    if (DateTime.Now.Month < fzAge.birthday.Month ||
                        (DateTime.Now.Month == fzAge.birthday.Month
                        && DateTime.Now.Day < fzAge.birthday.Day))
                    {
                        fzAge.age -= 1;
                    }
                }
            }
            catch (Exception fex)
            {
                Tracer.Debug(fex);
                // set an invalid age - it cannot be in future
                fzAge.birthday = FacebookUtils.getTime(0);
                fzAge.age = -1;
            }

        }

        /// <summary>
        /// Calculates age and add raw data to be used for future analysis
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static void calculateAge(user u, ref ObreZoUserAge age,
            ObreZoTextList companyNames, ObreZoTextList educationNames)
        {

            // A missing birthday only marks the age unknown; the school and job estimate below
            // always runs, and its names and years are filled in either way.
            if (u.birthday_date == null)
            {
                age.age = -1;
            }
            else
            {
                calculateAge(u.birthday_date, ref age);
            }
            getAgeBySchoolAndJob(u, ref age, companyNames, educationNames);
              
        }

    }
}
