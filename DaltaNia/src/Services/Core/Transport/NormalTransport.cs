/*
 * Sends a request over HttpClient. It builds the URL once, then on each attempt creates a new
 * request message with the method, headers and a JSON or form body. It retries on failure status
 * or exception with a growing delay and returns the body of the first successful response. The
 * base class's RequestAsync calls this and parses the returned text.
 */
using System.Net.Http;
using System;
using System.Threading.Tasks;
using DaltaNia.Services.Core.Common;
using DaltaNia.Utilities;
using System.Net;

namespace DaltaNia.Services.Core.Transport
{
    internal class NormalTransport : MTransport
    {

        protected override async Task<string> OnRequestAsync()
        {
            var url = BuildUrl();
            // The query is left out of the log, since it can carry the signature, session id and
            // refresh token.
            LogHelper.WriteLog(Host + Path);
            
            // ServicePointManager settings are process-wide, so this replaces the protocol choice
            // for other HTTP traffic in the process too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A new HttpClient is created and disposed per request, and only the retries of that
            // request share it.
            using (HttpClient client = new HttpClient())
            {
                string responseContent = null;
                const int maxRetries = 3;
                const int delayMilliseconds = 1000;

                // Up to three attempts are made. After a non-success status the loop waits 1000 ms
                // times the attempt number (1 s, then 2 s). After a third non-success status the
                // loop ends with null. Exceptions are retried the same way, but on the third
                // attempt they propagate.
                for (int i = 1; i <= maxRetries; i++)
                {
                    try
                    {
                        // The request message is rebuilt on every attempt because HttpClient
                        // refuses to send the same HttpRequestMessage twice.
                        HttpResponseMessage response;

                        // 构造请求
                        var request = new HttpRequestMessage
                        {
                            RequestUri = new Uri(url),
                            Method = GetHttpMethod(Method),
                        };
                        request.Headers.Add("Cache-Control", "no-cache");

                        if (AdditionalHeaders.Count > 0)
                        {
                            foreach (var header in AdditionalHeaders)
                            {
                                request.Headers.Add(header.Key, header.Value);
                            }
                        }

                        // A JSON body takes precedence. ContentParameters are sent as form data
                        // only when JsonContent is null or empty.
                        if (!string.IsNullOrEmpty(JsonContent))
                        {
                            request.Content = new StringContent(JsonContent, System.Text.Encoding.UTF8, "application/json");
                        }
                        else if (ContentParameters.Count > 0)
                        {
                            // Convert parameters to form URL encoded content
                            request.Content = new FormUrlEncodedContent(ContentParameters);
                        }

                        // Asynchronously send the request
                        response = await client.SendAsync(request);

                        // Check the response status
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            responseContent = await response.Content.ReadAsStringAsync();
                            // If success break
                            break;
                        }
                        else if (i < maxRetries)
                        {
                            // Wait before retrying
                            await Task.Delay(delayMilliseconds * i);
                        }

                    }
                    catch (Exception)
                    {
                        // Check if it's the last attempt
                        if (i >= maxRetries)
                            throw;
                        // Wait before retrying
                        else await Task.Delay(delayMilliseconds * i);
                    }
                }
                // This is null when every attempt got a non-success status, and RequestAsync then
                // passes that null to JsonHelper.
                return responseContent;
            }
        }
    }
}
