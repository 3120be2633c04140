using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ApplicationCommands.Interfaces
{
    /// <summary>Runs the tracker's commands one at a time, in the order they were queued.</summary>
    public interface ICydaRelCommandManager
    {
        Task Enqueue(string description, Func<Task> command);
    }
}
