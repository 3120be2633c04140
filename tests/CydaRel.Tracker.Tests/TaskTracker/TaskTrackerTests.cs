using System;
using System.Linq;
using System.Threading;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Services;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.TaskTracker
{
    /// <summary>Cy at Fabrikam, whose company runs the Task Tracker (mode 1).</summary>
    public class TaskTrackerTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public TaskTrackerTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>A desktop as App starts it in Task Tracker mode, logged in as Cy.</summary>
        private IUnityContainer Desktop(string desktopName, StandInServer server)
        {
            var container = FakeWindowsServices.CreateContainer(server.CreateConfigManager(), new FakeWindowsServices { DesktopName = desktopName });
            var taskTrackerService = (TaskTrackerService)container.Resolve<ITaskTrackerService>();
            taskTrackerService.Initialize();
            taskTrackerService.InitializeMultiDesktop(container.Resolve<IEttTimerHubClient>());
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

            container.Resolve<IInMemoryDb>().TrackerConfigFromServer = new TrackerConfigFromServerModel { TrackerSettings = new TrackerSettingsModel { TaskTrackerMode = 3 } };

            Assert.Equal((0, 3), (announced.OldMode, announced.NewMode));
            Assert.True(taskTrackerService.IsTaskTrackerModeOn);
            Assert.False(container.Resolve<ITaskTrackerSideMenuViewModel>().IsTrackingDataNavVisible);
        }

        [Fact]
        public void ATaskAddedThroughTheDialogIsStoredAndListedAndStartsOnlyWithADescription()
        {
            var container = Desktop("LAPTOP", _server);
            var dialog = container.Resolve<AddTaskDialogViewModel>();
            dialog.CreateAsync().Wait();
            Assert.Equal("Please choose a project and an activity, and name the task.", dialog.Message);

            TaskItemAppEntity created = null;
            dialog.Created += (s, task) => created = task;
            dialog.PreselectProject("p3");
            SpinWait.SpinUntil(() => dialog.SelectedProject != null, 5000);
            dialog.SelectedActivity = dialog.ActivitiesList.Single();
            dialog.TaskName = "Ticket 42";
            dialog.CreateAsync().Wait();
            Assert.Equal("Ticket 42", created.Name);
            Assert.Contains(_server.Store.Tasks, t => t.Id == created.Id && t.ProjectId == "p3");

            var taskList = (TaskTrackerViewModel)container.Resolve<ITaskTrackerViewModel>();
            container.Resolve<ITaskTrackerSideMenuViewModel>().TimerSelectedCommandHandler();
            var listed = taskList.Tasks.Single(t => t.Id == created.Id);

            Assert.False(taskList.StartAsync(listed, "  ").Result);
            Assert.Equal("Please describe it in at least 3 characters.", taskList.Message);
            Assert.True(taskList.StartAsync(listed, "Answer the customer").Result);
            var work = container.Resolve<IInMemoryDb>().DayActivitySummaryModels.Last(r => r.TrackerStatus == TrackerStatusEnum.Working);
            Assert.Equal((listed.Id, "Answer the customer"), (work.TaskId, work.UserComments));
            Assert.Equal("Ticket 42", taskList.RunningTaskName);
        }

        [Fact]
        public void OneTimerPerUserAcrossDesktopsWithTakeOverAndTakeBack()
        {
            // A store of its own: the user's timer must be free at the start.
            using var server = new StandInServer();
            var office = Desktop("OFFICE-PC", server);
            var home = Desktop("HOME-PC", server);
            var officeTasks = office.Resolve<ITaskTrackerViewModel>();
            Assert.True(officeTasks.StartAsync(null, "Morning work").Result);

            // Home starts too: the user is asked, and takes the timer.
            var homeConflict = home.Resolve<IMultiDesktopConflictUiState>();
            var homeStart = home.Resolve<ITaskTrackerViewModel>().StartAsync(null, "Evening work");
            SpinWait.SpinUntil(() => homeConflict.IsVisible, 5000);
            Assert.Equal("OFFICE-PC", homeConflict.OtherDeviceName);
            homeConflict.Complete(true);
            Assert.True(homeStart.Result);

            var officeDb = office.Resolve<IInMemoryDb>();
            SpinWait.SpinUntil(() => !officeDb.TrackingInProgress, 5000);
            Assert.False(officeDb.TrackingInProgress);
            Assert.Contains("HOME-PC", officeDb.UserContextAppEntity.RunningElsewhereInfoJson);

            office.Resolve<ITaskTrackerService>().RequestTakeBackAsync().Wait();
            var homeDb = home.Resolve<IInMemoryDb>();
            SpinWait.SpinUntil(() => !homeDb.TrackingInProgress, 5000);
            Assert.True(officeDb.TrackingInProgress);
            Assert.Null(officeDb.UserContextAppEntity.RunningElsewhereInfoJson);
            Assert.Contains("OFFICE-PC", homeDb.UserContextAppEntity.RunningElsewhereInfoJson);
        }
    }
}
