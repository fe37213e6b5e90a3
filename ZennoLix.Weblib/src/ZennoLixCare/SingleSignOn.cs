/*
 * Signs in with an account name and password through the API server's "sso" endpoint and extracts
 * tokens from the page it returns. Login builds form fields and waits on _send_request_async for
 * the raw body. It passes that body to _extract_tokens, which cuts the JSON argument out of a
 * parent.postMessage( call. That JSON is deserialized into SingleSignOnResponsePostMessageValue,
 * and its data is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class SingleSignOn
    {
        #region login public interface
        /// <summary>
        /// Any failure comes back as a null result rather than a faulted task, whether from a
        /// non-success status, a network error or a parse error.
        /// </summary>
        public static Task<SingleSignOnTokens> Login(string account, string password)
        {
            return Task.Factory.StartNew(() =>
            {
                var signInDataDict = new Dictionary<string, string>();
                signInDataDict["applicationID"] = ZennoLixCareConstants.IADEACARE_APPLICATION_ID;
                signInDataDict["accountName"] = account;
                signInDataDict["password"] = password;
                signInDataDict["userName"] = "admin";
                try
                {
                    var task = _send_request_async(signInDataDict);
                    // Wait rethrows a failure of the inner task as AggregateException, which the
                    // catch below turns into null.
                    task.Wait();
                    if (!task.IsFaulted && task.Result != null)
                    {
                        return _extract_tokens(task.Result);
                    }
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }
        #endregion

        #region private function
        private static async Task<string> _send_request_async(Dictionary<string, string> requestData)
        {
            UriBuilder builder = new UriBuilder(ZennoLixCareConstants.IADEACARE_API_SERVER);
            // Setting Path replaces any path in the server URI, so the request goes to /sso on
            // that host.
            builder.Path = "sso";
            builder.Query = "messageType=iCare-SingleSignOn";
            Uri requestUri = builder.Uri;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
            request.Content = new FormUrlEncodedContent(requestData);

            using (HttpClient httpClient = new HttpClient())
            {
                // The timeout is given in seconds; exceeding it throws, which Login reports as
                // null.
                httpClient.Timeout = TimeSpan.FromSeconds(SAWebConstants.DefaultWebRequestTimeout);
                HttpResponseMessage responseMessage = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                if (responseMessage.IsSuccessStatusCode)
                {
                    return await responseMessage.Content.ReadAsStringAsync();
                }
                else {
                    return null;
                }
            }
        }
        /// <summary>
        /// Example: for ...parent.postMessage('{"data":{}}', "*");... the +19 skips the
        /// 19-character marker, leaving '{"data":{}}', "*". Cutting at the last comma and trimming
        /// gives '{"data":{}}', and dropping the first and last characters leaves {"data":{}}.
        /// Input without the marker or the comma can make Substring throw.
        /// </summary>
        private static SingleSignOnTokens _extract_tokens(String responseFromServer)
        {
            int pos1 = responseFromServer.IndexOf("parent.postMessage(");
            int pos2 = responseFromServer.LastIndexOf(");");
            String jsonString = responseFromServer.Substring(pos1 + 19, pos2 - pos1 - 19);

            var tmpString = jsonString.Substring(0, jsonString.LastIndexOf(',')).TrimStart().TrimEnd();
            var cleanString = tmpString.Substring(1,tmpString.Length-2);
            return JsonConvert.DeserializeObject<SingleSignOnResponsePostMessageValue>(cleanString).data;
        }
        #endregion

        #region response data structure
        internal class SingleSignOnResponsePostMessageValue
        {
            public string messageType { get; set; }
            public int status { get; set; }
            public int statusCode { get; set; }
            public string message { get; set; }
            public SingleSignOnTokens data { get; set; }
        }
        #endregion
    }
}
