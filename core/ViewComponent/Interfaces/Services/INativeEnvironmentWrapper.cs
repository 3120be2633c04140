namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services
{
    public interface INativeEnvironmentWrapper
    {
        /// <summary>Expands the %name% variables in the text.</summary>
        string GetEnvironmentValue(string variable);
    }
}
