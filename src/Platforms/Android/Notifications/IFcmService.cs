/*
 * Android push contract: get a push token model, check Play Services availability for an activity,
 * and register for push notifications.
 */
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Platforms.Android.Notifications;

public interface IFcmService
{
    Task<PushTokenModel> GetPushTokenModelAsync();
    bool IsPlayServicesAvailable(MainActivity activity);
    Task RegisterForPushNotifications(MainActivity activity);
}
