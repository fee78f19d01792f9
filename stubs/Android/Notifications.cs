// Stand-in for the notification parts of Android.App and AndroidX.Core.App (Android platform, AndroidX.Core): channels, building a notification and posting it (logged).
using Android.Content;
using StandIn;

namespace Android.App
{
    public enum NotificationImportance { High = 4 }

    public enum NotificationDefaults { All = -1 }

    public class NotificationChannel(string id, string name, NotificationImportance importance) : Java.Lang.Object
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public NotificationImportance Importance { get; } = importance;
        public string Description { get; set; }
        public bool ShouldVibrate { get; private set; }
        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
    }

    /// <summary>The system's notification service (Context.NotificationService).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Only logs the channel in this stub; on Android this registers the channel with the
        /// system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) =>
            DeviceState.Log($"notification channel: id={channel.Id} name=\"{channel.Name}\" importance={channel.Importance} description=\"{channel.Description}\" vibration={channel.ShouldVibrate}");
    }

    /// <summary>A built notification.</summary>
    public sealed class Notification : Java.Lang.Object
    {
        internal string Package, ChannelId, Title, Text;
        internal int Number, SmallIcon;
        internal PendingIntent ContentIntent;
        internal Android.Graphics.Bitmap LargeIcon;
        internal Notification Copy() => (Notification)MemberwiseClone();
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        public abstract class Style : Java.Lang.Object;

        public class BigTextStyle : Style
        {
            /// <summary>
            /// Both ignore their text in this stub; in AndroidX the text and title show in the
            /// expanded notification.
            /// </summary>
            public BigTextStyle BigText(string text) => this;
            public BigTextStyle SetBigContentTitle(string title) => this;
        }

        public class Builder(Context context, string channelId) : Java.Lang.Object
        {
            readonly Notification _n = new() { Package = context.PackageName, ChannelId = channelId };

            /// <summary>
            /// SetAutoCancel, SetStyle, SetDefaults, SetPriority, SetFullScreenIntent and SetColor
            /// ignore their argument in this stub, so the built notification never carries it;
            /// AndroidX sets each on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetStyle(Style style) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { _n.LargeIcon = icon; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetColor(int argb) => this;
            public Builder SetNumber(int number) { _n.Number = number; return this; }

            public Notification Build() => _n.Copy();
        }
    }

    /// <summary>Posts notifications through the system's notification service; the device logs each one. One without a small icon is refused, as Android does.</summary>
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => new();

        public void Notify(int id, Notification n)
        {
            if (n.SmallIcon == 0) throw new Java.Lang.IllegalArgumentException("Invalid notification (no valid small icon)");
            DeviceState.Log($"notification {id}: title=\"{n.Title}\" body=\"{n.Text}\" number={n.Number} channel={n.ChannelId} package={n.Package}"
                + (n.LargeIcon != null ? " large-icon" : "") + (n.ContentIntent != null ? " content-intent=" + n.ContentIntent : ""));
        }
    }
}
