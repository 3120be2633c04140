using System;
using System.Collections.Generic;
using System.Threading;

namespace CydaRel.Tracker.Core.Common
{
    public static class Retry
    {
        /// <summary>
        /// Tries the action up to maxAttemptCount times, waiting retryInterval between tries;
        /// throws an AggregateException of every failure when none succeeds.
        /// </summary>
        public static void Do(Action action, TimeSpan retryInterval, int maxAttemptCount)
        {
            var exceptions = new List<Exception>();
            for (var attempt = 0; attempt < maxAttemptCount; attempt++)
            {
                if (attempt > 0)
                {
                    Thread.Sleep(retryInterval);
                }

                try
                {
                    action();
                    return;
                }
                catch (Exception exception)
                {
                    exceptions.Add(exception);
                }
            }

            throw new AggregateException(exceptions);
        }
    }
}
