using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IUserContextRegistryService
    {
        /// <summary>Saves the named property, or the whole context when the name is empty.</summary>
        void SaveUserContextToRegistry(UserContextAppEntity userContextAppEntity, string nameOfPropertyToUpdate);

        UserContextAppEntity GetUserContextFromRegistry();
    }
}
