/*
 * Event arguments that carry a request or response body as a string. Page reads Body from
 * responses and sets it to supply the body of an outgoing chunk.
 */
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;

    public class HttpResponseArgs : EventArgs
    {
        #region Private Members (1)

        private string body;

        #endregion Private Members

        #region Public Members (3)

        public string Body
        {
            get { return this.body; }
            set { this.body = value; }
        }

        public HttpResponseArgs()
            : base()
        {
        }

        public HttpResponseArgs(string body)
            : base()
        {
            this.Body = body;
        }

        #endregion Public Members
    }
}
