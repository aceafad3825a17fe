/*
 * Builds plain-text error reports from request and response details and POSTs them to the endpoint
 * returned by RestApi.getAPI_ReportError. Each public overload puts its fields in a fixed order:
 * URL, exception, body, method, then status and output. Each overload then hands the text to the
 * private Send(string). That call sends the report asynchronously, ignores a successful reply and
 * only logs a failure, so reporting never raises an error back to the caller. A separate helper
 * shows a localized disk-full popup that quits the app.
 */
using UnityEngine;
using Assets.Scripts.Api;
using Proyecto26;
using System;

namespace Assets.Scripts.Helpers
{
    public static class ErrorReporting
    {


        /// <summary>
        /// Example report: "Failure Reason: timeout", a blank line, then App Version, Device and OS
        /// Version lines, with no request details.
        /// </summary>
        public static void SendVideoFailure(string failureMessage, string appVersion, string deviceModel, string osVersion)
        {
            string msg = "Failure Reason: " + failureMessage + "\n\n";
            msg += "App Version: " + appVersion + "\n";
            msg += "Device: " + deviceModel + "\n";
            msg += "OS Version: " + osVersion;

            ErrorReporting.Send(msg);
        }


        /// <summary>
        /// A null exceptionMessage is concatenated as an empty string. The Output Status and Output
        /// Text lines are added only when response is non-null.
        /// </summary>
        public static  void Send(RequestHelper currentRequest, ResponseHelper response, string exceptionMessage)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + currentRequest.Uri + "\n";
            errorMsg += "Resulting Exception: \n"; errorMsg += exceptionMessage + "\n";
            errorMsg += "BODY: " + currentRequest.Body + "\n"; errorMsg += "METHOD: " + currentRequest.Method + "\n\n";

            if (response != null)
            {
                errorMsg += "Output Status: " + response.StatusCode.ToString() + "\n"; errorMsg += "Output Text: " + response.Text + "\n";
            }

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// Takes the response as raw text instead of a ResponseHelper. A null exceptionMessage is
        /// written as the literal "null".
        /// </summary>
        public static void Send(RequestHelper currentRequest, string response, string exceptionMessage)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + currentRequest.Uri + "\n";
            errorMsg += "Resulting Exception: \n"; errorMsg += (exceptionMessage != null ? exceptionMessage : "null") + "\n";
            errorMsg += "BODY: " + currentRequest.Body + "\n"; errorMsg += "METHOD: " + currentRequest.Method + "\n\n";
            
            if (response != null)
            {
                errorMsg += "Output Text: " + response + "\n";
            }

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// The status code is passed in separately. The RequestException is written through its
        /// ToString, or as "null" when absent.
        /// </summary>
        public static void Send2(RequestHelper currentRequest, long nStatusCode, Proyecto26.RequestException re, string exceptionMessage)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + currentRequest.Uri + "\n";
            errorMsg += "Resulting Exception: \n"; errorMsg += (exceptionMessage != null ? exceptionMessage : "null") + "\n";
            errorMsg += "BODY: " + currentRequest.Body + "\n"; errorMsg += "METHOD: " + currentRequest.Method + "\n";
            errorMsg += "Status Code: " + nStatusCode + "\n\n";
            errorMsg += "Output Parse Error: " + (re != null ? re.ToString() : "null") + "\n";

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// Takes a bare URL string instead of a RequestHelper, so the report has no BODY or METHOD
        /// lines.
        /// </summary>
        public static void Send(string s, ResponseHelper response, string exceptionMessage)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + s + "\n";
            errorMsg += "Resulting Exception: \n"; errorMsg += (exceptionMessage != null ? exceptionMessage : "null") + "\n";
       
            if (response != null)
            {
                errorMsg += "Output Status: " + response.StatusCode.ToString() + "\n"; errorMsg += "Output Text: " + response.Text + "\n";
            }

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// Each exception section appears only when its message is non-null. The response is read
        /// without a null check, so callers must pass one.
        /// </summary>
        public static void Send(RequestHelper currentRequest, ResponseHelper response, string exceptionMessage, string exception2Message)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + currentRequest.Uri + "\n";
            if( exceptionMessage != null)
            {
                errorMsg += "Resulting Exception: \n"; errorMsg += exceptionMessage + "\n";
            }
            if (exception2Message != null)
            {
                errorMsg += "JSON Parsing Exception: \n"; errorMsg += exception2Message + "\n";
            }
            errorMsg += "BODY: " + currentRequest.Body + "\n"; errorMsg += "METHOD: " + currentRequest.Method + "\n\n";
            errorMsg += "Output Status: " + response.StatusCode.ToString() + "\n"; errorMsg += "Output Text: " + response.Text + "\n";

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// For failures with no response: the report stops after the request's method.
        /// </summary>
        public static void Send(RequestHelper currentRequest, string exceptionMessage)
        {
            string errorMsg = string.Empty;
            errorMsg += "URL: " + currentRequest.Uri + "\n";
            errorMsg += "Resulting Exception: \n"; errorMsg += exceptionMessage + "\n";
            errorMsg += "BODY: " + currentRequest.Body + "\n"; errorMsg += "METHOD: " + currentRequest.Method + "\n\n";

            ErrorReporting.Send(errorMsg);
        }

        /// <summary>
        /// The success callback does nothing; the report endpoint's reply is discarded.
        /// </summary>
        private static Action<ResponseHelper> cb_handle = delegate (ResponseHelper response)
        {
        };

        /// <summary>
        /// A failed report is only logged to the console. It is not retried.
        /// </summary>
        private static Action<Exception> cb_handle_err = delegate (Exception err)
        {
            Debug.Log("Exception=" + err);

        };
        /// <summary>
        /// Every overload ends here. BodyString sends the text as-is, and the call returns before
        /// the POST completes.
        /// </summary>
        static void Send(string msg)
        {
            RequestHelper errReq = new RequestHelper
            {
                Uri = RestApi.getAPI_ReportError(),
                Method = "POST",
                BodyString = msg
            };

            Proyecto26.RestClient.Post(errReq).Then(
                ErrorReporting.cb_handle).Catch(ErrorReporting.cb_handle_err);

        }

        public static void ShowDiskFullErrorMessage()
        {

            // Both title and text are looked up by localization key. The callback ignores which
            // button was pressed, so any button quits the application.
            PopupScreen.Instance.DisplayPopupClickEvent(Welsano.Localization.LocalizationManager.Instance.GetValueForKey("DISK_SPACE_ALERT_TITLE"),
                Welsano.Localization.LocalizationManager.Instance.GetValueForKey("DISK_SPACE_ALERT_TEXT"), (int btnResult) =>
                {
                    Application.Quit();
                });
        }

    }
}
