/*
 * Checks that CydaRelCommandManager runs queued work one command at a time, in the order it was
 * enqueued. The first command waits on a TaskCompletionSource, a throwing command sits between,
 * and the third may run only after the first has ended.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ApplicationCommands;
using Xunit;

namespace CydaRel.Tracker.Tests.Application
{
    public class CydaRelCommandManagerTests
    {
        [Fact]
        public void CommandsRunOneAtATimeInTheOrderTheyCame()
        {
            var configManager = new TestConfigManager();
            var queue = new CydaRelCommandManager(TestEnvironment.CreateLogger(configManager));
            var order = new List<string>();
            var firstMayEnd = new TaskCompletionSource<bool>();

            var first = queue.Enqueue("first", async () =>
            {
                order.Add("first started");
                await firstMayEnd.Task;
                order.Add("first ended");
            });
            // Task.WaitAll throws if any task faulted, so this test also requires the failing
            // command's returned task to finish without a fault, and the failure must not stop
            // "second" from running.
            var failing = queue.Enqueue("failing", () => throw new System.InvalidOperationException());
            var second = queue.Enqueue("second", () =>
            {
                order.Add("second");
                return Task.CompletedTask;
            });

            // The first command has run up to its await; the other two must still be waiting
            // behind it.
            Assert.Equal(new[] { "first started" }, order);
            firstMayEnd.SetResult(true);
            Task.WaitAll(first, failing, second);
            Assert.Equal(new[] { "first started", "first ended", "second" }, order);
        }
    }
}
