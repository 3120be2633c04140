namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>The screens of the main window; one shows at a time.</summary>
    public enum TrackerScreenEnum
    {
        Login,
        ForgotPassword,
        EmployeeCode,
        Tracker
    }
}
