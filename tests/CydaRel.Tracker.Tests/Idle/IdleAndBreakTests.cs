using System;
using System.Collections.ObjectModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Newtonsoft.Json;
using Unity;
using Xunit;

namespace CydaRel.Tracker.Tests.Idle
{
    /// <summary>Ada at Contoso: idle after 10 minutes, warned after 5, locked out after 30; Monday's shift from 9:00.</summary>
    public class IdleAndBreakTests : IClassFixture<StandInServer>
    {
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly FakeWindowsServices _fake = new FakeWindowsServices();
        private readonly StandInServer _server;
        private TestClock _clock;
        private IUnityContainer _container;

        public IdleAndBreakTests(StandInServer server)
        {
            _server = server;
        }

        private IInMemoryDb InMemoryDb => _container.Resolve<IInMemoryDb>();
        private TrackerInteractiveViewModel Main => (TrackerInteractiveViewModel)_container.Resolve<ITrackerInteractiveViewModel>();
        private IdleTimeConfirmationViewModel Idle => (IdleTimeConfirmationViewModel)_container.Resolve<IIdleTimeConfirmationViewModel>();
        private TrackingRepresentationViewModel Tracking => (TrackingRepresentationViewModel)_container.Resolve<ITrackingRepresentationViewModel>();
        private ActivityMonitorService Monitor => (ActivityMonitorService)_container.Resolve<IActivityMonitorService>();

        private void StartAt(int hour, int minute)
        {
            _clock = new TestClock(Monday.AddHours(hour).AddMinutes(minute));
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager { ServerBaseAddress = _server.BaseAddress }, _fake);
            _container.RegisterInstance<IApplicationDateTimeService>(_clock);
            _container.Resolve<ITrackingService>().Initialize();
            _container.Resolve<IWorkTimeMatrixActionViewModel>();
            var login = (LoginViewModel)_container.Resolve<ILoginViewModel>();
            login.Email = "ada@contoso.test";
            login.Password = "Secret#1";
            login.LogInUser();
            login.CompanyLogin(login.Companies.First(c => c.Name == "Contoso"));
        }

        private void At(int minutesLater, bool withInput = false)
        {
            _clock.Advance(minutesLater);
            if (withInput)
            {
                _fake.RaiseUserActivity(_clock.UtcNow);
            }

            Monitor.Tick().Wait();
        }

        /// <summary>Input at 9:07, idle prompt at 9:17, back at 9:30: the idle span is 9:07 to 9:30.</summary>
        private DayActivitySummaryModel IdleFromSevenToThirty()
        {
            StartAt(9, 0);
            At(7, withInput: true);
            At(10);
            At(13, withInput: true);
            return InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
        }

        /// <summary>What the reason list does on a pick: a copy of the reason, its questions, its preset text.</summary>
        private void Pick(string reason)
        {
            var picked = Idle.BreakReasonsCollection.Single(b => b.BreakReason == reason);
            Idle.SelectedBreakReason = picked;
            Idle.IsOtherOptionSelected = picked.Id == Idle.OthersBreakReasonId;
            Idle.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>(
                JsonConvert.DeserializeObject<BreakQuestion[]>(picked.QuestionJson ?? "[]"));
        }

        [Fact]
        public void NoInputWarnsAtHalfTheIdleTimeThenPromptsFromTheLastInput()
        {
            StartAt(9, 0);
            At(4);
            Assert.False(Main.IsHalfIdleTimeVisible);
            At(2);
            Assert.True(Main.IsHalfIdleTimeVisible);

            At(1, withInput: true);
            Assert.False(Main.IsHalfIdleTimeVisible);
            At(6);
            _container.Resolve<IHalfIdleTimeViewModel>().HandleWindowClickedToProveAsWorking();
            Assert.False(Main.IsHalfIdleTimeVisible);

            At(10);
            Assert.True(Main.IsIdleFullConfirmationVisible);
            var idle = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
            Assert.Equal(_clock.UtcNow.AddMinutes(-10), idle.StartApplicationDateTimeEntity.RunningDateTime);
            Assert.Equal(TimeSpan.FromMinutes(13).TotalMilliseconds, InMemoryDb.DayActivitySummaryModels[0].TimeInMilliseconds);
        }

        [Fact]
        public void AWorkingAnswerRecordsTheIdleSpanAsWorkAndABreakAnswerAsABreak()
        {
            var idle = IdleFromSevenToThirty();
            Idle.WorkingCommand.Execute(null);
            Assert.Equal(new[] { "Meeting" }, Idle.BreakReasonsCollection.Select(b => b.BreakReason));

            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please choose a reason.", Idle.CompleteWorkingValidationMessage);
            Pick("Meeting");
            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please answer the reason's questions.", Idle.CompleteWorkingValidationMessage);
            Idle.CurrentBreakQuestions[0].Answer = "Planning";
            Idle.WorkDescription = "Sprint planning";
            Idle.SubmitCommand.Execute(null);

            Assert.False(Main.IsIdleFullConfirmationVisible);
            var recorded = InMemoryDb.DayActivitySummaryModels.Single(r => r.Id == idle.Id);
            Assert.Equal(TrackerStatusEnum.Working, recorded.TrackerStatus);
            Assert.Equal(TimeSpan.FromMinutes(23).TotalMilliseconds, recorded.TimeInMilliseconds);
            Assert.Equal(("Sprint planning", new Guid("b0000000-0000-0000-0000-000000000002")), (recorded.UserComments, recorded.BreakReasonId.Value));

            At(11);
            Idle.NotWorkingCommand.Execute(null);
            Pick("Lunch");
            Idle.SubmitCommand.Execute(null);
            Assert.Equal(TrackerStatusEnum.Break, InMemoryDb.DayActivitySummaryModels.Last(r => r.BreakReasonId.HasValue).TrackerStatus);
        }

        [Fact]
        public void AnIdleSpanSplitIntoPiecesRecordsEachPieceButABadSplitIsRefused()
        {
            var idle = IdleFromSevenToThirty();
            Idle.NotWorkingCommand.Execute(null);
            var sevenPast = new TimeSpan(9, 7, 0);
            var halfPast = new TimeSpan(9, 30, 0);
            Idle.SetFromAndToTimesComboItems(sevenPast, halfPast);
            Assert.Equal(24, Idle.IdleStartTimes.Count);

            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = new TimeSpan(9, 5, 0), IdleEndTime = new TimeSpan(9, 12, 0), ActualIdleStartTime = sevenPast, ActualIdleEndTime = halfPast });
            Assert.NotNull(Idle.CompleteWorkingValidationMessage);
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = new TimeSpan(9, 15, 0), IdleEndTime = new TimeSpan(9, 15, 0), ActualIdleStartTime = sevenPast, ActualIdleEndTime = halfPast });
            Assert.NotNull(Idle.CompleteWorkingValidationMessage);
            Assert.Single(Idle.IdleActivitySplits);

            Pick("Lunch");
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = new TimeSpan(9, 10, 0), IdleEndTime = halfPast, ActualIdleStartTime = sevenPast, ActualIdleEndTime = halfPast });
            Assert.Equal(2, Idle.IdleActivitySplits.Count);
            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please give every piece a reason.", Idle.CompleteWorkingValidationMessage);

            Pick("Other");
            Idle.WorkDescription = "Phone call";
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = sevenPast, IdleEndTime = new TimeSpan(9, 10, 0), ActualIdleStartTime = sevenPast, ActualIdleEndTime = new TimeSpan(9, 10, 0) });
            Idle.SubmitCommand.Execute(null);

            Assert.Null(Idle.CompleteWorkingValidationMessage);
            var pieces = InMemoryDb.DayActivitySummaryModels.Where(r => r.BreakReasonId.HasValue).ToList();
            Assert.Equal(new[] { 3d, 20d }, pieces.Select(p => TimeSpan.FromMilliseconds(p.TimeInMilliseconds.Value).TotalMinutes));
            Assert.Equal(idle.Id, pieces[0].Id);
            Assert.Equal("Phone call", pieces[0].UserComments);
            Assert.DoesNotContain(InMemoryDb.DayActivitySummaryModels, r => r.TrackerStatus == TrackerStatusEnum.Idle);
        }

        [Fact]
        public void ABreakForOtherNeedsTheUsersTextThenStarts()
        {
            StartAt(9, 0);
            At(20);
            Tracking.LongBreakCommand.Execute(null);
            Assert.True(Tracking.AreBreakOptionsVisible);

            var other = Tracking.BreakReasonsCollection.Single(b => b.BreakReason == "Other");
            Tracking.SelecetdBreakReason = other;
            Tracking.IsOtherOptionSelected = other.Id == Tracking.OthersBreakReasonId;
            Tracking.StartBreakCommand.Execute(null);
            Assert.Equal("Please describe it in at least 3 characters.", Tracking.BreakOptionValidationMessage);
            Assert.True(InMemoryDb.TrackingInProgress);

            Tracking.UserTypedReason = "Doctor";
            Tracking.StartBreakCommand.Execute(null);

            Assert.False(Tracking.AreBreakOptionsVisible);
            Assert.False(InMemoryDb.TrackingInProgress);
            var breakSpan = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Break);
            Assert.Equal((other.Id, "Doctor"), (breakSpan.BreakReasonId.Value, breakSpan.UserComments));
        }

        [Fact]
        public void ThePowerActionRunsOnceAfterTheInactivityOnlyFromTheSoleSession()
        {
            StartAt(9, 0);
            At(29);
            Assert.Contains("PulseCountdownKeepAlive", _fake.Calls);
            At(1);
            At(1);
            Assert.Single(_fake.Calls, "TryPerform LockOut");

            _fake.IsSoleSession = false;
            At(1, withInput: true);
            At(30);
            Assert.Single(_fake.Calls, "TryPerform LockOut");
        }

        [Fact]
        public void TheBreakReminderComesAfterTheChosenContinuousWork()
        {
            StartAt(9, 0);
            Main.BreakReminderSelectedIndex = 2;
            Assert.Equal(2, InMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex);

            At(5, withInput: true);
            At(5, withInput: true);
            Assert.False(_container.Resolve<IUserNotificationViewModel>().IsVisible);
            for (var i = 0; i < 10; i++)
            {
                At(5, withInput: true);
            }

            Assert.True(_container.Resolve<IUserNotificationViewModel>().IsVisible);
        }

        [Fact]
        public void ALateStartAsksForAReasonThatIsRecorded()
        {
            StartAt(9, 30);
            var matrix = (WorkTimeMatrixActionViewModel)_container.Resolve<IWorkTimeMatrixActionViewModel>();
            Assert.True(matrix.IsVisible);

            matrix.SubmitCommand.Execute(null);
            Assert.Equal("Please choose a reason and write a comment.", matrix.ValidationMessage);

            matrix.SelecetdBreakReason = matrix.BreakReasonsCollection.Single();
            matrix.Comment = "Road works";
            matrix.SubmitCommand.Execute(null);

            Assert.False(matrix.IsVisible);
            Assert.Contains(InMemoryDb.TrackerEvents, e => e.EventMessage == "LateStart: Traffic - Road works");
        }
    }
}
