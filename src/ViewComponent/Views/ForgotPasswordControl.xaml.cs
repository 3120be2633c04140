/*
 * Code-behind for the forgot-password view. It resolves its view model and logger from the
 * application-wide Unity container and sets the view model as DataContext, so the XAML bindings
 * read from it. Password text is copied into the view model by hand on every change, because WPF's
 * PasswordBox.Password is not a dependency property and cannot be bound. Focus events swap border
 * brushes between two application resources, and the sign-in link hands navigation to the view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for ForgotPasswordControl.xaml
    /// </summary>
    public partial class ForgotPasswordControl : UserControl, IForgotPasswordControl
    {
        #region Variables

        /// <summary>
        /// Resolved once in the constructor and shared by the DataContext bindings, the password
        /// handlers and the navigation handler.
        /// </summary>
        private readonly IForgotPasswordViewModel _forgotPasswordViewModel;
        private readonly ILoggingManager _loggingManager;

        #endregion Variables

        #region Constructor

        public ForgotPasswordControl()
        {
            InitializeComponent();
            // InitializeComponent runs first so the named borders exist before any handler can
            // fire. The container must already be configured when this control is constructed, or
            // Resolve fails and the control is never created.
            _forgotPasswordViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IForgotPasswordViewModel>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
            DataContext = _forgotPasswordViewModel;
        }

        #endregion Constructor

        #region Textbox Events Actions

        private void OnEmailBoxKeyBoardFocussed(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Any exception from the resource lookup or the Brush cast is logged instead of
                // escaping the focus event. This includes a resource that is not a Brush.
                EmailBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["PrimaryHueLightBrush"];
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        private void OnEmailBoxKeyBoardFocusLost(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Counterpart of the focus handler: it restores the neutral border brush when the
                // email box loses keyboard focus.
                EmailBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["BorderBrushColor"];
            }
            catch (Exception ex)
            {
                _loggingManager.Error(ex);
            }
        }

        #endregion Email Textbox Events Actions 

        #region Password Box Events Actions

        private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The pattern check ignores events raised by anything other than a PasswordBox, so the
            // view model is left unchanged in that case.
            if (sender is PasswordBox passwordBox)
            {
                // Copies the plain text on every keystroke, so the view model always holds the
                // box's current value.
                _forgotPasswordViewModel.NewPassword = passwordBox.Password;
            }
        }

        private void OnConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is PasswordBox passwordBox)
            {
                _forgotPasswordViewModel.ConfirmPassword = passwordBox.Password;
            }
        }

        private void OnNewPasswordHovered(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs on keyboard focus changes, as its KeyboardFocusChangedEventArgs shows. Unlike
            // the email handlers it has no try/catch, so a failed lookup or cast propagates.
            NewPasswordBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["PrimaryHueLightBrush"];
        }

        private void OnNewPasswordHoverLost(object sender, KeyboardFocusChangedEventArgs e)
        {
            NewPasswordBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["BorderBrushColor"];
        }

        private void OnConfirmPasswordHovered(object sender, KeyboardFocusChangedEventArgs e)
        {
            ConfirmPasswordBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["PrimaryHueLightBrush"];
        }

        private void OnConfirmPasswordHoverLost(object sender, KeyboardFocusChangedEventArgs e)
        {
            ConfirmPasswordBorder.BorderBrush = (System.Windows.Media.Brush)Application.Current.Resources["BorderBrushColor"];
        }

        #endregion Password Box Events Actions 

        #region Navigation Events Actions

        private void OnRequestForSigninNavigation(object sender, MouseButtonEventArgs e)
        {
            // The control does no navigation itself; the view model's handler decides what signing
            // in means.
            _forgotPasswordViewModel.UserRequestedToSigninHandler();
        }

        #endregion Navigation Events Actions
    }
}
