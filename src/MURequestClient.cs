/*
 * Wraps a ServiceStack JsonServiceClient to GET MU query URLs and deserialize the Result<T>
 * envelope. A timeout read once from application settings applies to clients it creates itself.
 * Each request is timed and logged through Debug.WriteLine, and failures are rethrown as
 * InvalidOperationException naming the full URL.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using ServiceStack.ServiceClient.Web;

namespace EVVEVAN.Common.LinqToMU
{
    public class MURequestClient
    {
        /// <summary>
        /// Request Timeout in seconds
        /// </summary>
        private static readonly int _requestTimeout;

        static MURequestClient()
        {
            // The default is 3 seconds. A setting that is not a valid integer throws inside the
            // try and leaves this default in place.
            _requestTimeout = 3;
            try
            {
                _requestTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["PSDBRequestTimeoutSeconds"] ?? "3");
            }
            catch
            {
            }
        }

        private readonly JsonServiceClient _client;
        
        public MURequestClient(string apiRoot)
        {
            _client = new JsonServiceClient(apiRoot);
            _client.ReadWriteTimeout = TimeSpan.FromSeconds(_requestTimeout);
            _client.Timeout = TimeSpan.FromSeconds(_requestTimeout);
        }

        /// <summary>
        /// An injected client keeps its own timeouts.
        /// </summary>
        public MURequestClient(JsonServiceClient client)
        {
            _client = client;
        }

        public virtual Result<T> Get<T>(string url, bool skipTotalSize)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // Set on every call because the header stays on the shared client; bool.ToString
                // sends "True" or "False".
                _client.Headers["X-MU-SkipTotalSize"] = skipTotalSize.ToString();
                var result = _client.Get<Result<T>>(url);
                sw.Stop();
                Debug.WriteLine("[OK] [Application Time] {0,-6} [PSDB Result Time] {1,-6} [URL] {2}", 
                                sw.ElapsedMilliseconds, result.ResultProcessingTime,
                                _client.BaseUri + "/" + url);
                return result;
            }
            catch (Exception ex)
            {
                sw.Stop();
                Debug.WriteLine("[!!] {0,-6} {1}", sw.ElapsedMilliseconds, _client.BaseUri + "/" + url);
                // The original exception is kept as the inner exception.
                throw new InvalidOperationException("Error requsting url <" + _client.BaseUri + "/" + url + ">", ex);
            }
        }

        public string BaseUrl
        {
            get { return _client.BaseUri; }
        }

        public class Result<T>
        {
            public DateTime ResultGenerated { get; set; }
            public int ResultProcessingTime { get; set; }
            public System.Collections.Generic.List<T> Data { get; set; }
            public int ResultSize { get; set; }
            public Nullable<int> TotalSize { get; set; }
        }
    }
}
