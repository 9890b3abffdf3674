using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Silver.Core
{
    /// <summary>
    /// Edits the query string of an address: Parameters holds the unescaped names and values,
    /// ToUri escapes them again (a leading '$' of an option name such as $filter stays as it is).
    /// </summary>
    public class SilverUriBuilder
    {
        private readonly Uri uri;

        public SilverUriBuilder(Uri uri)
        {
            this.uri = uri;
            Parameters = HttpUtility.ParseQueryString(uri.Query);
        }

        public NameValueCollection Parameters { get; }

        public Uri ToUri()
        {
            StringBuilder query = new StringBuilder();
            foreach (string name in Parameters.AllKeys)
            {
                string[] values = Parameters.GetValues(name) ?? new string[] { "" };
                foreach (string value in values)
                {
                    if (query.Length > 0)
                    {
                        query.Append('&');
                    }
                    if (name != null)
                    {
                        query.Append(Uri.EscapeDataString(name).Replace("%24", "$")).Append('=');
                    }
                    query.Append(Uri.EscapeDataString(value ?? ""));
                }
            }
            UriBuilder builder = new UriBuilder(uri);
            builder.Query = query.ToString();
            return builder.Uri;
        }
    }
}
