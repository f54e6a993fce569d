using System.IO;
using System.Net;
using System.Text;

namespace AudioNote.Util.SimpleHttpServer
{
    /// <summary>
    /// Abstract base class for HTTP request handlers.
    /// </summary>
    internal abstract class RequestHandlerBase
    {
        /// <summary>
        /// Handles an HTTP request.
        /// </summary>
        /// <param name="context">Context of the request</param>
        /// <returns>True if the request was handled; false if not.</returns>
        public abstract bool HandleRequest(HttpListenerContext context);

        /// <summary>
        /// Escapes a string so that it can safely be displayed as text in an HTML page.
        /// </summary>
        /// <param name="text">Text to escape</param>
        /// <returns>The escaped string</returns>
        protected string EscapeHTMLText(string text)
        {
            // Only &, ", < and > are escaped. That covers element text and double-quoted
            // attributes but not single-quoted ones.
            StringBuilder builder = new StringBuilder();
            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '&':
                        builder.Append("&amp;");
                        break;
                    case '"':
                        builder.Append("&quot;");
                        break;
                    case '<':
                        builder.Append("&lt;");
                        break;
                    case '>':
                        builder.Append("&gt;");
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Handles an error.
        /// </summary>
        /// <param name="context">Context of the request</param>
        /// <param name="statusCode">Status code of the error</param>
        protected virtual void HandleError(HttpListenerContext context, HttpStatusCode statusCode)
        {
            HttpListenerResponse response = context.Response;
            // StatusCode is set before StatusDescription is read, so the description matches the
            // new code, e.g. "404 Not Found".
            response.StatusCode = (int)statusCode;
            response.ContentType = "text/html";
            response.ContentEncoding = Encoding.UTF8;

            string title = EscapeHTMLText(response.StatusCode.ToString() + " " +
                response.StatusDescription);

            // Disposing the writer closes the response stream and ends the response, so all
            // headers must be set before this point.
            using (StreamWriter w = new StreamWriter(response.OutputStream, Encoding.UTF8))
            {
                w.WriteLine("<html>");
                w.WriteLine(string.Format("<head><title>{0}</title></head>", title));
                w.WriteLine("<body>");
                w.WriteLine(string.Format("<h1>{0}</h1>", title));
                w.WriteLine("</body>");
                w.WriteLine("</html>");
            }
        }

        /// <summary>
        /// Disables caching in a response.
        /// </summary>
        /// <param name="context">Context of the request</param>
        protected void DisableCaching(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
            response.Headers["Pragma"] = "no-cache";
            response.Headers["Expires"] = "0";
        }
    }
}
