/*
 * Sends one HTTP request asynchronously and reports the reply through events. SendRequest
 * configures an HttpWebRequest from the ContentType, Method and Headers properties, then starts
 * getting the request stream. RequestStream raises RequestStreamReady so a handler can supply the
 * body, writes that body and starts getting the response. ResponseProceed reads the whole response
 * as text and raises ResponseReceived with it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace ALTAVEX.Silverlight.FileUpload
{
    public class HttpRequestResponse
    {
        private Uri url;
        public string ContentType { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// A handler must set Body on the passed args before returning, because the body is written
        /// as soon as the event returns.
        /// </summary>
        public event EventHandler<HttpResponseArgs> RequestStreamReady;
        public event EventHandler<HttpResponseArgs> ResponseReceived;

        #region constructor
        public HttpRequestResponse(string url)
        {
            this.url = new Uri(url);
            // These defaults apply unless the caller changes the properties before SendRequest.
            this.ContentType = "text/HTML";
            this.Method = "POST";
        }
        #endregion

        public void SendRequest()
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);

            webRequest.ContentType = ContentType;
            webRequest.Method = Method;

            // A null Headers adds no custom headers; the indexer overwrites a header already set
            // under the same key.
            if (Headers != null)
                foreach (KeyValuePair<string, string> Header in Headers)
                {
                    webRequest.Headers[Header.Key] = Header.Value;
                }

            // The request travels as the async state, so each callback recovers it from
            // result.AsyncState.
            webRequest.BeginGetRequestStream(new AsyncCallback(RequestStream), webRequest);
        }

        private void RequestStream(IAsyncResult result)
        {
            HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
            HttpResponseArgs args = new HttpResponseArgs();

            if (RequestStreamReady != null)
                RequestStreamReady(this, args);

            // Closing the writer also closes the request stream, which completes the body before
            // the response is requested.
            StreamWriter writer = new StreamWriter(webRequest.EndGetRequestStream(result));
            writer.Write(args.Body);
            writer.Close();

            webRequest.BeginGetResponse(new AsyncCallback(ResponseProceed), webRequest);
        }

        private void ResponseProceed(IAsyncResult result)
        {
            HttpWebRequest webRequest = (HttpWebRequest)result.AsyncState;
            HttpWebResponse Response = (HttpWebResponse)webRequest.EndGetResponse(result);
            StreamReader Reader = new StreamReader(Response.GetResponseStream());
            // The full response is read into a string before the event fires, so handlers receive
            // text rather than a stream.
            string Body = Reader.ReadToEnd();
            Reader.Close();
            Response.Close();

            if (ResponseReceived != null)
                ResponseReceived(this, new HttpResponseArgs(Body));
        }
    }
}
