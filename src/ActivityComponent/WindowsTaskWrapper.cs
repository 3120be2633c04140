/*
 * Runs caller actions either on a thread-pool task or on the WPF UI thread, and logs their
 * failures instead of passing them back to the caller. The background methods start the work and
 * return at once. The UI methods run the action inline when already on the UI thread or when no
 * Application exists, and otherwise queue it through the dispatcher. Only
 * ExecuteFunctionInUiThreadFunc waits for the UI thread, which lets it hand back func's result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;

namespace CydaRel.Tracker.Windows.ActivityComponent
{
    public class WindowsTaskWrapper : ITaskWrapper, IPriorityTaskWrapper
    {
        readonly ILoggingManager _loggingManager;
        public WindowsTaskWrapper(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Fire-and-forget: the inner catch logs exceptions from action, so the OnlyOnFaulted
        /// continuation logs only a fault that escapes it. The second continuation has no options,
        /// so "Task Completed" is logged after every run, including when the first continuation is
        /// cancelled because nothing faulted.
        /// </summary>
        public void ExecuteAsyncFunctionInNewThread(string description, Func<Task> action)
        {
            _loggingManager.Enter("WindowsTaskWrapper ExecuteAsyncFunctionInNewThread");

            Utilities.TryCatch(description ?? "", () =>
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await action().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error(ex);
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                        _loggingManager.Error($"Task with {description} failed", t.Exception);
                    else
                        _loggingManager.Info("Exception is null in " + description);
                }, TaskContinuationOptions.OnlyOnFaulted)
                .ContinueWith(_ => _loggingManager.Info("Task Completed " + description))
                .ConfigureAwait(false);
            });

            _loggingManager.Exit("WindowsTaskWrapper ExecuteAsyncFunctionInNewThread");
        }

        /// <summary>
        /// Same pattern as the async variant, for a synchronous action.
        /// </summary>
        public void ExecuteFunctionInNewThread(string description, Action action)
        {
            Utilities.TryCatch(description, () =>
            {
                _ = Task.Run(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error(ex);
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                        _loggingManager.Error($"Task with {description} failed", t.Exception);
                    else
                        _loggingManager.Info("Exception is null in " + description);
                }, TaskContinuationOptions.OnlyOnFaulted)
                .ContinueWith(_ => _loggingManager.Info("Task Completed " + description))
                .ConfigureAwait(false);
            });
            _loggingManager.Exit("WindowsTaskWrapper ExecuteFunctionInNewThread");
        }

        /// <summary>
        /// Off the UI thread the action is queued at Normal priority, and this method returns
        /// before it runs. On the UI thread, or with no dispatcher, it runs at once.
        /// </summary>
        public void ExecuteFunctionInUiThreadNow(string description, Action action)
        {
            Utilities.TryCatch(description, () =>
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null)
                {
                    action();
                    return;
                }

                if (dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        Utilities.TryCatch(description, action);
                    }), DispatcherPriority.Normal);
                }
            });
        }

        /// <summary>
        /// Same as ExecuteFunctionInUiThreadNow, except that queued work waits for ApplicationIdle
        /// priority, after pending input and rendering.
        /// </summary>
        public void ExecuteFunctionInUiThread(string description, Action action)
        {
            _loggingManager.Enter("WindowsTaskWrapper ExecuteFunctionInUiThread");
            Utilities.TryCatch(description, () =>
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null)
                {
                    action();
                    return;
                }

                if (dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        Utilities.TryCatch(description, action);
                    }), DispatcherPriority.ApplicationIdle);
                }
            });
            _loggingManager.Exit("WindowsTaskWrapper ExecuteFunctionInUiThread");
        }

        /// <summary>
        /// The task it returns is already completed, because it is built with Task.FromResult after
        /// the synchronous dispatcher call.
        /// </summary>
        public Task<T> ExecuteFunctionInUiThreadFunc<T>(string description, Func<T> func)
        {
            _loggingManager.Enter("WindowsTaskWrapper ExecuteFunctionInUiThreadFunc");

            return Utilities.TryCatchFunc<Task<T>>(description ?? "", () =>
            {
                T returnValue = default(T);
                // Blocks the caller until the UI thread has run func; with no Application, or
                // when the dispatcher call throws, it returns default(T).
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    returnValue = Utilities.TryCatchFunc(description ?? "", func, default(T));
                });

                return Task.FromResult<T>(returnValue);
            }, Task.FromResult(default(T)));
        }
    }
}
