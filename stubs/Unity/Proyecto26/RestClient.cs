// Stand-in for Proyecto26.RestClient: real HTTP over one HttpClient on a background task; the answer is delivered on the frame loop (EngineLoop.Post).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RSG;
using UnityEngine;

namespace Proyecto26
{
    public static class RestClient
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static void Get(RequestHelper options, Action<RequestException, ResponseHelper> callback) => Send(options, "GET", callback);
        public static void Post(RequestHelper options, Action<RequestException, ResponseHelper> callback) => Send(options, "POST", callback);
        public static void Put(RequestHelper options, Action<RequestException, ResponseHelper> callback) => Send(options, "PUT", callback);
        public static void Delete(RequestHelper options, Action<RequestException, ResponseHelper> callback) => Send(options, "DELETE", callback);

        /// <summary>Resolved with the response on a 2xx answer, else rejected with a RequestException.</summary>
        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            Send(options, "POST", (err, res) =>
            {
                if (err != null) promise.Reject(err); else promise.Resolve(res);
            });
            return promise;
        }

        /// <summary>The callback always gets a response; on failure its StatusCode is not 2xx (0 when nothing came back) and the exception is set.</summary>
        static void Send(RequestHelper options, string method, Action<RequestException, ResponseHelper> callback)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            options.Method = method;
            HttpRequestMessage message;
            try
            {
                message = Build(options, method);
            }
            catch (Exception e)
            {
                var bad = new ResponseHelper { StatusCode = 0, Error = e.Message };
                EngineLoop.Post(() => callback?.Invoke(new RequestException(e.Message, false, true, 0, ""), bad));
                return;
            }
            int timeout = options.Timeout ?? 0;
            Task.Run(async () =>
            {
                ResponseHelper response;
                RequestException error = null;
                using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                {
                    try
                    {
                        using (HttpResponseMessage answer = await s_Http.SendAsync(message, cts.Token).ConfigureAwait(false))
                        {
                            byte[] data = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            response = new ResponseHelper
                            {
                                StatusCode = (long)answer.StatusCode,
                                Data = data,
                                Text = Encoding.UTF8.GetString(data),
                            };
                            foreach (var h in answer.Headers) response.Headers[h.Key] = string.Join(", ", h.Value);
                            foreach (var h in answer.Content.Headers) response.Headers[h.Key] = string.Join(", ", h.Value);
                            // Any status outside 200–299 counts as an HTTP error here, while
                            // UnityWebRequest, which RestClient relies on, flags only codes of 400
                            // and above.
                            if (response.StatusCode < 200 || response.StatusCode >= 300)
                            {
                                string msg = "HTTP/1.1 " + response.StatusCode + " " + answer.ReasonPhrase;
                                response.Error = msg;
                                error = new RequestException(msg, true, false, response.StatusCode, response.Text);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = e is OperationCanceledException ? "Request timeout" : (e.InnerException?.Message ?? e.Message);
                        response = new ResponseHelper { StatusCode = 0, Error = msg };
                        error = new RequestException(msg, false, true, 0, "");
                    }
                }
                message.Dispose();
                EngineLoop.Post(() => callback?.Invoke(error, response));
            });
        }

        static HttpRequestMessage Build(RequestHelper options, string method)
        {
            var message = new HttpRequestMessage(new HttpMethod(method), options.Uri);
            string body = options.Body != null ? JsonUtility.ToJson(options.Body) : options.BodyString;
            string contentType = string.IsNullOrEmpty(options.ContentType) ? "application/json" : options.ContentType;
            if (options.Headers != null)
            {
                foreach (var h in options.Headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            if (body != null && method != "GET")
            {
                message.Content = new StringContent(body, Encoding.UTF8);
                message.Content.Headers.Remove("Content-Type");
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            message.Headers.TryAddWithoutValidation("Accept", "application/json");
            return message;
        }
    }
}
