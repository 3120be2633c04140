using System;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.ApplicationCommands
{
    public class CydaRelCommandManager : ICydaRelCommandManager
    {
        private readonly ILoggingManager _loggingManager;
        private readonly SemaphoreSlim _queue = new SemaphoreSlim(1, 1);

        public CydaRelCommandManager(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Runs the command after every command queued before it has finished. A failing command
        /// is logged and does not stop the queue.
        /// </summary>
        public async Task Enqueue(string description, Func<Task> command)
        {
            await _queue.WaitAsync().ConfigureAwait(false);
            try
            {
                await command().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, description, nameof(CydaRelCommandManager));
            }
            finally
            {
                _queue.Release();
            }
        }
    }
}
