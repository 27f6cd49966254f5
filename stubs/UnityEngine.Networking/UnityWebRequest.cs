// Stand-in for UnityEngine.Networking's UnityWebRequest (real HTTP; GAME_HOST_MAP maps hosts onto local addresses).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>An HTTP request sent by Send() and answered in the background.</summary>
    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private volatile bool done;

        public UnityWebRequest(string _url) : this(_url, "GET")
        {
        }

        public UnityWebRequest(string _url, string _method)
        {
            url = _url;
            method = _method;
        }

        public string url { get; private set; }
        private readonly string method;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>HTTP status; 0 while pending or when no answer came.</summary>
        public long responseCode { get; private set; }
        /// <summary>Set when no answer came (refused host, failed connection).</summary>
        public string error { get; private set; }
        public bool isError { get { return error != null; } }
        public bool isDone { get { return done; } }

        public static UnityWebRequest Get(string _url)
        {
            return new UnityWebRequest(_url) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>POST of the fields as an URL-encoded form.</summary>
        public static UnityWebRequest Post(string _url, Dictionary<string, string> _formFields)
        {
            byte[] body = new FormUrlEncodedContent(_formFields ?? new Dictionary<string, string>()).ReadAsByteArrayAsync().Result;
            UnityWebRequest request = new UnityWebRequest(_url, "POST");
            request.uploadHandler = new UploadHandlerRaw(body);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string _name, string _value)
        {
            requestHeaders[_name] = _value;
        }

        public string GetResponseHeader(string _name)
        {
            string value;
            return responseHeaders.TryGetValue(_name, out value) ? value : null;
        }

        public AsyncOperation Send()
        {
            string refusal;
            // Unlike Unity, which contacts any host, a host that is neither loopback nor listed in
            // GAME_HOST_MAP is refused here without a connection, and the request is done at once
            // with that reason as its error.
            Uri target = MapUrl(url, out refusal);
            if (target == null)
            {
                error = refusal;
                done = true;
            }
            else
            {
                _ = Run(target);
            }
            return new SendOperation(this);
        }

        private async Task Run(Uri _target)
        {
            try
            {
                HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), _target);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                {
                    if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    responseCode = (long)response.StatusCode;
                    if (downloadHandler != null)
                    {
                        downloadHandler.Receive(body, responseCode);
                    }
                }
            }
            catch (Exception e)
            {
                responseCode = 0;
                error = e.Message;
            }
            done = true;
        }

        /// <summary>
        /// The address to contact: a host named in GAME_HOST_MAP ("host=127.0.0.1:5080,...") goes to its
        /// local address over http; a loopback host as written; any other host gets null ("host not mapped").
        /// </summary>
        private static Uri MapUrl(string _url, out string _refusal)
        {
            _refusal = null;
            Uri uri;
            // Only http and https are accepted here. Unity also reads file URLs.
            if (!Uri.TryCreate(_url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                _refusal = "invalid url";
                return null;
            }
            string map = Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "";
            foreach (string entry in map.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri("http://" + entry.Substring(eq + 1).Trim() + uri.PathAndQuery);
                }
            }
            if (uri.IsLoopback)
            {
                return uri;
            }
            _refusal = "host not mapped";
            return null;
        }

        /// <summary>What Send() returns: done when the request is.</summary>
        private sealed class SendOperation : AsyncOperation
        {
            private readonly UnityWebRequest request;

            internal SendOperation(UnityWebRequest _request)
            {
                request = _request;
            }

            public override bool isDone { get { return request.isDone; } }
        }
    }
}
