/*
 * Holds the signed-in user's identity, token, company, preferences and server paths, and tracks
 * whether any of it differs from what was last loaded. Every property but IsDirty writes through
 * the private Set helper, which sets IsDirty only when SetProperty reports a change.
 * SetWithoutSavingBack loads most of the context in one call and then clears IsDirty, so filling
 * from storage does not count as an unsaved change. Apart from that method, nothing in this class
 * clears IsDirty; that is left to whoever writes the context out.
 */
using System;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>
    /// The logged-in user's context. A setter marks the entity dirty (not yet saved);
    /// SetWithoutSavingBack fills it from storage without doing so.
    /// </summary>
    public class UserContextAppEntity : BindableBase
    {
        #region Fields

        /// <summary>
        /// Nullable, so the user id stays null until a login or a load sets it.
        /// </summary>
        private Guid? _userId;
        private string _firstName;
        private string _bearerToken;
        private Guid? _companyId;
        private int _userOffsetMinutes;
        /// <summary>
        /// Nullable, so null (never set) stays distinct from false; SetWithoutSavingBack always
        /// writes a non-null value here.
        /// </summary>
        private bool? _isAutoStartTracker;
        private string _emailId;
        private string _userPassword;
        private int _userPreferredTracking;
        private bool _isUserLoggedOut;
        private int? _breakReminderSelectedIndex;
        private string _siteUrl;
        private string _companyUrl;
        private string _trackerBasePath;
        private string _backendBasePath;
        private string _signalRBasePath;
        /// <summary>
        /// Stays nullable even after SetWithoutSavingBack, which takes an int? for it.
        /// </summary>
        private int? _idleTimeAlertInMin;
        private string _windowsSilentAutoUpdatePath;
        private string _windowsInteractiveAutoUpdatePath;
        private string _macSilentAutoUpdatePath;
        private string _macInteractiveAutoUpdatePath;
        private string _linuxSilentAutoUpdatePath;
        private string _linuxInteractiveAutoUpdatePath;
        private string _hybridWorkBasePathUrl;
        private string _employeeCode;
        private string _ettBasePath;
        private string _ettAgentSharedKey;
        /// <summary>
        /// Kept as raw JSON text; this class never parses it, so callers serialize and deserialize
        /// RunningElsewhereInfo themselves.
        /// </summary>
        private string _runningElsewhereInfoJson;
        private bool _isSubscriptionEnded;

        #endregion

        #region Properties

        /// <summary>
        /// Each setter passes through Set, so assigning a value may mark the entity dirty depending
        /// on SetProperty's result, while IsDirty itself is a plain auto-property outside that
        /// path.
        /// </summary>
        public Guid? UserId { get => _userId; set => Set(ref _userId, value); }
        public string FirstName { get => _firstName; set => Set(ref _firstName, value); }
        public string BearerToken { get => _bearerToken; set => Set(ref _bearerToken, value); }
        public Guid? CompanyId { get => _companyId; set => Set(ref _companyId, value); }
        public int UserOffsetMinutes { get => _userOffsetMinutes; set => Set(ref _userOffsetMinutes, value); }
        public bool? IsAutoStartTracker { get => _isAutoStartTracker; set => Set(ref _isAutoStartTracker, value); }
        public string EmailId { get => _emailId; set => Set(ref _emailId, value); }
        public string UserPassword { get => _userPassword; set => Set(ref _userPassword, value); }
        public int UserPreferredTracking { get => _userPreferredTracking; set => Set(ref _userPreferredTracking, value); }
        public bool IsUserLoggedOut { get => _isUserLoggedOut; set => Set(ref _isUserLoggedOut, value); }
        public int? BreakReminderSelectedIndex { get => _breakReminderSelectedIndex; set => Set(ref _breakReminderSelectedIndex, value); }
        public string SiteUrl { get => _siteUrl; set => Set(ref _siteUrl, value); }
        public string CompanyUrl { get => _companyUrl; set => Set(ref _companyUrl, value); }
        public string TrackerBasePath { get => _trackerBasePath; set => Set(ref _trackerBasePath, value); }
        public string BackendBasePath { get => _backendBasePath; set => Set(ref _backendBasePath, value); }
        public string SignalRBasePath { get => _signalRBasePath; set => Set(ref _signalRBasePath, value); }
        public int? IdleTimeAlertInMin { get => _idleTimeAlertInMin; set => Set(ref _idleTimeAlertInMin, value); }
        public string WindowsSilentAutoUpdatePath { get => _windowsSilentAutoUpdatePath; set => Set(ref _windowsSilentAutoUpdatePath, value); }
        public string WindowsInteractiveAutoUpdatePath { get => _windowsInteractiveAutoUpdatePath; set => Set(ref _windowsInteractiveAutoUpdatePath, value); }
        public string MacSilentAutoUpdatePath { get => _macSilentAutoUpdatePath; set => Set(ref _macSilentAutoUpdatePath, value); }
        public string MacInteractiveAutoUpdatePath { get => _macInteractiveAutoUpdatePath; set => Set(ref _macInteractiveAutoUpdatePath, value); }
        public string LinuxSilentAutoUpdatePath { get => _linuxSilentAutoUpdatePath; set => Set(ref _linuxSilentAutoUpdatePath, value); }
        public string LinuxInteractiveAutoUpdatePath { get => _linuxInteractiveAutoUpdatePath; set => Set(ref _linuxInteractiveAutoUpdatePath, value); }
        public string HybridWorkBasePathUrl { get => _hybridWorkBasePathUrl; set => Set(ref _hybridWorkBasePathUrl, value); }
        public string EmployeeCode { get => _employeeCode; set => Set(ref _employeeCode, value); }
        public string EttBasePath { get => _ettBasePath; set => Set(ref _ettBasePath, value); }
        public string EttAgentSharedKey { get => _ettAgentSharedKey; set => Set(ref _ettAgentSharedKey, value); }
        public string RunningElsewhereInfoJson { get => _runningElsewhereInfoJson; set => Set(ref _runningElsewhereInfoJson, value); }

        /// <summary>What the last configuration that came said of the company's subscription.</summary>
        public bool IsSubscriptionEnded { get => _isSubscriptionEnded; set => Set(ref _isSubscriptionEnded, value); }

        /// <summary>True while a change has not been written to storage.</summary>
        public bool IsDirty { get; set; }

        #endregion

        /// <summary>
        /// Only the properties given as parameters are written; EttBasePath, EttAgentSharedKey,
        /// RunningElsewhereInfoJson and IsSubscriptionEnded keep whatever they held. The Guid, bool
        /// and int parameters are non-nullable, so afterwards UserId, CompanyId, IsAutoStartTracker
        /// and BreakReminderSelectedIndex hold values, while IdleTimeAlertInMin can still be null.
        /// </summary>
        public void SetWithoutSavingBack(Guid userId, string firstName, string bearerToken, Guid companyId, string siteUrl,
            string emailId, string userPassword, int userOffsetMinutes, bool isAutoStartTracker, int userPreferredTracking,
            bool isUserLoggedOut, int breakReminderSelectedIndex, string companyUrl, string backendBasePath,
            string trackerBasePath, string signalRBasePath, int? idleTimeAlertInMin, string windowsInteractiveAutoUpdatePath,
            string windowsSilentAutoUpdatePath, string macInteractiveAutoUpdatePath, string macSilentAutoUpdatePath,
            string linuxInteractiveAutoUpdatePath, string linuxSilentAutoUpdatePath, string employeeCode, string hybridWorkBasePathUrl)
        {
            // These assign through the properties rather than the fields, so each runs Set and may
            // turn IsDirty on; the last line undoes that.
            UserId = userId;
            FirstName = firstName;
            BearerToken = bearerToken;
            CompanyId = companyId;
            SiteUrl = siteUrl;
            EmailId = emailId;
            UserPassword = userPassword;
            UserOffsetMinutes = userOffsetMinutes;
            IsAutoStartTracker = isAutoStartTracker;
            UserPreferredTracking = userPreferredTracking;
            IsUserLoggedOut = isUserLoggedOut;
            BreakReminderSelectedIndex = breakReminderSelectedIndex;
            CompanyUrl = companyUrl;
            BackendBasePath = backendBasePath;
            TrackerBasePath = trackerBasePath;
            SignalRBasePath = signalRBasePath;
            IdleTimeAlertInMin = idleTimeAlertInMin;
            WindowsInteractiveAutoUpdatePath = windowsInteractiveAutoUpdatePath;
            WindowsSilentAutoUpdatePath = windowsSilentAutoUpdatePath;
            MacInteractiveAutoUpdatePath = macInteractiveAutoUpdatePath;
            MacSilentAutoUpdatePath = macSilentAutoUpdatePath;
            LinuxInteractiveAutoUpdatePath = linuxInteractiveAutoUpdatePath;
            LinuxSilentAutoUpdatePath = linuxSilentAutoUpdatePath;
            EmployeeCode = employeeCode;
            HybridWorkBasePathUrl = hybridWorkBasePathUrl;
            // Must stay after every assignment above: moved earlier, a later changed value would
            // leave the entity marked dirty although it only mirrors storage.
            IsDirty = false;
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so each setter
        /// passes only the field and the value.
        /// </summary>
        private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // IsDirty only ever goes from false to true here; a false result from SetProperty
            // leaves the flag as it was and never clears it.
            if (SetProperty(ref field, value, propertyName))
            {
                IsDirty = true;
            }
        }
    }
}
