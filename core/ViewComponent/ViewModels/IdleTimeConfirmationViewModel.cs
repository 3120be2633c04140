/*
 * Runs the prompt shown after an idle span, and writes the user's answer back as work or break
 * records. ShowIdlePrompt stores the span and resets the prompt. Answer ends the idle span through
 * the tracking service, loads the reasons and makes a single piece covering the span. The user may
 * carve that piece into more pieces, each with its own reason, text and answers. Submit checks
 * either the single piece or all the pieces, has the tracking service replace the span with the
 * resulting records, hides the prompt, raises the completion event and forces a sync. All bound
 * collections are changed through the task wrapper's UI-thread call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// "Were you working?": the idle prompt. The user answers Yes or No, picks a reason, answers
    /// its questions and describes the time, or splits the idle span into pieces of their own
    /// reasons; Submit records the span (or its pieces) as work or as a break.
    /// </summary>
    public class IdleTimeConfirmationViewModel : BindableBase, IIdleTimeConfirmationViewModel
    {
        #region Fields

        private readonly ITrackingService _trackingService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IDatabaseController _databaseController;
        private readonly ITaskWrapper _taskWrapper;

        /// <summary>
        /// While this is null, Answer, Submit and ResetSplits do nothing. Submit sets it back to
        /// null, so a second Submit is ignored until the next prompt.
        /// </summary>
        private DayActivitySummaryModel _idleSpan;
        private bool _abilityToSelectBreakReasons;
        private bool _abilityToSplitAwayTime;
        private string _workDescription;
        private string _completeWorkingValidationMessage;
        private BreakReasonsModel _selectedBreakReason;
        private bool _isOtherOptionSelected;
        /// <summary>
        /// This starts as an empty collection, so bindings never see null before a reason is
        /// chosen.
        /// </summary>
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private int _currentQuestionIndex;
        private bool _isUserClickedYes;
        private bool _isCreateSplitEnabled;
        private bool _isIdleActivitySplitsListVisible;
        private bool _disableSplitAddAndPrimarySubmitDisabled;
        private string _editedIdleStart;
        private string _editedIdleEnd;
        /// <summary>
        /// These stay empty until SetFromAndToTimesComboItems fills them.
        /// </summary>
        private IReadOnlyList<ComboTimeSpansModel> _idleStartTimes = new List<ComboTimeSpansModel>();
        private IReadOnlyList<ComboTimeSpansModel> _idleEndTimes = new List<ComboTimeSpansModel>();

        #endregion

        public IdleTimeConfirmationViewModel(ITrackingService trackingService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService,
            IDatabaseController databaseController,
            ITaskWrapper taskWrapper)
        {
            _trackingService = trackingService;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _databaseController = databaseController;
            _taskWrapper = taskWrapper;
            // Yes and No share one handler. The flag it receives decides which kind of reason is
            // offered.
            WorkingCommand = new RelayCommand(() => Answer(true));
            NotWorkingCommand = new RelayCommand(() => Answer(false));
            SubmitCommand = new RelayCommand(Submit);
            ResetSplitsCommand = new RelayCommand(ResetSplits);
        }

        /// <summary>
        /// The completed event is raised after a Submit succeeds. The working event is raised from
        /// ResetSplits with the one whole-span piece. The combo-text event is raised when a typed
        /// time parses. The split-completed event is raised after each carve.
        /// </summary>
        public event EventHandler IdleConfirmationCompletedHandler;
        public event EventHandler<IdleLogEventArgs> IdleConfirmationAsWorkingHandler;
        public event EventHandler<ComboTextChangeEventArgs> IdleSplitComboTextChangeEventHandler;
        public event EventHandler CurrentIdleSplitCompletedHandler;

        #region Properties

        public ICommand WorkingCommand { get; }
        public ICommand NotWorkingCommand { get; }
        public ICommand SubmitCommand { get; }
        public ICommand ResetSplitsCommand { get; }

        public bool AbilityToSelectBreakReasons { get => _abilityToSelectBreakReasons; set => SetProperty(ref _abilityToSelectBreakReasons, value); }
        public bool AbilityToSplitAwayTime { get => _abilityToSplitAwayTime; set => SetProperty(ref _abilityToSplitAwayTime, value); }
        public ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> WorkingTypeBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> NonWorkingTypeBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> AllBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();

        /// <summary>The pieces of the idle span; one piece, the whole span, until the user splits it.</summary>
        public ObservableCollection<ActivityLogAppEntity> IdleActivitySplits { get; } = new ObservableCollection<ActivityLogAppEntity>();

        public IReadOnlyList<ComboTimeSpansModel> IdleStartTimes { get => _idleStartTimes; set => SetProperty(ref _idleStartTimes, value); }
        public IReadOnlyList<ComboTimeSpansModel> IdleEndTimes { get => _idleEndTimes; set => SetProperty(ref _idleEndTimes, value); }
        public string WorkDescription { get => _workDescription; set => SetProperty(ref _workDescription, value); }
        public string CompleteWorkingValidationMessage { get => _completeWorkingValidationMessage; set => SetProperty(ref _completeWorkingValidationMessage, value); }

        /// <summary>The chosen reason; its questions, as the company's configuration gives them, are asked.</summary>
        public BreakReasonsModel SelectedBreakReason
        {
            get => _selectedBreakReason;
            set
            {
                // SetProperty is true only when the value changes. Picking the same reason again
                // therefore keeps the question list and any answers already typed. Clearing the
                // reason gives an empty list, because QuestionsOf(null) matches no option.
                if (SetProperty(ref _selectedBreakReason, value))
                {
                    CurrentBreakQuestions = new ObservableCollection<BreakQuestion>(QuestionsOf(value?.Id));
                }
            }
        }

        public List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; } = new List<BreakOptionResponseModel>();
        public bool IsOtherOptionSelected { get => _isOtherOptionSelected; set => SetProperty(ref _isOtherOptionSelected, value); }
        /// <summary>
        /// This is read from the configuration on every access, not stored.
        /// </summary>
        public Guid OthersBreakReasonId => _inMemoryDb.TrackerConfigFromServer.OthersBreakReasonId;
        public ObservableCollection<BreakQuestion> CurrentBreakQuestions { get => _currentBreakQuestions; set => SetProperty(ref _currentBreakQuestions, value); }
        public int CurrentQuestionIndex { get => _currentQuestionIndex; set => SetProperty(ref _currentQuestionIndex, value); }
        public bool IsUserClickedYes { get => _isUserClickedYes; set => SetProperty(ref _isUserClickedYes, value); }
        public bool IsCreateSplitEnabled { get => _isCreateSplitEnabled; set => SetProperty(ref _isCreateSplitEnabled, value); }
        public bool IsIdleActivitySplitsListVisible { get => _isIdleActivitySplitsListVisible; set => SetProperty(ref _isIdleActivitySplitsListVisible, value); }
        public bool DisableSplitAddAndPrimarySubmitDisabled { get => _disableSplitAddAndPrimarySubmitDisabled; set => SetProperty(ref _disableSplitAddAndPrimarySubmitDisabled, value); }

        /// <summary>The split's start as typed ("HH:mm"); a new value is handed to the split view.</summary>
        public string EditedIdleStart
        {
            get => _editedIdleStart;
            set
            {
                // Only a changed value is passed on, and RaiseTimeTyped drops text that is not a
                // valid time.
                if (SetProperty(ref _editedIdleStart, value))
                {
                    RaiseTimeTyped(nameof(EditedIdleStart), value);
                }
            }
        }

        public string EditedIdleEnd
        {
            get => _editedIdleEnd;
            set
            {
                if (SetProperty(ref _editedIdleEnd, value))
                {
                    RaiseTimeTyped(nameof(EditedIdleEnd), value);
                }
            }
        }

        #endregion

        #region The prompt

        /// <summary>Shows the prompt for the idle span that has just opened, with nothing of the previous prompt.</summary>
        public void ShowIdlePrompt(DayActivitySummaryModel idleSpan)
        {
            _idleSpan = idleSpan;
            IsUserClickedYes = false;
            IsIdleActivitySplitsListVisible = false;
            // The pieces are bound to the view, so they are cleared on the UI thread.
            _taskWrapper.ExecuteFunctionInUiThread(nameof(ShowIdlePrompt), IdleActivitySplits.Clear);
            var settings = _inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings;
            AbilityToSelectBreakReasons = settings.AbilityToSelectBreakReasons;
            AbilityToSplitAwayTime = settings.AbilityToSplitAwayTime;
            // The reason, description, questions and answers left from the previous prompt are
            // reset.
            ClearAnswer();
            // The half-size idle view gives way to the full confirmation, kept on top of other
            // windows.
            _trackerInteractiveViewModel.IsHalfIdleTimeVisible = false;
            _trackerInteractiveViewModel.IsIdleFullConfirmationVisible = true;
            _trackerInteractiveViewModel.IsWindowShouldBeDisplayedOnTop = true;
        }

        /// <summary>Yes (working) or No (on a break): the reasons of that kind are offered for the idle span.</summary>
        private void Answer(bool isWorking)
        {
            if (_idleSpan == null)
            {
                return;
            }

            IsUserClickedYes = isWorking;
            // This blocks until the idle span has ended. It runs before ResetSplits, which builds
            // the piece only once the span has an end entity.
            _trackingService.EndIdleAsync(_applicationDateTimeService.GetCurrentUtcDateTime()).Wait();
            LoadBreakReasons();
            ResetSplits();
        }

        public void LoadBreakReasons()
        {
            // The options are read once, on the calling thread, and the UI-thread action works on
            // that reference.
            var breakOptions = _inMemoryDb.TrackerConfigFromServer.BreakOptions;
            _taskWrapper.ExecuteFunctionInUiThread(nameof(LoadBreakReasons), () =>
            {
                Fill(AllBreakReasonsCollection, breakOptions);
                Fill(WorkingTypeBreakReasonsCollection, breakOptions.Where(b => b.IsWorking));
                Fill(NonWorkingTypeBreakReasonsCollection, breakOptions.Where(b => !b.IsWorking));
            });
            // The filter starts with no search text, which offers every reason of the answered
            // kind.
            ApplySearchForBreakOptions(null);
        }

        /// <summary>Filters the offered reasons (by the Yes or No answer where the company allows it) by name; empty text offers them all.</summary>
        public void ApplySearchForBreakOptions(string searchText)
        {
            var config = _inMemoryDb.TrackerConfigFromServer;
            // The kind filter applies only when the company allows idle time to be marked as work.
            // Otherwise Yes and No both offer every reason.
            var offered = config.BreakOptions
                .Where(b => !config.CanMarkIdleAsWorking || b.IsWorking == IsUserClickedYes)
                .Where(b => string.IsNullOrEmpty(searchText) || b.BreakReason.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
            // The filtered list is built here and placed into the bound collection on the UI
            // thread.
            _taskWrapper.ExecuteFunctionInUiThread(nameof(ApplySearchForBreakOptions), () => Fill(BreakReasonsCollection, offered));
        }

        private void Submit()
        {
            if (_idleSpan == null)
            {
                return;
            }

            // The old message is cleared first, so an empty message after validation means
            // success.
            CompleteWorkingValidationMessage = null;
            // The pieces stay empty until Yes or No has gone through ResetSplits.
            if (IdleActivitySplits.Count == 0)
            {
                CompleteWorkingValidationMessage = "Please say whether you were working.";
                return;
            }

            LocalBreakOptionResponseModel.Clear();
            // This is a snapshot of the current questions' answers. WholeSpan checks it and stores
            // a copy of it.
            LocalBreakOptionResponseModel.AddRange(Answers());
            // The split list becomes visible only after a carve. Until then, the single whole-span
            // piece is submitted.
            var pieces = IsIdleActivitySplitsListVisible ? SplitPieces() : WholeSpan();
            // Null means a check failed and has already set the message, so the prompt stays open.
            if (pieces == null)
            {
                return;
            }

            // This blocks until the tracking service has replaced the idle span with the pieces.
            _trackingService.ReplaceSpanAsync(_idleSpan, pieces).Wait();
            _idleSpan = null;
            _trackerInteractiveViewModel.IsIdleFullConfirmationVisible = false;
            _trackerInteractiveViewModel.IsWindowShouldBeDisplayedOnTop = false;
            IdleConfirmationCompletedHandler?.Invoke(this, EventArgs.Empty);
            // Sync runs last, after the span has been replaced and the prompt closed.
            _databaseController.ForceSync(false);
        }

        /// <summary>The whole span as one record, work for "Yes" where the company allows it, else a break.</summary>
        private List<DayActivitySummaryModel> WholeSpan()
        {
            if (!ValidateWholeSpan())
            {
                return null;
            }

            // Single requires exactly one piece, the one ResetSplits made.
            var idleLog = IdleActivitySplits.Single();
            idleLog.BreakReasonId = SelectedBreakReason?.Id;
            idleLog.UserComments = WorkDescription;
            idleLog.BreakOptionResponses = LocalBreakOptionResponseModel.ToList();
            // A Yes is recorded as work only when the company allows it; otherwise even a Yes
            // becomes a break.
            return new List<DayActivitySummaryModel> { Piece(idleLog, _inMemoryDb.TrackerConfigFromServer.CanMarkIdleAsWorking && IsUserClickedYes) };
        }

        /// <summary>A reason where reasons are chosen, text where it is needed, and every required question of the reason answered.</summary>
        private bool ValidateWholeSpan()
        {
            // The checks run in order, and only the first one that fails sets the message.
            if (AbilityToSelectBreakReasons && SelectedBreakReason == null)
            {
                CompleteWorkingValidationMessage = "Please choose a reason.";
            }
            else if ((IsOtherOptionSelected || !AbilityToSelectBreakReasons) && string.IsNullOrWhiteSpace(WorkDescription))
            {
                CompleteWorkingValidationMessage = "Please describe what you did.";
            }
            else if (IsQuestionUnanswered(SelectedBreakReason?.Id, LocalBreakOptionResponseModel))
            {
                CompleteWorkingValidationMessage = "Please answer the reason's questions.";
            }

            return CompleteWorkingValidationMessage == null;
        }

        private void ClearAnswer()
        {
            SelectedBreakReason = null;
            WorkDescription = null;
            CompleteWorkingValidationMessage = null;
            IsOtherOptionSelected = false;
            CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
            CurrentQuestionIndex = 0;
            LocalBreakOptionResponseModel.Clear();
        }

        private List<BreakOptionResponseModel> Answers()
        {
            // The question text is kept with each answer. IsQuestionUnanswered later matches
            // answers by that text.
            return CurrentBreakQuestions.Select(q => new BreakOptionResponseModel { Question = q.Question, Answer = q.Answer }).ToList();
        }

        /// <summary>The questions the company's configuration gives for the reason.</summary>
        private List<BreakQuestion> QuestionsOf(Guid? breakReasonId)
        {
            // A null or unknown reason id matches no option, and its questions default to the
            // empty JSON array.
            var questionJson = _inMemoryDb.TrackerConfigFromServer.BreakOptions.FirstOrDefault(b => b.Id == breakReasonId)?.QuestionJson;
            // If deserializing gives null, including for the JSON literal null, an empty list is
            // used instead.
            return Utilities.TryCatchFunc(nameof(QuestionsOf), () => JsonConvert.DeserializeObject<List<BreakQuestion>>(questionJson ?? "[]"), null) ?? new List<BreakQuestion>();
        }

        private bool IsQuestionUnanswered(Guid? breakReasonId, IList<BreakOptionResponseModel> answers)
        {
            // A required question counts as unanswered when no answer carries exactly its text,
            // when that answer is blank, or when the answer list itself is null.
            return QuestionsOf(breakReasonId).Any(q => q.IsRequired && string.IsNullOrWhiteSpace(answers?.FirstOrDefault(a => a.Question == q.Question)?.Answer));
        }

        #endregion

        #region Split

        /// <summary>The start and end times offered for a split of [fromTime, toTime], minute by minute; the end may be past midnight.</summary>
        public void SetFromAndToTimesComboItems(TimeSpan fromTime, TimeSpan toTime)
        {
            // The length wraps past midnight. For example, 23:50 to 00:10 gives 00:10 + 24 h −
            // 23:50 = 20 minutes.
            var length = toTime >= fromTime ? toTime - fromTime : toTime + TimeSpan.FromDays(1) - fromTime;
            // Both ends are included: 20 minutes gives 21 offsets, from 0 to 20.
            var minutes = Enumerable.Range(0, (int)length.TotalMinutes + 1).Select(m => TimeSpan.FromMinutes(m)).ToList();
            // Start times rise from fromTime, for example 23:50, 23:51 and so on up to 00:10;
            // TimeItem wraps the day.
            IdleStartTimes = minutes.Select(m => TimeItem(fromTime + m)).ToList();
            // End times fall from toTime: 00:10, 00:09 and so on down to 23:50. Adding a day keeps
            // the value positive before TimeItem removes it.
            IdleEndTimes = minutes.Select(m => TimeItem(toTime + TimeSpan.FromDays(1) - m)).ToList();
        }

        /// <summary>
        /// Carves the chosen times out of the piece they lie in: that part gets the chosen reason,
        /// description and answers, what is left before and after keeps the piece's own. The view
        /// gives the times back at millisecond precision.
        /// </summary>
        public void SplitWithSelectedTimings(IdleSplitInputModel idleSplitInputModel)
        {
            // Pieces are matched on the local time of day only, to the millisecond, against the
            // bounds the view reports. The date is ignored.
            var piece = IdleActivitySplits.FirstOrDefault(p => SameMillisecond(Local(p.ApplicationStartTime).TimeOfDay, idleSplitInputModel.ActualIdleStartTime)
                                                              && SameMillisecond(Local(p.ApplicationEndTime).TimeOfDay, idleSplitInputModel.ActualIdleEndTime));
            // Moment turns each chosen time of day into a UTC instant within the piece.
            var start = piece == null ? (DateTime?)null : Moment(piece, idleSplitInputModel.IdleStartTime);
            var end = piece == null ? (DateTime?)null : Moment(piece, idleSplitInputModel.IdleEndTime);
            // The split is rejected when no piece matches, when the chosen range is empty or
            // reversed, or when it ends after the piece does.
            if (piece == null || start >= end || end > piece.ApplicationEndTime)
            {
                CompleteWorkingValidationMessage = "The split must lie inside the selected time and cannot be empty.";
                return;
            }

            CompleteWorkingValidationMessage = null;
            // The position is taken now, because the UI-thread action uses it later.
            var index = IdleActivitySplits.IndexOf(piece);
            // The piece becomes up to three parts. The parts before and after keep the piece's
            // reason, comments and responses. The middle part takes the current reason,
            // description and answers.
            var carved = new List<ActivityLogAppEntity>
            {
                new ActivityLogAppEntity { ApplicationStartTime = piece.ApplicationStartTime, ApplicationEndTime = start.Value, BreakReasonId = piece.BreakReasonId, UserComments = piece.UserComments, BreakOptionResponses = piece.BreakOptionResponses },
                new ActivityLogAppEntity { ApplicationStartTime = start.Value, ApplicationEndTime = end.Value, BreakReasonId = SelectedBreakReason?.Id, UserComments = WorkDescription, BreakOptionResponses = Answers() },
                new ActivityLogAppEntity { ApplicationStartTime = end.Value, ApplicationEndTime = piece.ApplicationEndTime, BreakReasonId = piece.BreakReasonId, UserComments = piece.UserComments, BreakOptionResponses = piece.BreakOptionResponses }
            }.Where(p => p.ApplicationEndTime > p.ApplicationStartTime).ToList();
            _taskWrapper.ExecuteFunctionInUiThread(nameof(SplitWithSelectedTimings), () =>
            {
                IdleActivitySplits.RemoveAt(index);
                foreach (var part in carved)
                {
                    // Inserting at consecutive positions keeps the parts in time order where the
                    // piece was.
                    IdleActivitySplits.Insert(index++, part);
                }
            });
            // From now on, Submit checks and sends the split pieces.
            IsIdleActivitySplitsListVisible = true;
            CurrentIdleSplitCompletedHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Back to one piece: the whole idle span.</summary>
        private void ResetSplits()
        {
            // Without a start and an end there is no span to cover, so the pieces are left
            // unchanged.
            if (_idleSpan?.EndApplicationDateTimeEntity == null)
            {
                return;
            }

            // The new piece has no reason and no answers yet. Its bounds are the span's instants,
            // which Local treats as UTC.
            var idleLog = new ActivityLogAppEntity
            {
                ApplicationStartTime = _idleSpan.StartApplicationDateTimeEntity.RunningDateTime,
                ApplicationEndTime = _idleSpan.EndApplicationDateTimeEntity.RunningDateTime
            };
            // Fill replaces every existing piece with this single one.
            _taskWrapper.ExecuteFunctionInUiThread(nameof(ResetSplits), () => Fill(IdleActivitySplits, new[] { idleLog }));
            IsIdleActivitySplitsListVisible = false;
            CompleteWorkingValidationMessage = null;
            IdleConfirmationAsWorkingHandler?.Invoke(this, new IdleLogEventArgs { IdleLogActivity = idleLog });
        }

        /// <summary>The pieces as records, when they cover the idle span exactly, in order, and each has its reason, its text for "Other" and its answers.</summary>
        private List<DayActivitySummaryModel> SplitPieces()
        {
            // Sorting by start makes the adjacency check below independent of insertion order.
            var pieces = IdleActivitySplits.OrderBy(p => p.ApplicationStartTime).ToList();
            // For example, with a span of 10:00–11:00, the pieces 10:00–10:20 and 10:20–11:00
            // pass. The pieces 10:00–10:20 and 10:25–11:00 fail on the joins.
            var coversTheSpan = pieces.First().ApplicationStartTime == _idleSpan.StartApplicationDateTimeEntity.RunningDateTime
                                && pieces.Last().ApplicationEndTime == _idleSpan.EndApplicationDateTimeEntity.RunningDateTime
                                && pieces.All(p => p.ApplicationEndTime > p.ApplicationStartTime)
                                && pieces.Zip(pieces.Skip(1), (before, after) => before.ApplicationEndTime == after.ApplicationStartTime).All(joined => joined);
            if (!coversTheSpan)
            {
                CompleteWorkingValidationMessage = "The pieces must cover the idle time exactly, without gaps or overlaps.";
                return null;
            }

            // A reason is required for each piece only when reasons can be chosen.
            if (AbilityToSelectBreakReasons && pieces.Any(p => p.BreakReasonId == null))
            {
                CompleteWorkingValidationMessage = "Please give every piece a reason.";
                return null;
            }

            // "Other" is recognised here by the piece's reason id, not by IsOtherOptionSelected.
            if (pieces.Any(p => p.BreakReasonId == OthersBreakReasonId && string.IsNullOrWhiteSpace(p.UserComments)))
            {
                CompleteWorkingValidationMessage = "Please describe what you did.";
                return null;
            }

            // Each piece is checked against its own stored answers.
            if (pieces.Any(p => IsQuestionUnanswered(p.BreakReasonId, p.BreakOptionResponses)))
            {
                CompleteWorkingValidationMessage = "Please answer the reason's questions.";
                return null;
            }

            var breakOptions = _inMemoryDb.TrackerConfigFromServer.BreakOptions;
            // A piece is work only when the company allows it and its reason is a working reason.
            // A piece with no reason matches no option and becomes a break.
            return pieces.Select(p => Piece(p, _inMemoryDb.TrackerConfigFromServer.CanMarkIdleAsWorking
                                               && breakOptions.Any(b => b.Id == p.BreakReasonId && b.IsWorking))).ToList();
        }

        private void RaiseTimeTyped(string propertyName, string text)
        {
            // Null is treated as empty text, which does not parse. Text that is not a valid time
            // raises no event.
            if (TimeSpan.TryParseExact(text ?? string.Empty, @"hh\:mm", CultureInfo.InvariantCulture, out var time))
            {
                IdleSplitComboTextChangeEventHandler?.Invoke(this, new ComboTextChangeEventArgs { PropartyName = propertyName, PropartyValue = time });
            }
        }

        private static ComboTimeSpansModel TimeItem(TimeSpan time)
        {
            // The remainder after whole days is kept. For example, 24 h 05 min is shown as 00:05.
            var timeOfDay = TimeSpan.FromTicks(time.Ticks % TimeSpan.TicksPerDay);
            return new ComboTimeSpansModel { Timespan = timeOfDay, DisplayText = timeOfDay.ToString(@"hh\:mm", CultureInfo.InvariantCulture) };
        }

        private static DateTime Local(DateTime utc)
        {
            // The kind is forced to UTC, so ToLocalTime converts the value whatever kind it had
            // before.
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>The piece's own bound where the time lies within its millisecond, else the first moment on or after the piece's start with it.</summary>
        private static DateTime Moment(ActivityLogAppEntity piece, TimeSpan timeOfDay)
        {
            // A piece's own stored bounds are preferred. A carve at the piece's edge then reuses
            // the exact stored instant, down to sub-millisecond ticks. That lets the zero-length
            // filter and the check against the piece's end behave as expected.
            return SameMillisecond(Local(piece.ApplicationStartTime).TimeOfDay, timeOfDay) ? piece.ApplicationStartTime
                : SameMillisecond(Local(piece.ApplicationEndTime).TimeOfDay, timeOfDay) ? piece.ApplicationEndTime
                : OnOrAfter(piece.ApplicationStartTime, timeOfDay);
        }

        private static bool SameMillisecond(TimeSpan first, TimeSpan second)
        {
            // Integer division cuts both values to whole milliseconds before they are compared.
            return first.Ticks / TimeSpan.TicksPerMillisecond == second.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>The first moment on or after the piece's start with the given local time of day.</summary>
        private static DateTime OnOrAfter(DateTime pieceStartUtc, TimeSpan timeOfDay)
        {
            var start = Local(pieceStartUtc);
            var moment = start.Date + timeOfDay;
            // For example, if a piece starts at 23:50 local time and the chosen time is 00:05,
            // today's 00:05 is earlier than the start, so the next day's 00:05 is used, converted
            // to UTC.
            return (moment < start ? moment.AddDays(1) : moment).ToUniversalTime();
        }

        #endregion

        private static DayActivitySummaryModel Piece(ActivityLogAppEntity log, bool isWorking)
        {
            return new DayActivitySummaryModel
            {
                TrackerStatus = isWorking ? TrackerStatusEnum.Working : TrackerStatusEnum.Break,
                StartApplicationDateTimeEntity = ApplicationDateTimeEntity.FromUtc(log.ApplicationStartTime),
                EndApplicationDateTimeEntity = ApplicationDateTimeEntity.FromUtc(log.ApplicationEndTime),
                BreakReasonId = log.BreakReasonId,
                UserComments = log.UserComments,
                BreakOptionResponses = log.BreakOptionResponses
            };
        }

        private static void Fill<T>(ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // The items are read into a list before the collection is cleared, so a lazy query
            // runs in full first.
            var list = items.ToList();
            collection.Clear();
            foreach (var item in list)
            {
                collection.Add(item);
            }
        }
    }
}
