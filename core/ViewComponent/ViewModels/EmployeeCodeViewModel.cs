/*
 * Takes the employee code the user types and records it only after the server accepts it. The
 * command runs SaveEmployeeCodeAsync through the task wrapper with a descriptive label. A blank
 * entry only sets a prompt message. A trimmed code goes to the server first. On success the code
 * is stored in the in-memory user context and written to the registry, and the Tracker screen is
 * shown. Any exception is logged and turned into a user message.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>Asks for the employee code the company requires; the server checks it before it is kept.</summary>
    public class EmployeeCodeViewModel : BindableBase, IEmployeeCodeViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly IUserContextRegistryService _userContextRegistryService;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;
        private string _employeeCode;
        private string _message;

        public EmployeeCodeViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackerServerClient trackerServerClient,
            IUserContextRegistryService userContextRegistryService,
            IInMemoryDb inMemoryDb,
            ITaskWrapper taskWrapper,
            ILoggingManager loggingManager)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _trackerServerClient = trackerServerClient;
            _userContextRegistryService = userContextRegistryService;
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
            // The save is handed to the task wrapper, with a label, so the command returns at
            // once.
            SaveEmployeeCodeCommand = new RelayCommand(() => taskWrapper.ExecuteAsyncFunctionInNewThread("Saving the employee code", SaveEmployeeCodeAsync));
        }

        public string EmployeeCode { get => _employeeCode; set => SetProperty(ref _employeeCode, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }

        public ICommand SaveEmployeeCodeCommand { get; }

        public async Task SaveEmployeeCodeAsync()
        {
            // Null, empty and whitespace-only entries stop here, before any call is made.
            if (string.IsNullOrWhiteSpace(EmployeeCode))
            {
                Message = "Please enter your employee code.";
                return;
            }

            try
            {
                // The trimmed code is the one sent to the server, stored in memory and saved to
                // the registry.
                var employeeCode = EmployeeCode.Trim();
                // The local copies are written only after this call completes. A rejected code
                // throws and skips to the catch block, leaving the stored code as it was.
                await _trackerServerClient.SaveEmployeeCodeAsync(employeeCode).ConfigureAwait(false);
                _inMemoryDb.UserContextAppEntity.EmployeeCode = employeeCode;
                // The property name tells the registry service which value of the user context to
                // save.
                _userContextRegistryService.SaveUserContextToRegistry(_inMemoryDb.UserContextAppEntity, nameof(EmployeeCode));
                // Any earlier error text is cleared before the screen changes.
                Message = null;
                _trackerInteractiveViewModel.ShowScreen(TrackerScreenEnum.Tracker);
            }
            catch (Exception exception)
            {
                // Errors from the server call and from the registry save are both logged here.
                // ServerMessages then picks the text the user sees.
                _loggingManager.Error(exception, nameof(SaveEmployeeCodeAsync), nameof(EmployeeCodeViewModel));
                Message = ServerMessages.For(exception);
            }
        }
    }
}
