/*
 * Posts local notifications on Android and keeps the launcher badge count. SendLocalPush builds a
 * notification on the shared high-importance channel and attaches a launch intent carrying the
 * message and its payload. It may download a large icon, then posts the notification and sets the
 * badge. From Android 8, InitLocalNotificationChannel must have created that channel before these
 * notifications can show. Badge updates go through a provider from a lazily created factory shared
 * by all instances.
 */
using System;

using Android.App;
using Android.App.Roles;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Telephony;

using Java.Net;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using AndroidPlatform = Microsoft.Maui.ApplicationModel.Platform;
using Android.Graphics;

using Android.Util;



using Gartetro.Native.Models;
using Gartetro.Native.Platforms.Android.BadgeProviders;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;


using OperatingSystem = System.OperatingSystem;

namespace Gartetro.Native.Platforms.Notifications;

public class LocalNotificationService : ILocalNotificationService, IBaseLocalNotificationService
{
    /// <summary>
    /// Notifications are built on this id, so it must match the channel
    /// InitLocalNotificationChannel creates.
    /// </summary>
    public static readonly string _channelId = "local_notification";
    public static readonly string _channelName = "LocalNotification";
    public static readonly string _channelDescription = "All Notifications";
    private static readonly Random _random = new Random();

    private static BadgeProviderFactory _badgeProviderFactory;
    
    private readonly ILogger<ApplicationLog> _logger;

    public LocalNotificationService(ILogger<ApplicationLog> logger)
    {
        _logger = logger;
    }

    public void SendLocalPush(LocalPushNotificationMessageModel message)
    {
        // Next excludes its upper bound, so ids run from 900000 to int.MaxValue minus one. The id
        // is also the pending intent's request code, so each notification gets its own intent.
        var notificationId = _random.Next(900000, int.MaxValue);

        Log.Debug("GARTETRO", $"NotificationModel: {message}");

        var context = global::Android.App.Application.Context;

        var payload = new Bundle();
        payload.PutString("local_notification_id", Guid.NewGuid().ToString());
        payload.PutString("title", message.Title);
        payload.PutString("body", message.Body);

        // Payload entries are written after title and body, so a payload key named "title" or
        // "body" replaces those values.
        foreach (var kv in message.Payload)
        {
            payload.PutString(kv.Key, kv.Value);
        }

        var launchIntent = global::Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(global::Android.App.Application.Context.PackageName);
        launchIntent.SetAction(Intent.ActionMain);
        // SingleTop with ClearTop hands the tap to an existing instance of the launch activity
        // instead of stacking a new one.
        launchIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
        launchIntent.PutExtras(payload);
            
        var contentIntent = PendingIntent.GetActivity(context, notificationId, launchIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

        var builder = new NotificationCompat.Builder(context, _channelId)
            .SetAutoCancel(true)
            .SetContentIntent(contentIntent)
            .SetContentTitle(message.Title)
            .SetContentText(message.Body)
            .SetStyle(new NotificationCompat.BigTextStyle()
                .BigText(message.Body).SetBigContentTitle(message.Title))
            .SetDefaults((int)NotificationDefaults.All)
            .SetPriority(NotificationCompat.PriorityHigh);

        builder.SetFullScreenIntent(null, true);

        // A payload "image" entry becomes the large icon. A failed download leaves it null.
        if (message.Payload.TryGetValue("image", out var imageUrl))
        {
            // The download runs synchronously on the calling thread, so posting waits for it.
            builder.SetLargeIcon(GetBitmapFromUrl(imageUrl));
        }

        builder.SetSmallIcon(Resource.Drawable.notification_icon);
        builder.SetColor(ContextCompat.GetColor(context, Resource.Color.colorPrimary));
            
        if (message.Badge != null)
        {
            builder = builder.SetNumber(message.Badge.Value);
        }

        NotificationManagerCompat.From(context)
            .Notify(notificationId, builder.Build());
            
        // The badge is set only after the notification is posted, and a badge failure does not
        // undo the post.
        if (message.Badge != null)
        {
            SetBadge(message.Badge.Value);
        }
    }

    private static global::Android.Graphics.Bitmap? GetBitmapFromUrl(string url)
    {
        try
        {
            // Lets this thread do network work, so StrictMode does not refuse the blocking
            // download, as it would on the main thread.
            global::Android.OS.StrictMode.SetThreadPolicy(new global::Android.OS.StrictMode.ThreadPolicy.Builder().PermitNetwork().Build());
            var connection = new URL(url).OpenConnection();
            using var inputStream = connection?.InputStream;

            return global::Android.Graphics.BitmapFactory.DecodeStream(inputStream);
        }
        catch (Java.IO.IOException ex)
        {
            // Only Java I/O failures reach this handler. The method then returns null and the
            // notification has no large icon.
            Log.Error("GARTETRO", ex.Message);
        }

        return null;
    }
    
    public void InitLocalNotificationChannel()
    {
        // Notification channels exist from API 26. On older versions the builder's channel id has
        // no effect.
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            var channel = new NotificationChannel(_channelId, _channelName, NotificationImportance.High)
            {
                Description = _channelDescription
            };

            channel.EnableVibration(true);
            
            var notificationManager =
                (NotificationManager)AndroidPlatform.CurrentActivity.ApplicationContext.GetSystemService(
                    Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }

    public void ClearBadge()
    {
        SetBadge(0);
    }

    public void SetBadge(int badgeNumber)
    {
        // The factory is static and is created on first use with the first caller's logger. Every
        // instance then reuses it.
        if (_badgeProviderFactory == null)
        {
            _badgeProviderFactory = new BadgeProviderFactory(global::Android.App.Application.Context, _logger);
        }

        var badgeProvider = _badgeProviderFactory.GetBadgeProvider();

        try
        {
            badgeProvider.SetBadge(badgeNumber);
            
            return;
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "Failed to set badge");
        }
    }
}
