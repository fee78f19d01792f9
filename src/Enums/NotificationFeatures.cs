/*
 * Bit flags for notification features, so 3, for example, combines default push and data
 * notifications.
 */
namespace Gartetro.Native.Enums;

[Flags]
public enum NotificationFeatures
{
    DefaultPushNotification = 1,
    DataNotification = 2,
    VisibleDataNotification = 4,
    DeliveryReports = 8
}
