/*
 * Asks for a work description before a timer starts, optionally naming the task or activity it
 * belongs to. The constructor builds the title and target row from the label and name. Start trims
 * the text, rejects blank input, then runs it through
 * TrackingRepresentationViewModel.ValidateBreakDescription. Description stays null unless the
 * dialog closes with DialogResult true. Typing hides the watermark and clears any error shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Dialogs
{
    public partial class StartDescriptionDialog : Window
    {
        /// <summary>
        /// Shared by every instance; ShowValidation and ClearValidation switch the description
        /// border between these two brushes.
        /// </summary>
        private static readonly Brush ErrorBorderBrush = new SolidColorBrush(Color.FromRgb(220, 38, 38));
        private static readonly Brush NormalBorderBrush = new SolidColorBrush(Color.FromRgb(203, 213, 225));

        public string Description { get; private set; }

        /// <param name="targetLabel">"Task" or "Activity".</param>
        /// <param name="targetName">The selected task/activity; null/empty for a plain timer.</param>
        public StartDescriptionDialog(string targetLabel, string targetName)
        {
            InitializeComponent();

            var hasTarget = !string.IsNullOrWhiteSpace(targetName);
            // For example, targetLabel "Activity" gives prefix "activity" and the title ends "on
            // the below activity"; a blank label falls back to "task".
            var prefix = string.IsNullOrWhiteSpace(targetLabel) ? "task" : targetLabel.ToLowerInvariant();

            DialogTitleText.Text = hasTarget
                ? $"Please provide your work description on the below {prefix}"
                : "Please provide your work description";

            if (hasTarget)
            {
                TargetLabelText.Text = string.IsNullOrWhiteSpace(targetLabel) ? "Task" : targetLabel;
                TargetNameText.Text = targetName;
            }
            else
            {
                // With no target name, the label/name row is collapsed and only the plain title is
                // shown.
                TargetRow.Visibility = Visibility.Collapsed;
            }

            // Focus is set once the window has loaded, when the text box can take keyboard focus.
            Loaded += (s, e) =>
            {
                DescriptionTextBox.Focus();
                Keyboard.Focus(DescriptionTextBox);
            };
        }

        private void OnStartClicked(object sender, RoutedEventArgs e)
        {
            // The trimmed text is both validated and stored, so "  fix login  " is returned as
            // "fix login".
            var description = DescriptionTextBox.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(description))
            {
                ShowValidation("Please enter a description to start this task.");
                return;
            }

            // A null result counts as valid; only a result with IsValid false blocks the start and
            // shows its Message.
            var validation = TrackingRepresentationViewModel.ValidateBreakDescription(description);
            if (validation != null && !validation.IsValid)
            {
                ShowValidation(validation.Message);
                return;
            }

            Description = description;
            DialogResult = true;
            Close();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnDescriptionTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            DescriptionWatermark.Visibility = string.IsNullOrEmpty(DescriptionTextBox.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // A single space hides the watermark, because that check uses IsNullOrEmpty, but it
            // does not clear a shown error, because this check uses IsNullOrWhiteSpace.
            if (ValidationText.Visibility == Visibility.Visible && !string.IsNullOrWhiteSpace(DescriptionTextBox.Text))
                ClearValidation();
        }

        private void ShowValidation(string message)
        {
            ValidationText.Text = message;
            ValidationText.Visibility = Visibility.Visible;
            DescriptionBorder.BorderBrush = ErrorBorderBrush;
            DescriptionTextBox.Focus();
        }

        private void ClearValidation()
        {
            ValidationText.Visibility = Visibility.Collapsed;
            DescriptionBorder.BorderBrush = NormalBorderBrush;
        }

        private void OnDragRegionMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer pressed, so that failure is
            // swallowed.
            if (e.ChangedButton == MouseButton.Left)
            {
                try { DragMove(); }
                catch { }
            }
        }
    }
}
