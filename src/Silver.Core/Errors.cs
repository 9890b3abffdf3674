using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Silver.Core
{
    public class Errors : List<Error>
    {
        /// <summary>
        /// The messages as an HTML list, each message HTML-encoded.
        /// </summary>
        public string ToHtmlString()
        {
            StringBuilder html = new StringBuilder("<ul>");
            foreach (Error error in this)
            {
                html.Append("<li>").Append(WebUtility.HtmlEncode(error.Message)).Append("</li>");
            }
            return html.Append("</ul>").ToString();
        }
    }
}
