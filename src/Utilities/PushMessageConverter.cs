/*
 * Turns a Firebase RemoteMessage into the app's push notification model, taking title and body
 * from the notification part first and from the data keys otherwise.
 */
using Firebase.Messaging;
using Gartetro.Native.Models;

namespace Gartetro.Native.Utilities;

public static class PushMessageConverter
{
    /// <summary>
    /// Joins the notification part and the data keys into one model. Firebase calls
    /// OnMessageReceived only for what it did not show, so nothing has been shown yet.
    /// </summary>
    public static PushNotificationMessageModel Convert(RemoteMessage message)
    {
        var data = message.Data;
        var notification = message.GetNotification();

        // A data key "id" takes precedence over Firebase's message id. Badge and showOnOpenApp
        // must parse: "3" gives 3 and "abc" gives null, and anything but "true" in any case gives
        // false. Payload copies every data key, including the ones read here.
        var model = new PushNotificationMessageModel(GetValue(data, "id") ?? message.MessageId!)
        {
            Title = notification?.Title ?? GetValue(data, "title")!,
            Body = notification?.Body ?? GetValue(data, "body")!,
            Badge = int.TryParse(GetValue(data, "badge"), out var badge) ? badge : null,
            ShowOnOpenApp = bool.TryParse(GetValue(data, "showOnOpenApp"), out var showOnOpenApp) && showOnOpenApp,
            DeliveryReportCallback = GetUri(data, "deliveryReportCallback"),
            ClickDeliveryReportCallback = GetUri(data, "clickDeliveryReportCallback"),
            Payload = new Dictionary<string, string>(data),
            HasBeenShown = false
        };
        // A message with neither title nor body, such as one carrying only a badge key, is marked
        // as data only.
        model.DataOnly = string.IsNullOrWhiteSpace(model.Title) && string.IsNullOrWhiteSpace(model.Body);

        return model;
    }

    private static string? GetValue(IDictionary<string, string> data, string key) =>
        data.TryGetValue(key, out var value) ? value : null;

    /// <summary>
    /// A missing or relative URL gives null.
    /// </summary>
    private static Uri? GetUri(IDictionary<string, string> data, string key) =>
        Uri.TryCreate(GetValue(data, key), UriKind.Absolute, out var uri) ? uri : null;
}
