/*
 * Sends REST calls through RestClient with a retry loop and turns successful replies into typed
 * callbacks. SendServerCall picks a per-verb sender from the request's Method. Each sender shows
 * the loading panel and issues the call; in the reply it hides the panel and parses a 200 response
 * through ParseResponseWithCallback. On any error, non-200 status or parse failure, it hands
 * GameManager.Response_ErrorRetry a closure that resends the same request object, so the request's
 * retryCounter is the state carried across attempts.
 */
using System;
using UnityEngine.Events;
using Proyecto26;
using UnityEngine;
using Welsano;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Adds the retry budget used by the senders; the same instance is resent on every retry, so
    /// its settings and counter persist across attempts.
    /// </summary>
    public class CSRequestHelper : RequestHelper
    {
        /// <summary>
        /// Replaced after every failure by the value Response_ErrorRetry returns; once it is zero
        /// or below, the failure is also sent to ErrorReporting.Send2.
        /// </summary>
        public int retryCounter = 3;

        public CSRequestHelper()
        {
            Timeout = 60;
        }
    }


    public static class ClientServerManager
    {

        #region Support methods

        /// <summary>
        /// Method is matched case-insensitively, so "post" and "POST" both work. Every argument
        /// error throws synchronously before any request goes out or any panel is shown.
        /// shouldBlockUiEvents only matters when shouldShowLoading is true, since only then is it
        /// passed to the panel.
        /// </summary>
        public static void SendServerCall<T>(CSRequestHelper request, UnityAction<T> responseCallback,
            bool shouldShowLoading = true, bool shouldBlockUiEvents = false) where T : class
        {


            // A null or empty Method throws InvalidOperationException.
            if (string.IsNullOrEmpty(request.Method))
            {
                Debug.LogError("Request Method should not be NULL!!!");
                throw new InvalidOperationException("Request Method should not be NULL!!!");
            }


            switch (request.Method.ToUpper())
            {
                case "GET":
                    SendGetCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    break;
                case "POST":
                    SendPostCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    break;
                case "PUT":
                    SendPutCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    break;
                case "DELETE":
                    SendDeleteCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    break;
                // These verbs have no sender here and throw NotImplementedException; any other
                // string throws FormatException.
                case "HEAD":
                    throw new NotImplementedException();
                case "CONNECT":
                    throw new NotImplementedException();
                case "OPTIONS":
                    throw new NotImplementedException();
                case "TRACE":
                    throw new NotImplementedException();
                default:
                    Debug.LogError("Unidentified Request Method!!!");
                    throw new FormatException("Unidentified Request Method!!!");
            }
        }

        /// <summary>
        /// The loading panel is hidden at the start of the reply on every outcome, so a retry shows
        /// it again when it re-enters this method.
        /// </summary>
        static void SendGetCall<T>(CSRequestHelper request, UnityAction<T> responseCallback,
            bool shouldShowLoading, bool shouldBlockUiEvents) where T : class
        {
            if (shouldShowLoading)
                LoadingPanel.instance.EnableDisableObject(shouldShowLoading, shouldBlockUiEvents);

            RestClient.Get(request, (error, response) =>
            {
                if (shouldShowLoading)
                    LoadingPanel.instance.EnableDisableObject(false, false);

                // ret stays null unless a 200 body failed to parse; on a 200 reply the callback
                // has already run inside the parse by the time the checks below run.
                string ret = null;
                if (response.StatusCode == 200)
                {
                    ret = ParseResponseWithCallback(request, response, responseCallback);
                }

                // Success needs no transport error, status 200 and a null parse result; any one
                // failing takes the retry path. The parse also catches exceptions from
                // responseCallback, so a throwing callback counts as a failure and the request is
                // sent again.
                if (error != null || response.StatusCode != 200 || ret != null)
                {
                    Debug.Log("error1=" + error);
                    Debug.Log("error2=" + ret);
                    Debug.Log("statusCode=" + response.StatusCode);

                    // The report goes out only once the budget is used up, before another retry is
                    // requested.
                    if (request.retryCounter <= 0)
                    {
                        ErrorReporting.Send2(request, response.StatusCode, error, ret);
                    }

                    // The closure re-enters SendGetCall with the same request, so the updated
                    // retryCounter travels with it.
                    request.retryCounter = GameManager.Instance.Response_ErrorRetry(request.retryCounter, () =>
                    {
                        Debug.Log("Retrying.. => " + request.Uri);
                        SendGetCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    });
                    return;
                }
            });
        }

        /// <summary>
        /// Same flow as SendGetCall over RestClient.Post, without the debug logging.
        /// </summary>
        static void SendPostCall<T>(CSRequestHelper request, UnityAction<T> responseCallback,
            bool shouldShowLoading, bool shouldBlockUiEvents) where T : class
        {
            if (shouldShowLoading)
                LoadingPanel.instance.EnableDisableObject(shouldShowLoading, shouldBlockUiEvents);

            RestClient.Post(request, (error, response) =>
            {
                if (shouldShowLoading)
                    LoadingPanel.instance.EnableDisableObject(false, false);

                string ret = null;
                if (response.StatusCode == 200)
                {
                    ret = ParseResponseWithCallback(request, response, responseCallback);
                }

                if (error != null || response.StatusCode != 200 || ret != null)
                {
                    if (request.retryCounter <= 0)
                    {
                        ErrorReporting.Send2(request, response.StatusCode, error, ret);
                    }

                    request.retryCounter = GameManager.Instance.Response_ErrorRetry(request.retryCounter, () =>
                    {
                        SendPostCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    });
                    return;
                }
            });
        }
        /// <summary>
        /// Same flow over RestClient.Put, logging the error, status and parse message first.
        /// </summary>
        static void SendPutCall<T>(CSRequestHelper request, UnityAction<T> responseCallback,
            bool shouldShowLoading, bool shouldBlockUiEvents) where T : class
        {
            if (shouldShowLoading)
                LoadingPanel.instance.EnableDisableObject(shouldShowLoading, shouldBlockUiEvents);

            RestClient.Put(request, (error, response) =>
            {
                if (shouldShowLoading)
                    LoadingPanel.instance.EnableDisableObject(false, false);

                string ret = null;
                if (response.StatusCode == 200)
                {
                    ret = ParseResponseWithCallback(request, response, responseCallback);
                }

                if (error != null || response.StatusCode != 200 || ret != null)
                {
                    Debug.Log("error=" + error);
                    Debug.Log("response.code=" + response.StatusCode);
                    Debug.Log("ret=" + ret);
                    if (request.retryCounter <= 0)
                    {
                        ErrorReporting.Send2(request, response.StatusCode, error, ret);
                    }

                    request.retryCounter = GameManager.Instance.Response_ErrorRetry(request.retryCounter, () =>
                    {
                        SendPutCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    });
                    return;
                }
            });
        }
        /// <summary>
        /// Same flow over RestClient.Delete, without logging.
        /// </summary>
        static void SendDeleteCall<T>(CSRequestHelper request, UnityAction<T> responseCallback,
            bool shouldShowLoading, bool shouldBlockUiEvents) where T : class
        {
            if (shouldShowLoading)
                LoadingPanel.instance.EnableDisableObject(shouldShowLoading, shouldBlockUiEvents);

            RestClient.Delete(request, (error, response) =>
            {
                if (shouldShowLoading)
                    LoadingPanel.instance.EnableDisableObject(false, false);

                string ret = null;
                if (response.StatusCode == 200)
                {
                    ret = ParseResponseWithCallback(request, response, responseCallback);
                }

                if (error != null || response.StatusCode != 200 || ret != null)
                {
                    if (request.retryCounter <= 0)
                    {
                        ErrorReporting.Send2(request, response.StatusCode, error, ret);
                    }

                    request.retryCounter = GameManager.Instance.Response_ErrorRetry(request.retryCounter, () =>
                    {
                        SendDeleteCall(request, responseCallback, shouldShowLoading, shouldBlockUiEvents);
                    });
                    return;
                }
            });
        }
        #endregion

        #region Parsing

        /// <summary>
        /// Returns null on success or a message describing the failure. T picks the decoding:
        /// ResponseHelper passes the raw reply, string passes its Text and rejects an empty body,
        /// and any other type is parsed from Text with JsonUtility. The callback runs only when
        /// both it and the decoded value are non-null.
        /// </summary>
        static string ParseResponseWithCallback<T>(CSRequestHelper request, ResponseHelper serverResponse, UnityAction<T> responseCallback) where T : class
        {
            try
            {
                T ret;

                if (typeof(T) == typeof(ResponseHelper))
                {
                    ret = serverResponse as T;
                }
                else if (typeof(T) == typeof(string))
                {
                    string stringRet = serverResponse.Text;
                    ret = stringRet as T;

                    // Example: with T = string and an empty body this message is returned without
                    // calling the callback, which the sender treats as a failure and retries.
                    if (string.IsNullOrEmpty(stringRet))
                    {
                        return "Possible server error: empty response from server!";
                    }
                }
                else
                {
                    // JsonUtility needs T to be a serializable class whose fields match the JSON
                    // names; a malformed body throws and is caught below.
                    ret = JsonUtility.FromJson<T>(serverResponse.Text);
                }

                if (responseCallback != null && ret != null)
                {
                    responseCallback(ret);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from decoding and from responseCallback both end up here as text for
                // the sender's log and report.
                return ex.ToString();
            }

            return null;
        }
        #endregion

    }
}
