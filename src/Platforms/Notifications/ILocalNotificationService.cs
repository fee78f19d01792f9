/*
 * Adds notification channel setup to the base local push and badge contract.
 */
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Platforms.Notifications;
public interface ILocalNotificationService : IBaseLocalNotificationService
{
    void InitLocalNotificationChannel();
}
