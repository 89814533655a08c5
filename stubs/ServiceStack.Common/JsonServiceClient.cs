// Stand-in for ServiceStack v3's JsonServiceClient (package ServiceStack.Common 3.x), which no
// registry here serves. It holds only the members LinqToMU calls: a blocking HTTP GET whose JSON
// body is read with ServiceStack.Text.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using ServiceStack.Text;

namespace ServiceStack.ServiceClient.Web
{
    public class JsonServiceClient
    {
        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
            Headers = new NameValueCollection();
        }

        public string BaseUri { get; set; }

        /// <summary>
        /// Sent as request headers on every call.
        /// </summary>
        public NameValueCollection Headers { get; private set; }

        public TimeSpan? Timeout { get; set; }

        public TimeSpan? ReadWriteTimeout { get; set; }

        /// <summary>
        /// An absolute http(s) URL is used as it is; any other is joined to BaseUri with one '/'.
        /// A non-success status throws WebException.
        /// </summary>
        public TResponse Get<TResponse>(string relativeOrAbsoluteUrl)
        {
            var url = relativeOrAbsoluteUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase)
                      || relativeOrAbsoluteUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
                ? relativeOrAbsoluteUrl
                : BaseUri.TrimEnd('/') + "/" + relativeOrAbsoluteUrl.TrimStart('/');

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers.Add(Headers);
            if (Timeout.HasValue)
            {
                request.Timeout = (int)Timeout.Value.TotalMilliseconds;
            }
            if (ReadWriteTimeout.HasValue)
            {
                request.ReadWriteTimeout = (int)ReadWriteTimeout.Value.TotalMilliseconds;
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JsonSerializer.DeserializeFromString<TResponse>(reader.ReadToEnd());
            }
        }
    }
}
