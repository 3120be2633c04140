/*
 * Drives the tracker end to end through its container, view models and engine, with time moved by
 * hand and a StandInServer on the far side of sync. Each test builds the container, puts the test
 * clock in place, logs in, then alternates clock advances with commands, ticks and syncs. Results
 * are read from the in-memory database as spans per status and from the server's store, keyed by
 * user id and then record id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Tracking
{
    /// <summary>
    /// xUnit shares one StandInServer across these tests but builds a new instance per test, so
    /// _fake, _clock and _container start fresh while that server's store carries over.
    /// </summary>
    public class TrackingTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;
        private readonly FakeWindowsServices _fake = new FakeWindowsServices();
        /// <summary>
        /// A 09:00 local start keeps every test using this clock within one date, as the longest
        /// runs 120 minutes.
        /// </summary>
        private readonly TestClock _clock = new TestClock(new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Local));
        private IUnityContainer _container;

        public TrackingTests(StandInServer server)
        {
            _server = server;
        }

        private IInMemoryDb InMemoryDb => _container.Resolve<IInMemoryDb>();
        private TrackingRepresentationViewModel Tracking => (TrackingRepresentationViewModel)_container.Resolve<ITrackingRepresentationViewModel>();
        private TrackingService Engine => (TrackingService)_container.Resolve<ITrackingService>();

        /// <summary>Logs Ada in to Contoso, whose user context starts tracking by itself.</summary>
        private void LogInAndStart(string serverBaseAddress)
        {
            // Each TestConfigManager picks a new random module name, and the address lets a test
            // point the container at a server of its own.
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager { ServerBaseAddress = serverBaseAddress }, _fake);
            // Registered after the container is built and before the tracking service is resolved,
            // so Initialize and login read this hand-moved clock.
            _container.RegisterInstance<IApplicationDateTimeService>(_clock);
            _container.Resolve<ITrackingService>().Initialize();
            LogIn();
        }

        private void LogIn()
        {
            var login = (LoginViewModel)_container.Resolve<ILoginViewModel>();
            login.Email = "ada@contoso.test";
            login.Password = "Secret#1";
            login.LogInUser();
            login.CompanyLogin(login.Companies.First(c => c.Name == "Contoso"));
        }

        /// <summary>Waits for the commands queued so far, which the view commands do not wait for.</summary>
        private void WaitForTheQueue() =>
            _container.Resolve<ICydaRelCommandManager>("MainQueue").Enqueue("wait", () => Task.CompletedTask).Wait();

        private DayActivitySummaryModel[] Spans(TrackerStatusEnum status) =>
            InMemoryDb.DayActivitySummaryModels.Where(r => r.TrackerStatus == status).ToArray();

        [Fact]
        public void APausePlannedForFifteenMinutesResumesByItself()
        {
            LogInAndStart(_server.BaseAddress);
            Assert.True(InMemoryDb.TrackingInProgress);
            Assert.False(Tracking.AreResumeOptionsVisible);

            _clock.Advance(60);
            // After 60 minutes of work, Resume15 pauses tracking, shows the resume options and
            // stores break details.
            Tracking.Resume15Command.Execute(null);
            Assert.False(InMemoryDb.TrackingInProgress);
            Assert.True(Tracking.AreResumeOptionsVisible);
            Assert.NotNull(InMemoryDb.TimeBreakDetailsAppEntity);

            // Ten minutes in, the planned 15 are not up, so a tick leaves tracking paused.
            _clock.Advance(10);
            Engine.Tick().Wait();
            Assert.False(InMemoryDb.TrackingInProgress);

            _clock.Advance(6);
            // At 16 minutes the tick resumes tracking and clears the break details, yet the break
            // span holds exactly the planned 15 minutes, not the 16 that passed.
            Engine.Tick().Wait();
            Assert.True(InMemoryDb.TrackingInProgress);
            Assert.Null(InMemoryDb.TimeBreakDetailsAppEntity);
            Assert.Equal(TimeSpan.FromMinutes(15).TotalMilliseconds, Spans(TrackerStatusEnum.Break).Single().TimeInMilliseconds);
            var work = Spans(TrackerStatusEnum.Working);
            Assert.Equal(2, work.Length);
            // The first work span is the hour before the break; the one opened on resume is still
            // running.
            Assert.Equal(TimeSpan.FromMinutes(60).TotalMilliseconds, work[0].TimeInMilliseconds);
            Assert.Null(work[1].EndApplicationDateTimeEntity);
        }

        [Fact]
        public void ActivityIsMarkedAndALockedScreenIsNotCountedAsWork()
        {
            LogInAndStart(_server.BaseAddress);

            _clock.Advance(5);
            _fake.RaiseUserActivity(_clock.UtcNow);
            Assert.Equal(_clock.UtcNow, InMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem);

            _clock.Advance(5);
            // Locking at minute 10 ends work at 5 + 5 = 10 minutes; unlocking 20 minutes later
            // leaves one 20-minute idle span with tracking still on.
            InMemoryDb.IsScreenLocked = true;
            _clock.Advance(20);
            InMemoryDb.IsScreenLocked = false;

            Assert.Equal(TimeSpan.FromMinutes(20).TotalMilliseconds, Spans(TrackerStatusEnum.Idle).Single().TimeInMilliseconds);
            Assert.Equal(TimeSpan.FromMinutes(10).TotalMilliseconds, Spans(TrackerStatusEnum.Working)[0].TimeInMilliseconds);
            Assert.True(InMemoryDb.TrackingInProgress);
        }

        [Fact]
        public void PersonalTimeIsNotCountedAsWork()
        {
            LogInAndStart(_server.BaseAddress);
            var main = _container.Resolve<ITrackerInteractiveViewModel>();

            _clock.Advance(10);
            main.SwitchIntoPersonalMode();
            // The repeated call opens no second personal span, as Assert.Single below shows.
            main.SwitchIntoPersonalMode();
            _clock.Advance(20);
            main.SwithIntoWorkingModeFromPersonalMode();
            main.SwithIntoWorkingModeFromPersonalMode();
            _clock.Advance(5);

            // Work is 10 minutes before personal mode plus 5 after it, so the summary reads
            // 00:15:00 and the 20 personal minutes count for nothing.
            Tracking.LoadSummaryDetails();
            var summary = (DayActivitySummaryViewModel)_container.Resolve<IDayActivitySummaryViewModel>();
            Assert.Equal("00:15:00", summary.TotalWorkTime);
            Assert.Single(Spans(TrackerStatusEnum.Personal));
            Assert.False(InMemoryDb.IsPersonalMode);
        }

        [Fact]
        public void FinishClosesTheDayAndTheStandInHoldsItsRecords()
        {
            LogInAndStart(_server.BaseAddress);
            _clock.Advance(30);
            Tracking.Resume15Command.Execute(null);
            _clock.Advance(10);
            // ResumeCommand ends the break after 10 of its planned 15 minutes.
            Tracking.ResumeCommand.Execute(null);
            _clock.Advance(45);

            Tracking.FinishCommand.Execute(null);
            // Finish only queues its work, so without this wait the asserts below could run before
            // the day is closed and sent.
            WaitForTheQueue();

            Assert.False(InMemoryDb.TrackingInProgress);
            // The finish time is the clock at Finish, 30 + 10 + 45 = 85 minutes after start.
            Assert.Equal(_clock.UtcNow, InMemoryDb.TimeSummaryAppEntity.FinishDateTimeEntity.RunningDateTime);
            Assert.DoesNotContain(InMemoryDb.DayActivitySummaryModels, r => r.EndApplicationDateTimeEntity == null);
            var stored = _server.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value];
            foreach (var record in InMemoryDb.DayActivitySummaryModels)
            {
                // Every local span, including the one Finish closed, must match the length stored
                // under its id.
                Assert.Equal(record.TimeInMilliseconds, stored[record.Id]["timeInMilliseconds"].GetValue<double>());
            }
            Assert.Contains(_server.Store.TrackerEvents[InMemoryDb.UserContextAppEntity.UserId.Value], e => e["eventMessage"].GetValue<string>() == "Finished the day");
        }

        [Fact]
        public void WhatFailsToSyncOfflineIsSentByTheNextSync()
        {
            // A fixed free port lets a second server open later at the address the container was
            // built with.
            var port = StandInServer.FreePort();
            var server = new StandInServer(port);
            LogInAndStart(server.BaseAddress);
            _clock.Advance(30);
            Engine.StopAsync().Wait();
            server.Dispose();

            var databaseController = _container.Resolve<IDatabaseController>();
            // With the server disposed the sync fails and every span stays unsynced.
            databaseController.ForceSync(true).Wait();
            Assert.True(databaseController.IsLastSyncFailed);
            Assert.All(InMemoryDb.DayActivitySummaryModels, r => Assert.False(r.IsSynced));

            using (var restarted = new StandInServer(port))
            {
                LogIn();
                // With the server back on the same port and the user logged in again, this sync
                // succeeds and the work span from before the outage reaches the new store.
                databaseController.ForceSync(false).Wait();

                Assert.False(databaseController.IsLastSyncFailed);
                var stored = restarted.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value];
                Assert.Contains(Spans(TrackerStatusEnum.Working)[0].Id, stored.Keys);
            }
        }

        [Fact]
        public void ASyncBecauseTheSystemShutsDownSendsTheRunningSpanUpToThatMoment()
        {
            LogInAndStart(_server.BaseAddress);
            // The task id and comment set here are how the span is found below.
            Engine.StartTaskAsync("task-1", "Quarterly report").Wait();
            _clock.Advance(30);

            // CrashSync sends the running span with its 30 minutes so far, yet leaves it open
            // locally and tracking on.
            _container.Resolve<IDayActivitySummaryService>().CrashSync("System Shutdown").Wait();

            var work = InMemoryDb.DayActivitySummaryModels.Single(r => r.TaskId == "task-1" && r.UserComments == "Quarterly report");
            Assert.Equal(TimeSpan.FromMinutes(30).TotalMilliseconds, _server.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value][work.Id]["timeInMilliseconds"].GetValue<double>());
            Assert.Null(work.EndApplicationDateTimeEntity);
            Assert.True(InMemoryDb.TrackingInProgress);
        }

        [Fact]
        public void ASpanThatClosesWhileASyncIsOutGoesWithTheNextSync()
        {
            LogInAndStart(_server.BaseAddress);
            var main = _container.Resolve<ITrackerInteractiveViewModel>();
            var databaseController = _container.Resolve<IDatabaseController>();
            main.SwitchIntoPersonalMode();
            _clock.Advance(3);

            Task sync;
            lock (_server.Store.Lock)
            {
                // The sync is started, the personal span closed and the queue drained, all while
                // the test holds the store's lock; the sync is awaited only after release.
                sync = databaseController.ForceSync(false);
                main.SwithIntoWorkingModeFromPersonalMode();
                WaitForTheQueue();
            }

            sync.Wait();
            // This second sync must leave the closed personal span stored at its full 3 minutes.
            databaseController.ForceSync(false).Wait();
            var stored = _server.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value][Spans(TrackerStatusEnum.Personal).Single().Id];
            Assert.Equal(TimeSpan.FromMinutes(3).TotalMilliseconds, stored["timeInMilliseconds"].GetValue<double>());
        }

        [Fact]
        public void ABreakAcrossMidnightIsOneBreakOfTheDayItBegan()
        {
            // From 22:00, 110 minutes bring the break to 23:50; its planned 30 minutes end at
            // 00:20, and the tick at 00:21 falls on the next date.
            var clock = new TestClock(new DateTime(2026, 12, 14, 22, 0, 0, DateTimeKind.Local));
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager { ServerBaseAddress = _server.BaseAddress }, _fake);
            _container.RegisterInstance<IApplicationDateTimeService>(clock);
            LogIn();

            clock.Advance(110);
            Tracking.Resume30Command.Execute(null);
            clock.Advance(31);
            Engine.Tick().Wait();

            var breakSpan = Spans(TrackerStatusEnum.Break).Single();
            Assert.Equal(TimeSpan.FromMinutes(30).TotalMilliseconds, breakSpan.TimeInMilliseconds);
            // Every span, the break and the work after it included, keeps the date tracking began
            // on.
            Assert.All(InMemoryDb.DayActivitySummaryModels, r => Assert.Equal(new DateTime(2026, 12, 14), r.TimeSheetDate));
        }

        [Fact]
        public void EachPageLoadsWhatWasTracked()
        {
            // A store of its own: the Apps page sums everything synced for the day.
            using var server = new StandInServer(0);
            LogInAndStart(server.BaseAddress);
            _clock.Advance(60);
            Tracking.Resume30Command.Execute(null);
            _clock.Advance(30);
            // The tick comes exactly at the planned 30 minutes and resumes work.
            Engine.Tick().Wait();
            _clock.Advance(30);
            // By now the day holds 60 + 30 = 90 work minutes and one 30-minute break.
            _container.Resolve<IDatabaseController>().ForceSync(true).Wait();
            var main = (TrackerInteractiveViewModel)_container.Resolve<ITrackerInteractiveViewModel>();

            Tracking.LoadSummaryDetails();
            Assert.True(main.IsSummaryPageVisible);
            var summary = (DayActivitySummaryViewModel)_container.Resolve<IDayActivitySummaryViewModel>();
            Assert.Equal(("01:30:00", "00:30:00", "00:00:00"), (summary.TotalWorkTime, summary.TotalBreakTime, summary.TotalIdleTime));

            Tracking.LoadEventsDetails();
            // The events page lists the spans in the order they ran.
            Assert.Equal(new[] { TrackerStatusEnum.Working, TrackerStatusEnum.Break, TrackerStatusEnum.Working },
                ((TimeEventsViewModel)_container.Resolve<ITimeEventsViewModel>()).Records.Select(r => r.TrackerStatus));

            Tracking.LoadSettings();
            Assert.Equal(5, ((WorkingHoursViewModel)_container.Resolve<IWorkingHoursViewModel>()).WorkHours.Count);

            Tracking.LoadActivityDetails();
            var myActivity = (MyActivityViewModel)_container.Resolve<IMyActivityViewModel>();
            Assert.True(myActivity.IsTrackingInProgress);
            Assert.Single(myActivity.Breaks);

            Tracking.LoadAppSummaryDetails();
            var rows = ((AppSummaryViewModel)_container.Resolve<IAppSummaryViewModel>()).Rows;
            var workRow = rows.Single(r => r.Name == "Working");
            // The Working row sums both work spans, 60 + 30 minutes.
            Assert.Equal("01:30:00", workRow.Duration);
            Assert.True(workRow.IslevelTwoVisible);
            Assert.Equal("00:30:00", rows.Single(r => r.Name == "Break").Duration);

            Tracking.LoadMoreOptions();
            Assert.Equal(TrackerPageEnum.MoreOptions, main.CurrentPage);
        }
    }
}
