/*
 * Platform-neutral local notifications: send a local push message, and set or clear the badge
 * count.
 */
using Gartetro.Native.Models;

namespace Gartetro.Native.Services.Interfaces;

public interface IBaseLocalNotificationService
{
    void SendLocalPush(LocalPushNotificationMessageModel message);
    void ClearBadge();
    void SetBadge(int badgeNumber);
}
