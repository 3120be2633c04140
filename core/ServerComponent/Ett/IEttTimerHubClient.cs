namespace CydaRel.Tracker.Core.ServerComponent.Ett
{
    /// <summary>The connection to the server's timer hub, which keeps one running timer across desktops.</summary>
    public interface IEttTimerHubClient
    {
    }
}
