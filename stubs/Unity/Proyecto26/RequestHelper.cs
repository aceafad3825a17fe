// Stand-in for Proyecto26 (RestClient for Unity): the request, response and error types the game passes around.
using System;
using System.Collections.Generic;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }
        public string Method { get; set; }
        /// <summary>May be null.</summary>
        public Dictionary<string, string> Headers { get; set; }
        /// <summary>Sent as UnityEngine.JsonUtility.ToJson(Body); takes precedence over BodyString.</summary>
        public object Body { get; set; }
        /// <summary>Sent as is.</summary>
        public string BodyString { get; set; }
        /// <summary>Seconds; null or 0 waits without limit.</summary>
        public int? Timeout { get; set; }
        public string ContentType { get; set; } = "application/json";
    }

    public class ResponseHelper
    {
        /// <summary>0 when no answer came (transport failure).</summary>
        public long StatusCode { get; internal set; }
        public string Text { get; internal set; } = "";
        public byte[] Data { get; internal set; } = new byte[0];
        public Dictionary<string, string> Headers { get; internal set; } = new Dictionary<string, string>();
        public string Error { get; internal set; }

        public override string ToString() => "StatusCode: " + StatusCode + ", Text: " + Text + (Error != null ? ", Error: " + Error : "");
    }

    public class RequestException : Exception
    {
        public bool IsHttpError { get; }
        public bool IsNetworkError { get; }
        public long StatusCode { get; }
        /// <summary>The error text of the transport or the HTTP status.</summary>
        public string ServerMessage { get; }
        /// <summary>The body of the answer, if any.</summary>
        public string Response { get; }

        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode, string response)
            : base(message)
        {
            IsHttpError = isHttpError;
            IsNetworkError = isNetworkError;
            StatusCode = statusCode;
            ServerMessage = message;
            Response = response;
        }
    }
}
