/*
 * Code-behind for the login control: it resolves a login view model and a logging manager from the
 * Unity container, makes the view model its DataContext, and forwards user actions to view-model
 * methods. These actions are the login button, the Return key, the forgot-password link and a
 * company pick. PasswordBox.Password is not a dependency property and cannot be data-bound, so the
 * password is copied by hand in both directions. OnPasswordChanged pushes it into the view model,
 * and OnInitializeLogin pulls it back when the view model raises InitializeLogin. The focus
 * handlers only swap border brushes to show which input is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Models;
using Unity;
using Application = System.Windows.Application;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl, ILoginView
    {
        private readonly ILoginViewModel _loginViewModel;
        private readonly ILoggingManager _loggingManager;

        public LoginView()
        {
            InitializeComponent();
            // Resolved after InitializeComponent, so PasswordBox and the borders already exist
            // before the subscription below can call back into this control.
            _loginViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ILoginViewModel>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
            DataContext = _loginViewModel;
            // InitializeLogin is the view model's signal to restore its Password into the box; see
            // OnInitializeLogin.
            _loginViewModel.InitializeLogin += OnInitializeLogin;
        }

        private void OnInitializeLogin(object sender, EventArgs e)
        {
            // The assignment touches a WPF control, which may only be done on its dispatcher
            // thread, so it is handed to ExecuteFunctionInUiThread instead of being run directly.
            var taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            taskWrapper.ExecuteFunctionInUiThread(null, () =>
            {
                PasswordBox.Password = _loginViewModel.Password;
            });
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the box into the view model on each change; because Password cannot be
                // bound, this is the only route by which the view model receives what the user
                // types.
                _loginViewModel.Password = PasswordBox.Password;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnEmailBoxKeyBoardFocussed(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                _loggingManager.Debug("OnEmailBoxKeyBoardFocused.");
                // Highlights the email border while it has keyboard focus, and
                // OnEmailBoxKeyBoardFocusLost restores BorderBrushColor; a resource that is not a
                // Brush makes the cast throw, which is then logged below.
                EmailBorder.BorderBrush = (Brush)Application.Current.Resources["PrimaryHueLightBrush"];
                
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnEmailBoxKeyBoardFocusLost(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                _loggingManager.Debug("OnEmailBoxKeyBoardFocusLost.");
                EmailBorder.BorderBrush = (Brush)Application.Current.Resources["BorderBrushColor"];
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnPasswordBoxKeyboardFocussed(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                PasswordBorder.BorderBrush = (Brush)Application.Current.Resources["PrimaryHueLightBrush"];

            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnPasswordBoxFocusLost(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                _loggingManager.Debug("OnPasswordBoxFocusLost.");
                PasswordBorder.BorderBrush = (Brush)Application.Current.Resources["BorderBrushColor"];
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnLoginClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                _loggingManager.Info("OnLoginClicked.");
                _loginViewModel.LogInUser();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception);
            }
        }

        private void OnClickedEnter(object sender, KeyEventArgs e)
        {
            Utilities.TryCatch(null, () =>
            {
                // Only Return starts a login (Key.Enter has the same value in WPF), and every
                // other key is ignored, so ordinary typing in the field is unaffected.
                if (e.Key == Key.Return)
                {
                    _loggingManager.Info("LogIn User.");
                    _loginViewModel.LogInUser();
                }
            });
        }

        private void OnForgotPasswordClicked(object sender, MouseButtonEventArgs e)
        {
            _loginViewModel.NavigateToForgotPasswordScreen();
        }

        private void OnCompanySelected(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch(null, () =>
            {
                // The sender is expected to be a TextBlock bound to a company row; the as-cast
                // yields null for any other DataContext, and then no company login is attempted.
                var companyEntity = ((TextBlock)sender).DataContext as CompanyUiEntity;
                if (companyEntity != null)
                {
                    _loggingManager.Info("_loginViewModel.CompanyLogin.");
                    _loginViewModel.CompanyLogin(companyEntity);
                }
            });
        }
    }
}
