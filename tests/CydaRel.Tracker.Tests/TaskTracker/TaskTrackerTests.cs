/*
 * Drives whole desktops in Task Tracker mode against StandInServer instances. Started builds a
 * container with fake Windows services and initializes the task tracker service and its
 * multi-desktop link, and Desktop adds a login on top. Tests that need clean server state, such as
 * a free timer or a known task list, start their own server, while the class fixture serves the
 * configuration test. The multi-desktop tests run two or three containers against one server and
 * wait, with timeouts, for the conflict prompt and the tracking flags to change as the timer moves
 * between desktops.
 */
using System;
using System.Linq;
using System.Threading;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ApplicationComponent;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using CydaRel.Tracker.ServerStub;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.TaskTracker
{
    /// <summary>Cy at Fabrikam, whose company runs the Task Tracker (mode 1).</summary>
    public class TaskTrackerTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// One instance for the whole test class, handed in by xUnit through IClassFixture.
        /// </summary>
        private readonly StandInServer _server;

        public TaskTrackerTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Owner id of the tasks seeded in the take-over test.
        /// </summary>
        private static readonly Guid Cy = new Guid("a0000000-0000-0000-0000-000000000003");

        /// <summary>A desktop as App starts it in Task Tracker mode, with the Task Tracker window's side menu.</summary>
        private static IUnityContainer Started(string desktopName, TestConfigManager configManager)
        {
            // The desktop name is what other desktops see in the conflict prompt and in
            // RunningElsewhereInfoJson.
            var container = FakeWindowsServices.CreateContainer(configManager, new FakeWindowsServices { DesktopName = desktopName });
            var taskTrackerService = (TaskTrackerService)container.Resolve<ITaskTrackerService>();
            // Initialize runs before InitializeMultiDesktop, which is given the container's timer
            // hub client.
            taskTrackerService.Initialize();
            taskTrackerService.InitializeMultiDesktop(container.Resolve<IEttTimerHubClient>());
            // Resolved only so that the side menu view model exists; the result is not kept.
            container.Resolve<ITaskTrackerSideMenuViewModel>();
            return container;
        }

        /// <summary>A desktop logged in as Cy.</summary>
        private static IUnityContainer Desktop(string desktopName, StandInServer server, TestConfigManager configManager = null)
        {
            // A config passed in is reused by a later Started call to simulate a restart with the
            // same saved login; otherwise each desktop gets a fresh config aimed at the server.
            var container = Started(desktopName, configManager ?? server.CreateConfigManager());
            var login = (LoginViewModel)container.Resolve<ILoginViewModel>();
            login.Email = "cy@fabrikam.test";
            login.Password = "Secret#3";
            login.LogInUser();
            return container;
        }

        [Fact]
        public void AChangeOfTheConfiguredModeIsAnnounced()
        {
            var container = FakeWindowsServices.CreateContainer(_server.CreateConfigManager(), new FakeWindowsServices());
            var taskTrackerService = container.Resolve<ITaskTrackerService>();
            taskTrackerService.Initialize();
            TaskModeChangedEventArgs announced = null;
            taskTrackerService.ModeChanged += (s, e) => announced = e;

            // Assigning the server configuration raises ModeChanged before the next line runs,
            // moving the mode from 0 to 3. Mode 3 counts as Task Tracker mode on and hides the
            // tracking data entry in the side menu.
            container.Resolve<IInMemoryDb>().TrackerConfigFromServer = new TrackerConfigFromServerModel { TrackerSettings = new TrackerSettingsModel { TaskTrackerMode = 3 } };

            Assert.Equal((0, 3), (announced.OldMode, announced.NewMode));
            Assert.True(taskTrackerService.IsTaskTrackerModeOn);
            Assert.False(container.Resolve<ITaskTrackerSideMenuViewModel>().IsTrackingDataNavVisible);
        }

        [Fact]
        public void ATaskAddedThroughTheDialogIsStoredAndListedAndStartsOnlyWithADescription()
        {
            using var server = new StandInServer();
            var container = Desktop("LAPTOP", server);
            // SpinUntil returns false on timeout without failing, so a start that never happens is
            // caught only by later asserts.
            SpinWait.SpinUntil(() => container.Resolve<IInMemoryDb>().TrackingInProgress, 5000);
            var dialog = container.Resolve<AddTaskDialogViewModel>();
            // An empty dialog creates nothing and only sets the message.
            dialog.CreateAsync().Wait();
            Assert.Equal("Please choose a project and an activity, and name the task.", dialog.Message);

            TaskItemAppEntity created = null;
            dialog.Created += (s, task) => created = task;
            // Preselecting loads the project asynchronously, hence the wait; the project must
            // offer exactly one activity for Single to pass.
            dialog.PreselectProject("p3");
            SpinWait.SpinUntil(() => dialog.SelectedProject != null, 5000);
            dialog.SelectedActivity = dialog.ActivitiesList.Single();
            dialog.TaskName = "Ticket 42";
            dialog.CreateAsync().Wait();
            Assert.Equal("Ticket 42", created.Name);
            // The new task reaches the server's store together with its project.
            Assert.Contains(server.Store.Tasks, t => t.Id == created.Id && t.ProjectId == "p3");

            var taskList = (TaskTrackerViewModel)container.Resolve<ITaskTrackerViewModel>();
            // The side menu's timer handler runs before the list is read, and the new task must
            // then be listed.
            container.Resolve<ITaskTrackerSideMenuViewModel>().TimerSelectedCommandHandler();
            var listed = taskList.Tasks.Single(t => t.Id == created.Id);

            // A blank description, two spaces here, is refused with a message asking for at least
            // 3 characters.
            Assert.False(taskList.StartAsync(listed, "  ").Result);
            Assert.Equal("Please describe it in at least 3 characters.", taskList.Message);
            Assert.True(taskList.StartAsync(listed, "Answer the customer").Result);
            // The last Working row carries the chosen task id and the description as its comments.
            var work = container.Resolve<IInMemoryDb>().DayActivitySummaryModels.Last(r => r.TrackerStatus == TrackerStatusEnum.Working);
            Assert.Equal((listed.Id, "Answer the customer"), (work.TaskId, work.UserComments));
            Assert.Equal("Ticket 42", taskList.RunningTaskName);
        }

        [Fact]
        public void OneTimerPerUserAcrossDesktopsFromTheLoginWithTakeOverAndTakeBack()
        {
            // A store of its own: the user's timer must be free at the start.
            using var server = new StandInServer();
            // Two tasks are seeded straight into the server's store before any desktop logs in,
            // and the office desktop must list both.
            server.Store.Tasks.Add(new TaskRecord { Id = "t1", UserId = Cy, Name = "Ticket 1" });
            server.Store.Tasks.Add(new TaskRecord { Id = "t2", UserId = Cy, Name = "Ticket 2" });
            var office = Desktop("OFFICE-PC", server);
            Assert.Equal(2, ((TaskTrackerViewModel)office.Resolve<ITaskTrackerViewModel>()).Tasks.Count);
            var officeDb = office.Resolve<IInMemoryDb>();
            SpinWait.SpinUntil(() => officeDb.TrackingInProgress, 5000);
            // A null task starts the timer without one.
            Assert.True(office.Resolve<ITaskTrackerViewModel>().StartAsync(null, "Morning work").Result);

            // Home logs in too: its automatic start asks, and the user takes the timer there.
            var home = Desktop("HOME-PC", server);
            var homeDb = home.Resolve<IInMemoryDb>();
            var homeConflict = home.Resolve<IMultiDesktopConflictUiState>();
            // The login's automatic start finds the timer held by OFFICE-PC and shows the prompt
            // instead of tracking; Complete(true) takes the timer over.
            SpinWait.SpinUntil(() => homeConflict.IsVisible, 5000);
            Assert.Equal("OFFICE-PC", homeConflict.OtherDeviceName);
            Assert.False(homeDb.TrackingInProgress);
            homeConflict.Complete(true);
            SpinWait.SpinUntil(() => homeDb.TrackingInProgress, 5000);

            // The office desktop stops and records that HOME-PC now holds the timer.
            SpinWait.SpinUntil(() => !officeDb.TrackingInProgress, 5000);
            Assert.False(officeDb.TrackingInProgress);
            Assert.Contains("HOME-PC", officeDb.UserContextAppEntity.RunningElsewhereInfoJson);

            // Taking back reverses it: home stops, office tracks again, the office's
            // RunningElsewhereInfoJson is cleared and home's names OFFICE-PC.
            office.Resolve<ITaskTrackerService>().RequestTakeBackAsync().Wait();
            SpinWait.SpinUntil(() => !homeDb.TrackingInProgress, 5000);
            Assert.True(officeDb.TrackingInProgress);
            Assert.Null(officeDb.UserContextAppEntity.RunningElsewhereInfoJson);
            Assert.Contains("OFFICE-PC", homeDb.UserContextAppEntity.RunningElsewhereInfoJson);
        }

        [Fact]
        public void ARestartWithASavedLoginWhileAnotherDesktopHoldsTheTimerTracksNothing()
        {
            using var server = new StandInServer();
            var office = Desktop("OFFICE-PC", server);
            SpinWait.SpinUntil(() => office.Resolve<IInMemoryDb>().TrackingInProgress, 5000);
            var homeConfig = server.CreateConfigManager();
            var home = Desktop("HOME-PC", server, homeConfig);
            var conflict = home.Resolve<IMultiDesktopConflictUiState>();
            SpinWait.SpinUntil(() => conflict.IsVisible, 5000);
            // Declining leaves the office running; the wait ends once the saved user context
            // records the other desktop, which the restart below reads.
            conflict.Complete(false);
            SpinWait.SpinUntil(() => home.Resolve<IUserContextRegistryService>().GetUserContextFromRegistry()?.RunningElsewhereInfoJson != null, 5000);

            // The next start of HOME-PC: the same saved login, asked once its mode and token are loaded.
            var restarted = Started("HOME-PC", homeConfig);
            restarted.Resolve<IApplicationController>().Initialize().Wait();
            var restartedConflict = restarted.Resolve<IMultiDesktopConflictUiState>();
            SpinWait.SpinUntil(() => restartedConflict.IsVisible, 5000);
            Assert.Equal("OFFICE-PC", restartedConflict.OtherDeviceName);
            restartedConflict.Complete(false);
            var db = restarted.Resolve<IInMemoryDb>();
            SpinWait.SpinUntil(() => db.UserContextAppEntity.RunningElsewhereInfoJson != null, 5000);
            // An explicit start after declining again must still track nothing, while the office
            // keeps the timer.
            restarted.Resolve<ITrackingService>().StartTrackingAsync().Wait();

            Assert.False(db.TrackingInProgress);
            Assert.Empty(db.DayActivitySummaryModels);
            Assert.True(office.Resolve<IInMemoryDb>().TrackingInProgress);
        }

        [Fact]
        public void WorkResumedAfterIdleALockOrPersonalTimeKeepsItsTask()
        {
            using var server = new StandInServer();
            var desktop = Desktop("LAPTOP", server);
            var db = desktop.Resolve<IInMemoryDb>();
            var engine = desktop.Resolve<ITrackingService>();
            engine.Initialize();
            SpinWait.SpinUntil(() => db.TrackingInProgress, 5000);
            Assert.True(desktop.Resolve<ITaskTrackerViewModel>().StartAsync(new TaskItemAppEntity { Id = "t1", Name = "Ticket 1" }, "Answer the customer").Result);

            // Idle, answered as a Coffee break.
            var idle = (IdleTimeConfirmationViewModel)desktop.Resolve<IIdleTimeConfirmationViewModel>();
            // BeginIdleAsync's result feeds the prompt; answering Not working with the Coffee
            // reason records a Break row.
            idle.ShowIdlePrompt(engine.BeginIdleAsync(DateTime.UtcNow).Result);
            idle.NotWorkingCommand.Execute(null);
            idle.SelectedBreakReason = idle.BreakReasonsCollection.Single(b => b.BreakReason == "Coffee");
            idle.SubmitCommand.Execute(null);
            Assert.Contains(db.DayActivitySummaryModels, r => r.TrackerStatus == TrackerStatusEnum.Break);

            // Locking and unlocking the screen is the second interruption, and personal mode below
            // is the third.
            db.IsScreenLocked = true;
            db.IsScreenLocked = false;
            var main = desktop.Resolve<ITrackerInteractiveViewModel>();
            main.SwitchIntoPersonalMode();
            main.SwithIntoWorkingModeFromPersonalMode();
            // Stopping closes the last Working row, so every row is in the list before it is
            // checked.
            engine.StopAsync().Wait();

            // SkipWhile drops Working rows before the first one with a task id, such as a row from
            // the automatic start after login. The 4 rows left are the task's start and its
            // resumption after the break, the unlock and personal time, each keeping t1 and the
            // description.
            var work = db.DayActivitySummaryModels.Where(r => r.TrackerStatus == TrackerStatusEnum.Working).SkipWhile(r => r.TaskId == null).ToList();
            Assert.Equal(4, work.Count);
            Assert.All(work, w => Assert.Equal(("t1", "Answer the customer"), (w.TaskId, w.UserComments)));
        }
    }
}
