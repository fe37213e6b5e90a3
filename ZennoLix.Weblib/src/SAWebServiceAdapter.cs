using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Base of every web service adapter. TRequest is the JSON metadata sent by the multipart
    /// calls, TResponse the type the reply body is read into. Every call blocks until the reply,
    /// the timeout or the cancel token ends it; the result is always a response object, never an
    /// exception.
    /// </summary>
    public class SAWebServiceAdapter<TRequest, TResponse>
    {
        public class SAWSRequest
        {
            /// <summary>
            /// URI scheme; when not set, port 443 means https and any other port http.
            /// </summary>
            public string Protocal { get; set; }
            public string Host { get; set; }
            public UInt16 Port { get; set; }
            public HttpMethod Method { get; set; }
            /// <summary>
            /// Path below the host, with or without a leading slash.
            /// </summary>
            public string RequestUri { get; set; }
            /// <summary>
            /// Query without the leading '?'.
            /// </summary>
            public string QueryString { get; set; }
            public TimeSpan WaitTimeout { get; set; }
            /// <summary>
            /// Sent as a bearer token in the Authorization header.
            /// </summary>
            public string AuthToken { get; set; }
            /// <summary>
            /// Media type of a string body; JSON when not set.
            /// </summary>
            public string PayloadMediaType { get; set; }
            /// <summary>
            /// Sent in the APPID header when set.
            /// </summary>
            public string APPID { get; set; }

            public SAWSRequest()
            {
                Port = 80;
                Method = HttpMethod.Get;
                WaitTimeout = TimeSpan.FromSeconds(SAWebConstants.DefaultWebRequestTimeout);
            }

            internal Uri BuildUri()
            {
                var scheme = string.IsNullOrEmpty(Protocal) ? (Port == 443 ? Uri.UriSchemeHttps : Uri.UriSchemeHttp) : Protocal;
                var builder = new UriBuilder(scheme, Host, Port);
                var path = RequestUri ?? string.Empty;
                builder.Path = path.StartsWith("/") ? path : "/" + path;
                if (!string.IsNullOrEmpty(QueryString))
                {
                    builder.Query = QueryString;
                }
                return builder.Uri;
            }
        }

        public class SAWSResponse
        {
            /// <summary>
            /// True when no reply came (network error, timeout), when the status code is not a
            /// success, or when the signage envelope's "response" is not API_OK.
            /// </summary>
            public bool IsFault { get; internal set; }
            /// <summary>
            /// True when the caller's cancel token ended the call; a cancelled call is not a fault.
            /// </summary>
            public bool IsCancel { get; internal set; }
            /// <summary>
            /// The body read as TResponse; null when the body is empty or not JSON.
            /// </summary>
            public TResponse ResponseData { get; internal set; }
            public string ResponseRawData { get; internal set; }
            /// <summary>
            /// Null when no reply came.
            /// </summary>
            public HttpResponseHeaders ResponseHeader { get; internal set; }
            public HttpStatusCode StatusCode { get; internal set; }
            public Exception Exception { get; internal set; }
        }

        static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings()
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            // A member that does not fit its type is left at its default instead of failing
            // the whole reply.
            Error = (sender, args) => { args.ErrorContext.Handled = true; },
        };

        public static SAWSResponse SendRequestAsync(SAWSRequest request)
        {
            return _send(request, null, CancellationToken.None);
        }

        /// <summary>
        /// formData, when given, is sent as an url-encoded form body.
        /// </summary>
        public static SAWSResponse SendRequestAsync(SAWSRequest request, IEnumerable<KeyValuePair<string, string>> formData)
        {
            return _send(request, _form_content(formData), CancellationToken.None);
        }

        public static SAWSResponse SendRequestAsync(SAWSRequest request, IEnumerable<KeyValuePair<string, string>> formData, CancellationToken cancelToken)
        {
            return _send(request, _form_content(formData), cancelToken);
        }

        /// <summary>
        /// content, when given, is the body as a string of PayloadMediaType (JSON by default); it
        /// takes the place of formData.
        /// </summary>
        public static SAWSResponse SendRequestAsync(SAWSRequest request, IEnumerable<KeyValuePair<string, string>> formData, string content)
        {
            HttpContent body = content != null
                ? new StringContent(content, Encoding.UTF8, string.IsNullOrEmpty(request.PayloadMediaType) ? "application/json" : request.PayloadMediaType)
                : _form_content(formData);
            return _send(request, body, CancellationToken.None);
        }

        /// <summary>
        /// Drive-style call: metadata alone is sent as JSON, metadata with data as a
        /// multipart/related body (JSON part, then the file bytes), neither as no body.
        /// </summary>
        public static SAWSResponse GoogleAPIMultipartRequestAsync(SAWSRequest request, string token, TRequest metadata, byte[] data, CancellationToken cancelToken)
        {
            request.AuthToken = token;
            HttpContent body = null;
            string json = metadata != null ? JsonConvert.SerializeObject(metadata) : null;
            if (data != null)
            {
                var multipart = new MultipartContent("related", "----------------------------" + Guid.NewGuid().ToString("N"));
                multipart.Add(new StringContent(json ?? "{}", Encoding.UTF8, "application/json"));
                var filePart = new ByteArrayContent(data);
                filePart.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(filePart);
                body = multipart;
            }
            else if (json != null)
            {
                body = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return _send(request, body, cancelToken);
        }

        private static HttpContent _form_content(IEnumerable<KeyValuePair<string, string>> formData)
        {
            return formData != null ? new FormUrlEncodedContent(formData) : null;
        }

        private static SAWSResponse _send(SAWSRequest request, HttpContent body, CancellationToken cancelToken)
        {
            if (request == null) { throw new ArgumentNullException("request"); }
            // The work runs on the thread pool so that a caller on a UI thread does not block its
            // own synchronization context.
            return Task.Run(() => _send_async(request, body, cancelToken)).GetAwaiter().GetResult();
        }

        private static async Task<SAWSResponse> _send_async(SAWSRequest request, HttpContent body, CancellationToken cancelToken)
        {
            var response = new SAWSResponse();
            using (var timeout = new CancellationTokenSource(request.WaitTimeout > TimeSpan.Zero ? request.WaitTimeout : Timeout.InfiniteTimeSpan))
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, cancelToken))
            using (var client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan })
            using (var message = new HttpRequestMessage(request.Method ?? HttpMethod.Get, request.BuildUri()))
            {
                message.Content = body;
                message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (!string.IsNullOrEmpty(request.AuthToken))
                {
                    message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AuthToken);
                }
                if (!string.IsNullOrEmpty(request.APPID))
                {
                    message.Headers.Add("APPID", request.APPID);
                }
                try
                {
                    using (var reply = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false))
                    {
                        response.StatusCode = reply.StatusCode;
                        response.ResponseHeader = reply.Headers;
                        response.ResponseRawData = reply.Content != null ? await reply.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                        response.IsFault = !reply.IsSuccessStatusCode;
                        _read_body(response);
                    }
                }
                catch (OperationCanceledException ex)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        response.IsCancel = true;
                        response.Exception = ex;
                    }
                    else
                    {
                        response.IsFault = true;
                        response.StatusCode = HttpStatusCode.RequestTimeout;
                        response.Exception = new TimeoutException("No reply within " + request.WaitTimeout.ToString(), ex);
                    }
                }
                catch (Exception ex)
                {
                    response.IsFault = true;
                    response.Exception = ex;
                }
            }
            return response;
        }

        private static void _read_body(SAWSResponse response)
        {
            var raw = response.ResponseRawData;
            if (string.IsNullOrWhiteSpace(raw)) { return; }
            var text = raw.TrimStart();
            if (!(text.StartsWith("{") || text.StartsWith("["))) { return; }
            try
            {
                var token = JToken.Parse(text);
                // The signage service wraps every reply in {"response": "API_OK" | error, ...}.
                var result = token.Type == JTokenType.Object ? ((JObject)token)["response"] : null;
                if (result != null && result.Type == JTokenType.String
                    && !string.Equals((string)result, "API_OK", StringComparison.OrdinalIgnoreCase))
                {
                    response.IsFault = true;
                }
                response.ResponseData = token.ToObject<TResponse>(JsonSerializer.Create(s_jsonSettings));
            }
            catch (JsonException ex)
            {
                response.IsFault = true;
                response.Exception = ex;
            }
        }
    }
}
