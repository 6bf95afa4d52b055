/*
 * Sends a UTF-8 form-encoded POST without blocking and hands the response text to a subclass
 * through ProcessResponse. StartAsynchPost builds the request, stores it and the body in the
 * public fields, and begins getting the request stream. The callback RequestStreamRequestAvailable
 * then writes the body and begins getting the response, and ResponseAvailable reads the whole
 * reply, even from an HTTP error, and passes it on. The handler itself travels as the async state,
 * and both callbacks read request and body from its shared fields, so one instance carries one
 * request at a time. Exceptions in every stage are logged through Tracer.Debug and never rethrown.
 */
using System;
using System.Text;
using System.Net;
using System.IO;


namespace SelvaZo 
{
    public abstract class ObreZoAsynchHandler 
    {
        /// <summary>
        /// Set by StartAsynchPost and read back in both callbacks through the async state.
        /// </summary>
        public HttpWebRequest request;
        public string body;
        /// <summary>
        /// Receives the full response text, or the body of an HTTP error response;
        /// ResponseAvailable ignores the returned value.
        /// </summary>
        public abstract bool ProcessResponse(string responseBody);

        protected ObreZoAsynchHandler() { }
        
        private void RequestStreamRequestAvailable(IAsyncResult asyncResult)
        {

            try
            {
                // The state is the handler passed to BeginGetRequestStream, so thisObject is this
                // same instance.
                ObreZoAsynchHandler thisObject = (ObreZoAsynchHandler)asyncResult.AsyncState;
                

                using (Stream requestStream = thisObject.request.EndGetRequestStream(asyncResult))
                {
                    // The body is encoded again with the same encoding used for ContentLength, so
                    // the number of bytes written matches the length already announced.
                    byte[] payloadBytes = System.Text.Encoding.UTF8.GetBytes(thisObject.body);
                    requestStream.Write(payloadBytes, 0, payloadBytes.Length);

                }
                
                // Disposing the stream above finishes the request body, and only then is the
                // response requested, again with the handler as state.
                thisObject.request.BeginGetResponse(ResponseAvailable, thisObject);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
        }
        
        private void ResponseAvailable(IAsyncResult asyncResult)
        {
            string result = string.Empty;
            try
            {
                ObreZoAsynchHandler thisObject = (ObreZoAsynchHandler)asyncResult.AsyncState;

                // A mismatch throws into the outer catch, where it is only logged, and
                // ProcessResponse is not called.
                if (thisObject != this)
                {
                    throw new Exception("thisObject is not 'this' " + thisObject);
                }

                HttpWebRequest request = thisObject.request;

                try
                {
                    WebResponse response = request.EndGetResponse(asyncResult) as HttpWebResponse;
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
                catch (WebException ex)
                {
                    // An HTTP error status arrives as a WebException, and its response body is
                    // read the same way, so ProcessResponse still gets the server's text, for
                    // example an error page for a 500.
                    using (Stream responseStream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }

                // Runs once per response; an exception other than WebException while reading skips
                // this call and is only logged.
                thisObject.ProcessResponse(result);
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
            
        }
        
        /// <summary>
        /// Returns true once the request has been started, not when it succeeds; later failures are
        /// only logged by the callbacks.
        /// </summary>
        public bool StartAsynchPost(string url, string body)
        {

            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.KeepAlive = true;
                // The body is sent as it is under a form content type, so it is expected in
                // a=1&b=2 form.
                request.ContentType = "application/x-www-form-urlencoded";
                // The proxy, when present, and the server both get the process's default
                // credentials.
                if (request.Proxy != null)
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                request.Credentials = CredentialCache.DefaultCredentials;

                byte[] payloadBytes = System.Text.Encoding.UTF8.GetBytes(body);

                // ContentLength counts bytes, not characters: a body "é" is one character but two
                // UTF-8 bytes.
                request.ContentLength = payloadBytes.Length;

                // Both fields are set before BeginGetRequestStream because its callback reads
                // them.
                this.request = request;
                this.body = body;
                request.BeginGetRequestStream(RequestStreamRequestAvailable, this);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
                return false;
            }
        }
    }
}
