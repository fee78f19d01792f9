// Stand-in for Android.App (Android platform): Activity, Application, Service, PendingIntent and the manifest attributes.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using StandIn;

namespace Android.App;

public enum Result { Canceled = 0, Ok = -1 }

/// <summary>The app's process-wide context; the system creates it before any activity or service.</summary>
public class Application : ContextWrapper
{
    public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

    /// <summary>The running app's application context.</summary>
    public static Context Context => AndroidSystem.Application;

    public virtual void OnCreate() { }
}

/// <summary>A screen of the app; the system drives its lifecycle and delivers results and permission answers to it.</summary>
public class Activity : ContextWrapper
{
    public Intent Intent { get; set; }
    public Android.Views.Window Window { get; } = new();
    public bool IsFinishing { get; private set; }

    protected virtual void OnCreate(Bundle savedInstanceState) { }
    protected virtual void OnStart() { }
    protected virtual void OnRestart() { }
    protected virtual void OnResume() { }
    protected virtual void OnPause() { }
    protected virtual void OnStop() { }
    protected virtual void OnDestroy() { }
    protected virtual void OnNewIntent(Intent intent) { }
    protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

    /// <summary>Without anyone handling back, the activity finishes.</summary>
    public virtual void OnBackPressed() => Finish();

    public virtual void Finish()
    {
        if (IsFinishing) return;
        IsFinishing = true;
        AndroidSystem.ActivityFinished(this);
    }

    public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidSystem.StartActivity(this, intent, requestCode);

    internal void PerformCreate(Bundle state) => OnCreate(state);
    internal void PerformStart() => OnStart();
    internal void PerformRestart() => OnRestart();
    internal void PerformResume() => OnResume();
    internal void PerformPause() => OnPause();
    internal void PerformStop() => OnStop();
    internal void PerformDestroy() => OnDestroy();
    internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
}

/// <summary>A background component the system creates by its class (from the manifest).</summary>
public class Service : ContextWrapper
{
    public virtual void OnCreate() { }
}

[Flags]
public enum PendingIntentFlags
{
    Immutable = 0x4000000,
    UpdateCurrent = 0x8000000,
    CancelCurrent = 0x10000000,
    NoCreate = 0x20000000,
}

/// <summary>An intent the app hands to the system (or another app) to send later on its behalf.</summary>
public sealed class PendingIntent : Java.Lang.Object, IParcelable
{
    static readonly List<PendingIntent> _all = [];

    PendingIntent(bool broadcast, int requestCode, Intent intent)
    {
        IsBroadcast = broadcast;
        RequestCode = requestCode;
        Intent = intent;
    }

    internal bool IsBroadcast { get; }
    internal int RequestCode { get; }
    internal Intent Intent { get; private set; }
    public IntentSender IntentSender => new(this);

    public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);
    public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

    /// <summary>As Android: the same kind, request code and intent (ignoring extras) give the same pending intent; UpdateCurrent replaces its extras.</summary>
    static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        lock (_all)
        {
            var existing = _all.FirstOrDefault(p => p.IsBroadcast == broadcast && p.RequestCode == requestCode && SameFilter(p.Intent, intent));
            if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) { _all.Remove(existing); existing = null; }
            if (existing != null)
            {
                if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent = new Intent(intent);
                return existing;
            }
            if (flags.HasFlag(PendingIntentFlags.NoCreate)) return null;
            var created = new PendingIntent(broadcast, requestCode, new Intent(intent));
            _all.Add(created);
            return created;
        }
    }

    static bool SameFilter(Intent a, Intent b) =>
        a.Action == b.Action && Equals(a.Data, b.Data) && a.Type == b.Type && a.Package == b.Package
        && a.Component?.FlattenToShortString() == b.Component?.FlattenToShortString() && a.Categories.SequenceEqual(b.Categories);

    internal static void Reset() { lock (_all) _all.Clear(); }

    /// <summary>Sends the intent, filled in with the sender's extras, as the app would.</summary>
    internal void Send(Intent fillIn)
    {
        var intent = new Intent(Intent);
        if (fillIn?.Extras != null) intent.PutExtras(fillIn.Extras);
        if (IsBroadcast) AndroidSystem.SendBroadcast(Application.Context, intent);
        else AndroidSystem.StartActivity(Application.Context, intent, null);
    }

    public override string ToString() => $"PendingIntent{{{(IsBroadcast ? "broadcast" : "activity")} {RequestCode} {Intent}}}";
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
    public bool DirectBootAware { get; set; }
    public bool Exported { get; set; }
}
