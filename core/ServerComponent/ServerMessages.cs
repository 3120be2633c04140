using System;

namespace CydaRel.Tracker.Core.ServerComponent
{
    public static class ServerMessages
    {
        public const string ServerUnreachable = "The server cannot be reached. Please check your connection and try again.";

        /// <summary>What the user is told when a request to the server fails.</summary>
        public static string For(Exception exception)
        {
            return exception is ServerException serverException ? serverException.Message : ServerUnreachable;
        }
    }
}
