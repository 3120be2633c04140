/*
 * Drives idle detection, idle prompts and their splits, breaks, the power action, the break
 * reminder and late starts through the real view models, using a TestClock and the class-wide
 * StandInServer. StartAt builds the container, swaps in the clock, starts tracking and logs in to
 * the company. Each At moves the clock on, may raise input at the new time, and runs one monitor
 * Tick, so every At is a single point where the tracker looks. Stored syncs and then reads a
 * record back from the server's store, so tests check what was sent, not only local state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ApplicationCommands.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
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
        /// <summary>
        /// Midnight of a fixed day, with no DateTimeKind set. StartAt adds hours and minutes to it,
        /// and the midnight test converts it with ToUniversalTime, so it is read as local time.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets its own fake and its own
        /// Calls.
        /// </summary>
        private readonly FakeWindowsServices _fake = new FakeWindowsServices();
        private readonly StandInServer _server;
        /// <summary>
        /// The clock and the container stay null until StartAt runs, so every helper below needs
        /// StartAt first.
        /// </summary>
        private TestClock _clock;
        private IUnityContainer _container;

        public IdleAndBreakTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// These properties resolve on every access and cast to the concrete view models, whose
        /// commands and properties the tests drive directly.
        /// </summary>
        private IInMemoryDb InMemoryDb => _container.Resolve<IInMemoryDb>();
        private TrackerInteractiveViewModel Main => (TrackerInteractiveViewModel)_container.Resolve<ITrackerInteractiveViewModel>();
        private IdleTimeConfirmationViewModel Idle => (IdleTimeConfirmationViewModel)_container.Resolve<IIdleTimeConfirmationViewModel>();
        private TrackingRepresentationViewModel Tracking => (TrackingRepresentationViewModel)_container.Resolve<ITrackingRepresentationViewModel>();
        private ActivityMonitorService Monitor => (ActivityMonitorService)_container.Resolve<IActivityMonitorService>();

        private void StartAt(int hour, int minute, long ticks = 0)
        {
            // The extra ticks let a start land a fraction of a millisecond past the minute; the
            // midnight test uses this.
            _clock = new TestClock(Monday.AddHours(hour).AddMinutes(minute).AddTicks(ticks));
            _container = FakeWindowsServices.CreateContainer(new TestConfigManager { ServerBaseAddress = _server.BaseAddress }, _fake);
            // The clock is registered after CreateContainer, which replaces the default date-time
            // service, and before anything that reads the time is resolved.
            _container.RegisterInstance<IApplicationDateTimeService>(_clock);
            _container.Resolve<ITrackingService>().Initialize();
            // The work-time matrix view model is resolved before login, so it already exists while
            // the login and the company pick run. The late-start tests read it straight after
            // StartAt.
            _container.Resolve<IWorkTimeMatrixActionViewModel>();
            var login = (LoginViewModel)_container.Resolve<ILoginViewModel>();
            login.Email = "ada@contoso.test";
            login.Password = "Secret#1";
            login.LogInUser();
            login.CompanyLogin(login.Companies.First(c => c.Name == "Contoso"));
        }

        private void At(int minutesLater, bool withInput = false)
        {
            // The clock moves first and the input is stamped with the new time, so input in a step
            // counts as happening at the end of that step. From StartAt(9, 0), At(7, withInput:
            // true) gives input at 9:07, and a following At(10) ticks at 9:17 with ten minutes of
            // no input.
            _clock.Advance(minutesLater);
            if (withInput)
            {
                _fake.RaiseUserActivity(_clock.UtcNow);
            }

            Monitor.Tick().Wait();
        }

        /// <summary>The record as the stand-in holds it once synced.</summary>
        private System.Text.Json.Nodes.JsonNode Stored(Guid recordId)
        {
            // The sync runs first so the store holds the latest local state; the record is then
            // looked up by user id and record id.
            _container.Resolve<IDatabaseController>().ForceSync(false).Wait();
            return _server.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value][recordId];
        }

        private void WaitForTheQueue() =>
            _container.Resolve<ICydaRelCommandManager>("MainQueue").Enqueue("wait", () => System.Threading.Tasks.Task.CompletedTask).Wait();

        /// <summary>What the split view makes of a time picked from a list: its "hh:mm" with the seconds and milliseconds of the bound.</summary>
        private static TimeSpan FromList(ComboTimeSpansModel item, TimeSpan bound) =>
            TimeSpan.ParseExact(item.DisplayText, @"hh\:mm", null) + TimeSpan.FromSeconds(bound.Seconds) + TimeSpan.FromMilliseconds(bound.Milliseconds);

        /// <summary>
        /// Converts a stored UTC running time to a local time of day, the form the split inputs
        /// use. Past midnight the value wraps to a small number, so 00:24 is less than a start of
        /// 23:44.
        /// </summary>
        private static TimeSpan LocalTimeOfDay(DateTime utc) => utc.ToLocalTime().TimeOfDay;

        /// <summary>Input at 9:07, idle prompt at 9:17, back at 9:30: the idle span is 9:07 to 9:30.</summary>
        private DayActivitySummaryModel IdleFromSevenToThirty()
        {
            // The clock is left at 9:30 with the prompt still open, so the caller answers it.
            // Single throws unless exactly one Idle record exists.
            StartAt(9, 0);
            At(7, withInput: true);
            At(10);
            At(13, withInput: true);
            return InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
        }

        /// <summary>What the reason list does on a pick: a copy of the reason, its questions, its preset text.</summary>
        private void Pick(string reason)
        {
            // Single throws if the reason is not on offer. A null QuestionJson gives no questions,
            // and each pick builds new question objects, so answers given under an earlier pick
            // are lost.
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
            // The clock reads 9:04, four minutes without input, so no warning yet. The next step
            // reaches 9:06, which is past half the idle time, and the warning shows.
            At(4);
            Assert.False(Main.IsHalfIdleTimeVisible);
            At(2);
            Assert.True(Main.IsHalfIdleTimeVisible);

            At(1, withInput: true);
            Assert.False(Main.IsHalfIdleTimeVisible);
            At(6);
            // At 9:13, six minutes after the 9:07 input, the warning is up again; clicking the
            // window counts as work and hides it.
            _container.Resolve<IHalfIdleTimeViewModel>().HandleWindowClickedToProveAsWorking();
            Assert.False(Main.IsHalfIdleTimeVisible);

            At(10);
            Assert.True(Main.IsIdleFullConfirmationVisible);
            var idle = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
            // The prompt comes at 9:23. The idle span must start ten minutes earlier, at 9:13, the
            // click, not at the 9:07 input.
            Assert.Equal(_clock.UtcNow.AddMinutes(-10), idle.StartApplicationDateTimeEntity.RunningDateTime);
            // The first record covers 9:00 to 9:13, which is 13 minutes of work.
            Assert.Equal(TimeSpan.FromMinutes(13).TotalMilliseconds, InMemoryDb.DayActivitySummaryModels[0].TimeInMilliseconds);
        }

        [Fact]
        public void AWorkingAnswerRecordsTheIdleSpanAsWorkAndABreakAnswerAsABreak()
        {
            var idle = IdleFromSevenToThirty();
            Idle.WorkingCommand.Execute(null);
            // Answering that the user was working leaves only the reason offered for working,
            // "Meeting".
            Assert.Equal(new[] { "Meeting" }, Idle.BreakReasonsCollection.Select(b => b.BreakReason));

            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please choose a reason.", Idle.CompleteWorkingValidationMessage);
            // The split view picks the first reason as a copy without its questions.
            var meeting = Idle.BreakReasonsCollection.Single();
            // The copy has no QuestionJson. The test then expects the submit to load the reason's
            // questions into CurrentBreakQuestions and refuse while they are unanswered.
            Idle.SelectedBreakReason = new BreakReasonsModel { Id = meeting.Id, BreakReason = meeting.BreakReason };
            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please answer the reason's questions.", Idle.CompleteWorkingValidationMessage);
            Idle.CurrentBreakQuestions.Single(q => q.Question == "Which meeting?").Answer = "Sprint review";
            Idle.WorkDescription = "Sprint planning";
            Idle.SubmitCommand.Execute(null);

            Assert.False(Main.IsIdleFullConfirmationVisible);
            var recorded = InMemoryDb.DayActivitySummaryModels.Single(r => r.Id == idle.Id);
            Assert.Equal(TrackerStatusEnum.Working, recorded.TrackerStatus);
            // The idle span 9:07 to 9:30 is recorded as 23 minutes of work, under the same record
            // id.
            Assert.Equal(TimeSpan.FromMinutes(23).TotalMilliseconds, recorded.TimeInMilliseconds);
            Assert.Equal(("Sprint planning", new Guid("b0000000-0000-0000-0000-000000000002")), (recorded.UserComments, recorded.BreakReasonId.Value));
            // The question's answer reaches the server as the first entry of breakOptionResponses.
            Assert.Equal("Sprint review", Stored(idle.Id)["breakOptionResponses"][0]["answer"].GetValue<string>());

            // At 9:41, eleven minutes with no input since 9:30, a second prompt opens; a
            // not-working answer with "Lunch" makes that span a Break.
            At(11);
            Idle.NotWorkingCommand.Execute(null);
            Pick("Lunch");
            Idle.SubmitCommand.Execute(null);
            Assert.Equal(TrackerStatusEnum.Break, InMemoryDb.DayActivitySummaryModels.Last(r => r.BreakReasonId.HasValue).TrackerStatus);
        }

        [Fact]
        public void AForcedSyncWhileThePromptIsUpLeavesAllTheTimeAwayToTheAnswer()
        {
            StartAt(9, 0);
            At(7, withInput: true);
            At(10);
            var idle = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
            At(10);
            // Input at 9:07, prompt at 9:17, and the sync at 9:27 sends the open idle span as 20
            // minutes (9:07 to 9:27).
            _container.Resolve<IDatabaseController>().ForceSync(true).Wait();
            Assert.Equal(TimeSpan.FromMinutes(20).TotalMilliseconds, Stored(idle.Id)["timeInMilliseconds"].GetValue<double>());
            At(10, withInput: true);

            Idle.WorkingCommand.Execute(null);
            Pick("Meeting");
            Idle.CurrentBreakQuestions.Single().Answer = "Sprint review";
            Idle.WorkDescription = "Sprint planning";
            Idle.SubmitCommand.Execute(null);

            // Back at 9:37, the working answer must cover all 30 minutes from 9:07, not just the
            // 10 minutes left after the sync.
            Assert.Equal(TimeSpan.FromMinutes(30).TotalMilliseconds, InMemoryDb.DayActivitySummaryModels.Single(r => r.Id == idle.Id).TimeInMilliseconds);
            Assert.Equal("Working", Stored(idle.Id)["trackerStatus"].GetValue<string>());
            var stored = _server.Store.Records[InMemoryDb.UserContextAppEntity.UserId.Value];
            // Every local record is looked up on the server here, so each one must have been sent;
            // none may still be stored as Idle.
            Assert.DoesNotContain(InMemoryDb.DayActivitySummaryModels, r => stored[r.Id]["trackerStatus"].GetValue<string>() == "Idle");
        }

        [Fact]
        public void AnIdleSpanSplitIntoPiecesRecordsEachPieceButABadSplitIsRefused()
        {
            var idle = IdleFromSevenToThirty();
            Idle.NotWorkingCommand.Execute(null);
            var sevenPast = new TimeSpan(9, 7, 0);
            var halfPast = new TimeSpan(9, 30, 0);
            Idle.SetFromAndToTimesComboItems(sevenPast, halfPast);
            // The start list offers every minute from 9:07 to 9:30 inclusive, which makes 24
            // entries.
            Assert.Equal(24, Idle.IdleStartTimes.Count);

            // A piece that starts at 9:05, before the span's 9:07, is refused. So is the
            // zero-length piece that follows, and the span stays one piece.
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = new TimeSpan(9, 5, 0), IdleEndTime = new TimeSpan(9, 12, 0), ActualIdleStartTime = sevenPast, ActualIdleEndTime = halfPast });
            Assert.NotNull(Idle.CompleteWorkingValidationMessage);
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = new TimeSpan(9, 15, 0), IdleEndTime = new TimeSpan(9, 15, 0), ActualIdleStartTime = sevenPast, ActualIdleEndTime = halfPast });
            Assert.NotNull(Idle.CompleteWorkingValidationMessage);
            Assert.Single(Idle.IdleActivitySplits);

            Pick("Lunch");
            // Giving Lunch to 9:10 to 9:30 leaves 9:07 to 9:10 as a second piece with no reason,
            // so the submit is refused.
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
            // The pieces come out at 3 and 20 minutes, and the first keeps the original idle
            // record's id.
            Assert.Equal(new[] { 3d, 20d }, pieces.Select(p => TimeSpan.FromMilliseconds(p.TimeInMilliseconds.Value).TotalMinutes));
            Assert.Equal(idle.Id, pieces[0].Id);
            Assert.Equal("Phone call", pieces[0].UserComments);
            Assert.DoesNotContain(InMemoryDb.DayActivitySummaryModels, r => r.TrackerStatus == TrackerStatusEnum.Idle);
        }

        [Fact]
        public void ASecondPromptKeepsNothingOfTheFirst()
        {
            IdleFromSevenToThirty();
            Idle.NotWorkingCommand.Execute(null);
            Pick("Lunch");
            Idle.SubmitCommand.Execute(null);

            At(10);
            // After the first prompt is answered at 9:30, a tick at 9:40 opens a new prompt and
            // the user is back at 9:45. Submitting before any answer is refused, so the earlier
            // not-working choice was not kept.
            At(5, withInput: true);
            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please say whether you were working.", Idle.CompleteWorkingValidationMessage);
            Idle.NotWorkingCommand.Execute(null);
            Pick("Lunch");
            Idle.SubmitCommand.Execute(null);

            var breaks = InMemoryDb.DayActivitySummaryModels.Where(r => r.TrackerStatus == TrackerStatusEnum.Break);
            // The two breaks are 23 minutes (9:07 to 9:30) and 15 minutes (9:30 to 9:45).
            Assert.Equal(new[] { 23d, 15d }, breaks.Select(b => TimeSpan.FromMilliseconds(b.TimeInMilliseconds.Value).TotalMinutes));
        }

        [Fact]
        public void ASplitPickedFromTheListsAcrossMidnightGivesExactlyThePiecesPicked()
        {
            // Idle from 23:44 to 00:24, both a fraction of a millisecond past the minute.
            StartAt(23, 30, ticks: 6286);
            // Input at 23:44 and the prompt at 23:54; the input at 00:24 ends the span on the next
            // day.
            At(14, withInput: true);
            At(10);
            At(30, withInput: true);
            var idle = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Idle);
            Idle.NotWorkingCommand.Execute(null);
            var (start, end) = (LocalTimeOfDay(idle.StartApplicationDateTimeEntity.RunningDateTime), LocalTimeOfDay(idle.EndApplicationDateTimeEntity.RunningDateTime));

            Idle.SetFromAndToTimesComboItems(start, end);
            var fiveToMidnight = Idle.IdleEndTimes.Single(i => i.DisplayText == "23:55");
            Pick("Lunch");
            // FromList keeps only the bound's whole seconds and milliseconds. The 6286 ticks are
            // under one millisecond, so the picked start is 23:44:00.000 against an actual start
            // slightly later, and the split must still be accepted.
            Idle.SplitWithSelectedTimings(new IdleSplitInputModel { IdleStartTime = FromList(Idle.IdleStartTimes[0], start), IdleEndTime = FromList(fiveToMidnight, end), ActualIdleStartTime = start, ActualIdleEndTime = end });
            Assert.Null(Idle.CompleteWorkingValidationMessage);

            // The rest, picked from its own lists, as "Other": refused without text.
            var rest = Idle.IdleActivitySplits[1];
            var (restStart, restEnd) = (LocalTimeOfDay(rest.ApplicationStartTime), LocalTimeOfDay(rest.ApplicationEndTime));
            Idle.SetFromAndToTimesComboItems(restStart, restEnd);
            // The rest runs from 23:55 to 00:24 local, so its end time of day is smaller than its
            // start. The same split object is used again after the text is added.
            var split = new IdleSplitInputModel { IdleStartTime = FromList(Idle.IdleStartTimes[0], restStart), IdleEndTime = FromList(Idle.IdleEndTimes[0], restEnd), ActualIdleStartTime = restStart, ActualIdleEndTime = restEnd };
            Pick("Other");
            Idle.SplitWithSelectedTimings(split);
            Idle.SubmitCommand.Execute(null);
            Assert.Equal("Please describe what you did.", Idle.CompleteWorkingValidationMessage);
            Idle.WorkDescription = "Bank errand";
            Idle.SplitWithSelectedTimings(split);
            Idle.SubmitCommand.Execute(null);

            Assert.Null(Idle.CompleteWorkingValidationMessage);
            var pieces = InMemoryDb.DayActivitySummaryModels.Where(r => r.BreakReasonId.HasValue).ToList();
            Assert.Equal(new[] { "Lunch", "Other" }, pieces.Select(p => InMemoryDb.TrackerConfigFromServer.BreakOptions.Single(b => b.Id == p.BreakReasonId).BreakReason));
            // The first piece must start at the recorded idle start itself, not at the start
            // rounded down from the list.
            Assert.Equal(idle.StartApplicationDateTimeEntity.RunningDateTime, pieces[0].StartApplicationDateTimeEntity.RunningDateTime);
            // The second piece starts at exactly 23:55 local time on that day, stored in UTC.
            Assert.Equal(Monday.AddHours(23).AddMinutes(55).ToUniversalTime(), pieces[1].StartApplicationDateTimeEntity.RunningDateTime);
            Assert.Equal((idle.EndApplicationDateTimeEntity.RunningDateTime, "Bank errand"), (pieces[1].EndApplicationDateTimeEntity.RunningDateTime, pieces[1].UserComments));
        }

        [Fact]
        public void ABreakForAReasonWithAQuestionSendsItsAnswer()
        {
            StartAt(9, 0);
            At(20);
            // At 9:20 the long-break command opens the reason list. Meeting's QuestionJson is
            // deserialized with no null fallback, unlike Pick.
            Tracking.LongBreakCommand.Execute(null);
            Tracking.SelecetdBreakReason = Tracking.BreakReasonsCollection.Single(b => b.BreakReason == "Meeting");
            Tracking.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>(JsonConvert.DeserializeObject<BreakQuestion[]>(Tracking.SelecetdBreakReason.QuestionJson));
            Tracking.CurrentBreakQuestions[0].Answer = "1:1 with Bob";
            Tracking.StartBreakCommand.Execute(null);

            var breakSpan = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Break);
            Assert.Equal("1:1 with Bob", Stored(breakSpan.Id)["breakOptionResponses"][0]["answer"].GetValue<string>());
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
            // Without typed text the break is refused and tracking goes on; "Doctor" meets the
            // three-character minimum.
            Assert.Equal("Please describe it in at least 3 characters.", Tracking.BreakOptionValidationMessage);
            Assert.True(InMemoryDb.TrackingInProgress);

            Tracking.UserTypedReason = "Doctor";
            Tracking.StartBreakCommand.Execute(null);

            Assert.False(Tracking.AreBreakOptionsVisible);
            Assert.False(InMemoryDb.TrackingInProgress);
            var breakSpan = InMemoryDb.DayActivitySummaryModels.Single(r => r.TrackerStatus == TrackerStatusEnum.Break);
            // The break record gets Other's id and the typed text as its comment.
            Assert.Equal((other.Id, "Doctor"), (breakSpan.BreakReasonId.Value, breakSpan.UserComments));
        }

        [Fact]
        public void ThePowerActionRunsOnceAfterTheInactivityOnlyFromTheSoleSession()
        {
            StartAt(9, 0);
            At(29);
            // After 29 minutes with no input, the countdown keep-alive has been pulsed.
            Assert.Contains("PulseCountdownKeepAlive", _fake.Calls);
            At(1);
            At(1);
            // Ticks at 9:30 and 9:31 give exactly one LockOut attempt, even though the fake
            // reports every attempt as failed.
            Assert.Single(_fake.Calls, "TryPerform LockOut");

            _fake.IsSoleSession = false;
            At(1, withInput: true);
            At(30);
            // With the session no longer the only one, 30 more minutes without input (input at
            // 9:32, tick at 10:02) must not bring a second attempt.
            Assert.Single(_fake.Calls, "TryPerform LockOut");
        }

        [Fact]
        public void TheBreakReminderComesAfterTheChosenContinuousWork()
        {
            StartAt(9, 0);
            Main.BreakReminderSelectedIndex = 2;
            // Setting the index on the main view model saves it in the user context.
            Assert.Equal(2, InMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex);

            At(5, withInput: true);
            At(5, withInput: true);
            // Ten minutes of steady input brings no reminder yet. After ten more five-minute steps
            // (60 minutes in all, at 10:00) the reminder shows.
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
            // Starting at 9:30, after the 9:00 shift start, shows the late-start prompt straight
            // after login.
            Assert.True(matrix.IsVisible);

            matrix.SubmitCommand.Execute(null);
            Assert.Equal("Please choose a reason and write a comment.", matrix.ValidationMessage);

            matrix.SelecetdBreakReason = matrix.BreakReasonsCollection.Single();
            matrix.Comment = "Road works";
            matrix.SubmitCommand.Execute(null);

            Assert.False(matrix.IsVisible);
            // The reason and the comment are recorded as one tracker event.
            Assert.Contains(InMemoryDb.TrackerEvents, e => e.EventMessage == "LateStart: Traffic - Road works");
        }

        [Fact]
        public void ALateStartAfterAnEarlyFinishIsNotFiledWithTheEarlyFinishReason()
        {
            StartAt(9, 0);
            var matrix = (WorkTimeMatrixActionViewModel)_container.Resolve<IWorkTimeMatrixActionViewModel>();
            At(60);
            // Finishing at 10:00, before the end of the shift, brings up the matrix for an early
            // finish. The finish goes through the queue, so the test waits for it to finish before
            // answering.
            Tracking.FinishCommand.Execute(null);
            WaitForTheQueue();
            matrix.SelecetdBreakReason = matrix.BreakReasonsCollection.Single();
            matrix.Comment = "Appointment at 11";
            matrix.SubmitCommand.Execute(null);

            // 23 hours 30 minutes later it is 9:30 the next day. Resuming then is a late start,
            // which offers only the late-start reason.
            _clock.Advance(23 * 60 + 30);
            Tracking.ResumeCommand.Execute(null);
            WaitForTheQueue();
            Assert.True(matrix.IsVisible);
            Assert.Equal(new[] { "Traffic" }, matrix.BreakReasonsCollection.Select(r => r.Reason));
            matrix.Comment = "Train was late";
            matrix.SubmitCommand.Execute(null);

            // The early-finish reason chosen before must not carry over, so with only a comment
            // the submit is refused and no LateStart event is recorded.
            Assert.Equal("Please choose a reason and write a comment.", matrix.ValidationMessage);
            Assert.DoesNotContain(InMemoryDb.TrackerEvents, e => e.EventMessage.StartsWith("LateStart"));
        }
    }
}
