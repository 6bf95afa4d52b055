/*
 * Builds URL-encoded form bodies and POSTs them over HTTP to a server, either on the calling
 * thread or on a new background thread. Send, SendStats, RegisterClient and ForwardWarnings each
 * assemble a body and pass it to PostData, which runs PostDataSynch either directly or on a thread
 * it starts. PostDataSynch reports success only when the status description is "OK" and the reply
 * text contains "RESULT: OK". The target host is held in a mutable static field that Init may
 * switch to a staging host, so Init must run before the first send for that switch to take effect.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Web;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Forms;

using System.Net;
using System.Text;
using System.Security.Cryptography;

namespace SelvaZo
{
    public class DirectEmail
    {
        public DirectEmail()
        {
        }

        // constants
        private static string FROM_ADDRESS =
            "noreply@service.example";
        private static string FORWARD_WARNINGS_URL = 
            "http://www.service.example/forward_warnings.php?";
        private static string ENTERPRISE_SERVER =
            "http://mail.service.example";
        private static string ENTERPRISE_POSTTYPE =
            "/enterprise/dispatcher.php";
        private static string POST_HTTP_METHOD =
            "POST";
        private static string POST_CONTENT_TYPE =
            "application/x-www-form-urlencoded";
        /// <summary>
        /// The placeholders, in order, are sender, recipient, subject, hex hash, message and
        /// forward-warnings URL. Send fills them and URL-encodes only the recipient, subject and
        /// message, so the other three values go into the body as they are.
        /// </summary>
        private static string EMAIL_FORMAT = 
            "fromaddress={0}&toaddress={1}&subject={2}&md5={3}&" + 
            "msg={4}&forwardwarnings={5}";

        /// <summary>
        /// ENTERPRISE_SERVER is read on every send, so a call here changes the target for all later
        /// calls. If the staging check throws, the exception is logged and the current host is
        /// kept.
        /// </summary>
        public static void Init()
        {
            try
            {
                if (AppGeneralInfo.IsStaging())
                {
                    ENTERPRISE_SERVER = "http://mailstaging.service.example";
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }
        
        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes of inputText as a hex string with two
        /// lowercase characters per byte, 32 characters in all.
        /// </summary>
        public static string GetMd5Hash(string inputText)
        {
            MD5 md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(
                Encoding.UTF8.GetBytes(inputText));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two digits, so a byte of 10 becomes "0a" and not "a".
                // This keeps every byte at a fixed width.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Look for server return code.
        // HTTP/1.1 403 Forbidden
        // RESULT: UNAUTHORIZED
        // Or:   HTTP/1.1 200 OK
        //            RESULT : OK
        public static bool SendStats(string data)
        {
            // data is appended without URL encoding, so any escaping of that value is left to the
            // caller.
            string body = "license=true&data=" + data;
            // The post runs on a background thread, so the return value does not reflect the
            // server's reply.
            return PostData(ENTERPRISE_SERVER + ENTERPRISE_POSTTYPE, body, true);
        }

        /// <summary>
        /// With isAsynch set, the method returns true once the thread has started. The result of
        /// PostDataSynch is then discarded, so the caller never learns whether the post succeeded.
        /// </summary>
        static bool PostData(string server, string body, bool isAsynch)
        {
            if (!isAsynch)
            {
                return PostDataSynch(server, body);
            }

            // body reaches the thread through Thread.Start's state object and is cast back to
            // string inside the lambda.
            System.Threading.Thread t = new System.Threading.Thread(
                state => PostDataSynch(server, (string)state));
            t.Start(body);

            return true;
        }

        // This method acts both synchronous call and asynchronous call.
        public static bool PostDataSynch(string server, string body)
        {
            // Starts as true and is cleared only when the reply lacks the success marker. Every
            // other failure path returns false directly.
            bool isResultOK = true;
            try
            {
                var request = WebRequest.Create(server) as HttpWebRequest;
                request.Method = POST_HTTP_METHOD;
                request.ContentType = POST_CONTENT_TYPE;

                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                request.Credentials = CredentialCache.DefaultCredentials;

                var buffer = Encoding.UTF8.GetBytes(body);
                // ContentLength is the UTF-8 byte count, not the character count. For example, "é"
                // adds two bytes.
                request.ContentLength = buffer.Length;

                // Send:
                var stream = request.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                // Receive:
                var response = request.GetResponse();

                // Any status description other than exactly "OK" returns false before the body is
                // read.
                if (((HttpWebResponse)response).StatusDescription.CompareTo("OK") != 0)
                {
                    return false;
                }

                stream = response.GetResponseStream();
                var sr = new StreamReader(stream);
                string resultData = sr.ReadToEnd();

                // Only the exact substring "RESULT: OK" counts as success, so its case and spacing
                // must match.
                if (resultData.IndexOf("RESULT: OK") == -1)
                {
                    isResultOK = false;
                }

                sr.Close();
                stream.Close();

                response.Close();

                return isResultOK;
            } // try
            catch (WebException ex)
            {
                // A WebException with no Response means no HTTP reply arrived, for example when
                // the host could not be reached. In that case only the exception is logged.
                if (ex.Response == null)
                {
                    Tracer.Debug(ex);
                    return false;
                }
                
                // When the server did answer with an error status, its reply body is logged for
                // diagnosis and false is returned.
                using (var stream = ex.Response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream))
                {
                    string responseText = reader.ReadToEnd();
                    Tracer.Debug(responseText);
                }

                // Find out if it's HTTP Request error. 
                // Also no internet connection error and  
                // unable to connect to the remote server is here.
                return false;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                return false;
            }
        }

        public static bool Send(string address, string subject, string msg, bool attach = false)
        {
            try
            {
                // A null or empty address, subject or message returns false before any hashing or
                // network work.
                if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(msg))
                {
                    return false;
                }

                // The hash is taken over the address plus a fixed suffix before URL encoding, so
                // it covers the address as passed in, not its encoded form.
                string md5 = GetMd5Hash(address + "ObreZo");
                // Encode fields.
                msg = HttpUtility.UrlEncode(msg);
                subject = HttpUtility.UrlEncode(subject);
                address = HttpUtility.UrlEncode(address);

                string data = String.Format(EMAIL_FORMAT,
                     FROM_ADDRESS,
                     address,
                     subject,
                     md5,
                     msg,
                     FORWARD_WARNINGS_URL);

                // The post is synchronous, so the result reflects the server's reply.
                return PostData(ENTERPRISE_SERVER + ENTERPRISE_POSTTYPE, data, false);
            }
            catch (Exception ex) // Log exception.
            {
                Tracer.Debug(ex);
                return false;
            }
        }

        // Register with enterprise server.
        public static bool RegisterClient()
        {
            try
            {
                List<KeyValuePair<string, string>> fields = GetFields(false);

                string body = string.Empty;
                // Joins the pairs as key=value with '&' between them. For example, [("a","x
                // y"),("b","1")] becomes "a=x+y&b=1", since UrlEncode turns a space into '+'. Keys
                // are not encoded.
                foreach (KeyValuePair<string, string> p in fields)
                {
                    if (body.Length > 0)
                    {
                        body += '&';
                    }

                    body += p.Key + '=' + HttpUtility.UrlEncode(p.Value);
                }

                // The post is asynchronous, so a true result only means the thread started.
                return PostData(ENTERPRISE_SERVER + ENTERPRISE_POSTTYPE, body, true);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                return false;
            }
        }

        // Constant fields.
        public static void GetProductInfoFields(List<KeyValuePair<string, string>> fields)
        {
            try
            {
                // All four pairs are built before any is added. If one of the lookups throws,
                // fields is left unchanged.
                KeyValuePair<string, string> product_code = new KeyValuePair<string, string>("product_code", LicenseHelper.HU100);
                KeyValuePair<string, string> oem_code = new KeyValuePair<string, string>("oem_code", AppGeneralInfo.OEMCode());
                KeyValuePair<string, string> hu = new KeyValuePair<string, string>("hu", LicenseHelper.PRODUCT_CODE.ToString());
                KeyValuePair<string, string> version = new KeyValuePair<string, string>("afversion", AppGeneralInfo.SGAppVersion());

                // Add them into the collection.
                fields.Add(product_code);
                fields.Add(oem_code);
                fields.Add(hu);
                fields.Add(version);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }

        /// <summary>
        /// Returns the pairs in this order: customeremail and email when a confirmed auth email
        /// exists, then the four product fields unless isForwardWarnings is set, then from and md5,
        /// which are always added. An exception is logged and whatever list has been built so far
        /// is returned.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetFields(bool isForwardWarnings)
        {
            List<KeyValuePair<string, string>> fields =
                new List<KeyValuePair<string, string>>();

            try
            {
                bool foundAuthWithEmail = false;
                string confirmedAuthEmail = string.Empty;
                FacebookThread.policyManager.GetEmail(out foundAuthWithEmail, out confirmedAuthEmail);

                // Add it to the registration content if it's
                // 1. Start new account
                // 2. Select auth email in settings page
                if (foundAuthWithEmail && !string.IsNullOrEmpty(confirmedAuthEmail))
                {
                    KeyValuePair<string, string> customerEmail = 
                        new KeyValuePair<string, string>("customeremail", confirmedAuthEmail);
                    KeyValuePair<string, string> to =
                        new KeyValuePair<string, string>("email", confirmedAuthEmail);

                    // Add them into the collection.
                    fields.Add(customerEmail);
                    fields.Add(to);
                }

                // No product info need to be sent if it's forward warnings scenario.
                if (!isForwardWarnings)
                {
                    GetProductInfoFields(fields);
                }

                // from is added even when no confirmed email was found. In that case it is empty
                // and the hash covers only the fixed suffix.
                String email = confirmedAuthEmail;
                KeyValuePair<string, string> from = 
                    new KeyValuePair<string, string>("from", email);
                fields.Add(from);

                String md5 = GetMd5Hash(email + "ObreZo");
                KeyValuePair<string, string> md5Field = 
                    new KeyValuePair<string, string>("md5", md5);
                fields.Add(md5Field);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }

            return fields;
        }

        public static bool ForwardWarnings(string xml)
        {
            try
            {
                if (String.IsNullOrEmpty(xml))
                {
                    return false;
                }

                // The xml is posted synchronously as the raw body, without form encoding, to a
                // separate path on the same server.
                return PostData(ENTERPRISE_SERVER + "/enterprise/forward_warnings.php", xml, false);
            }
            catch (System.Exception e)
            {
                Tracer.Debug(e);
                return false;
            }
        }
    }
}
