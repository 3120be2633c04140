using System;

namespace CydaRel.Tracker.Core.ServerComponent
{
    /// <summary>The server refused a request; the message is the server's, fit to show the user.</summary>
    public class ServerException : Exception
    {
        public ServerException(int statusCode, string code, string message)
            : base(message)
        {
            StatusCode = statusCode;
            Code = code;
        }

        public int StatusCode { get; }

        /// <summary>The server's name for the refusal, where it gives one.</summary>
        public string Code { get; }

        public bool IsUnauthorized => StatusCode == 401;
    }
}
