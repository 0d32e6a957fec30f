/*
 * Push notification contract: initialise, with an optional forced backend token update, read or
 * change the enabled state, and open the system notification settings.
 */
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services {
    public interface IPushNotificationService {
        Task LaunchSystemNotificationSettings();

        bool IsEnabled { get; }

        Task Initialize(bool forceUpdateBackendToken = false);

        Task ChangeIsEnabled(bool isEnabled);
    }
}
