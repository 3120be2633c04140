/*
 * Runs described work on a new thread or on the UI thread. The Func variant returns a task that
 * carries the result computed on the UI thread.
 */
using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.Common.Interfaces
{
    public interface ITaskWrapper
    {
        void ExecuteAsyncFunctionInNewThread(string description, Func<Task> action);
        void ExecuteFunctionInNewThread(string description, Action action);
        void ExecuteFunctionInUiThread(string description, Action action);
        Task<T> ExecuteFunctionInUiThreadFunc<T>(string description, Func<T> func);
    }
}
