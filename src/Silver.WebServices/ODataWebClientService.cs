using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.WebServices
{
    /// <summary>
    /// Synchronous OData JSON client. Every request carries the user's token as a bearer token.
    /// A failed request (an exception, or a status other than success, with the response text)
    /// is added to Errors and handed to the exception handler; the method then returns null
    /// (ReadJson) or 0 (ReadCount).
    /// </summary>
    public class ODataWebClientService : IDisposable
    {
        private readonly HttpClient httpClient = new HttpClient();
        private readonly SilverUserAccessToken userAccessToken;
        private readonly IWebClientExceptionHandler webClientExceptionHandler;

        public ODataWebClientService(SilverUserAccessToken userAccessToken, IWebClientExceptionHandler webClientExceptionHandler)
        {
            this.userAccessToken = userAccessToken;
            this.webClientExceptionHandler = webClientExceptionHandler;
        }
        public void Create(Uri uri, string json)
        {
            Send(HttpMethod.Post, uri, json, "application/json");
        }
        public void Delete(Uri uri)
        {
            Send(HttpMethod.Delete, uri, null, "application/json");
        }
        public void Dispose()
        {
            httpClient.Dispose();
        }
        /// <summary>
        /// Reads a /$count answer: a plain-text integer.
        /// </summary>
        public int ReadCount(Uri uri)
        {
            string text = Send(HttpMethod.Get, uri, null, "text/plain");
            int count = 0;
            if (text != null && !int.TryParse(text.Trim(), out count))
            {
                Fail(uri, new FormatException("Count answer [" + text + "] is not a number"));
            }
            return count;
        }
        public List<Dictionary<string, object>> ReadJson(Uri uri)
        {
            return ReadJson(uri, int.MaxValue);
        }
        /// <summary>
        /// Rows of a collection answer {"value":[...]}, or the one row of a single entity; the
        /// older {"d":{"results":[...]}} form is read too. Next links are followed while fewer
        /// than maxListSize rows were read. A JSON null becomes DBNull.Value, a nested object or
        /// array stays a JObject or JArray, and annotations (names holding '@', __metadata) are
        /// left out.
        /// </summary>
        public List<Dictionary<string, object>> ReadJson(Uri uri, int maxListSize)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Uri next = uri;
            while (next != null && rows.Count < maxListSize)
            {
                string text = Send(HttpMethod.Get, next, null, "application/json");
                if (text == null)
                {
                    return null;
                }
                JToken root;
                try
                {
                    root = JToken.Parse(text);
                }
                catch (Exception ex)
                {
                    Fail(next, ex);
                    return null;
                }
                if (root is JObject && root["d"] is JObject)
                {
                    root = root["d"];
                }
                JToken items = root;
                if (root is JObject && (root["value"] is JArray || root["results"] is JArray))
                {
                    items = root["value"] is JArray ? root["value"] : root["results"];
                }
                foreach (JToken item in items is JArray ? (IEnumerable<JToken>)items : new JToken[] { items })
                {
                    if (item is JObject)
                    {
                        rows.Add(ToRow((JObject)item));
                    }
                }
                string nextLink = root is JObject ? (string)(root["@odata.nextLink"] ?? root["__next"]) : null;
                next = nextLink != null ? new Uri(next, nextLink) : null;
            }
            if (rows.Count > maxListSize)
            {
                rows.RemoveRange(maxListSize, rows.Count - maxListSize);
            }
            return rows;
        }
        /// <summary>
        /// Sends the changed properties as a PATCH (merge) of the entity.
        /// </summary>
        public void Update(Uri uri, string json)
        {
            Send(HttpMethod.Patch, uri, json, "application/json");
        }
        /// <summary>
        /// The Accept type, and the type of a request body; empty means the usual type of the call.
        /// </summary>
        public string ContentType { get; set; } = "";
        public List<Error> Errors { get; set; } = new List<Error>();

        private static Dictionary<string, object> ToRow(JObject item)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            foreach (JProperty property in item.Properties())
            {
                if (property.Name.Contains("@") || property.Name == "__metadata")
                {
                    continue;
                }
                if (property.Value.Type == JTokenType.Null)
                {
                    row[property.Name] = DBNull.Value;
                }
                else if (property.Value is JValue)
                {
                    row[property.Name] = ((JValue)property.Value).Value;
                }
                else
                {
                    row[property.Name] = property.Value;
                }
            }
            return row;
        }

        /// <summary>
        /// Returns the response text, or null when the request failed.
        /// </summary>
        private string Send(HttpMethod method, Uri uri, string body, string defaultContentType)
        {
            Exception failure;
            try
            {
                string contentType = ContentType.Length > 0 ? ContentType : defaultContentType;
                using (HttpRequestMessage request = new HttpRequestMessage(method, uri))
                {
                    request.Headers.Accept.ParseAdd(contentType);
                    string accessToken = userAccessToken?.AccessToken;
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, contentType);
                    }
                    using (HttpResponseMessage response = httpClient.Send(request))
                    {
                        string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (response.IsSuccessStatusCode)
                        {
                            return text;
                        }
                        failure = new HttpRequestException(method + " " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + text, null, response.StatusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            Fail(uri, failure);
            return null;
        }

        /// <summary>
        /// Outside the try blocks, so an exception the handler throws reaches the caller.
        /// </summary>
        private void Fail(Uri uri, Exception exception)
        {
            Errors.Add(new Error("ODataWebClientService [" + uri + "]: " + exception.Message));
            if (webClientExceptionHandler != null)
            {
                webClientExceptionHandler.HandleException(uri, exception);
            }
        }
    }
}
