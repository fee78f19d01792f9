// Stand-in for Firebase (Xamarin.Firebase.Common, Xamarin.Firebase.Messaging): app start-up, the device's messaging token, the messaging service and its messages.
using StandIn;

namespace Firebase
{
    /// <summary>The default Firebase app of the process.</summary>
    public sealed class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp _default;

        public static FirebaseApp InitializeApp(Android.Content.Context context)
        {
            if (_default != null) return _default;
            DeviceState.Log("firebase: initialized for " + context.PackageName);
            return _default = new FirebaseApp();
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new();

        /// <summary>Completes on a background thread with the device's current token, as Play services answers it.</summary>
        public Android.Gms.Tasks.Task GetToken() => new(System.Threading.Tasks.Task.Run(() =>
            DeviceState.FirebaseToken is { } token ? (Java.Lang.Object)new Java.Lang.String(token)
                : throw new Java.Lang.Exception("SERVICE_NOT_AVAILABLE")));
    }

    /// <summary>A service the system creates to hand it Firebase messages and new tokens.</summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public virtual void OnDeletedMessages() { }
    }

    /// <summary>A Firebase message: its id, data and, when it has one, its visible part.</summary>
    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;

        public RemoteMessage(string messageId, IDictionary<string, string> data, string title, string body)
        {
            MessageId = messageId;
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
            if (title != null || body != null) _notification = new Notification(title, body);
        }

        public string MessageId { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => _notification;

        public sealed class Notification(string title, string body) : Java.Lang.Object
        {
            public string Title { get; } = title;
            public string Body { get; } = body;
        }
    }
}
