// Stand-in for Android.Content.PM (Android platform): the package manager of the device (its installed apps) and permission results.
using StandIn;

namespace Android.Content.PM;

public enum Permission { Granted = 0, Denied = -1 }

public enum LaunchMode { SingleTop = 1 }

public class ActivityInfo : Java.Lang.Object
{
    public string PackageName { get; init; }
    public string Name { get; init; }
    internal ComponentName ComponentName => new(PackageName, Name);
}

public class ResolveInfo : Java.Lang.Object
{
    public ActivityInfo ActivityInfo { get; init; }
    public override string ToString() => $"ResolveInfo{{{ActivityInfo.PackageName}/{ActivityInfo.Name}}}";
}

/// <summary>Knows the device's apps: the app itself and the system's camera, browser, dialer, messages, mail, files, settings and chooser.</summary>
public class PackageManager : Java.Lang.Object
{
    internal static PackageManager Instance { get; } = new();

    static readonly (string Package, string Activity, Func<Intent, bool> Handles)[] _systemApps =
    [
        ("com.android.camera2", "com.android.camera.CaptureActivity", i => i.Action is Android.Provider.MediaStore.ActionImageCapture or Android.Provider.MediaStore.ActionVideoCapture),
        ("com.android.chrome", "com.google.android.apps.chrome.Main", i => i.Action == Intent.ActionView && i.Data?.Scheme is "http" or "https"),
        ("com.google.android.dialer", "com.android.dialer.main.impl.MainActivity", i => i.Action is Intent.ActionDial or Intent.ActionView && i.Data?.Scheme == "tel"),
        ("com.google.android.apps.messaging", "com.google.android.apps.messaging.ui.conversation.LaunchConversationActivity", i => i.Action is Intent.ActionSendto or Intent.ActionView && i.Data?.Scheme is "sms" or "smsto"),
        ("com.google.android.gm", "com.google.android.gm.ComposeActivityGmailExternal", i => i.Action is Intent.ActionSendto or Intent.ActionView && i.Data?.Scheme == "mailto"),
        ("com.android.vending", "com.google.android.finsky.activities.MainActivity", i => i.Action == Intent.ActionView && i.Data?.Scheme == "market"),
        ("com.google.android.apps.maps", "com.google.android.maps.MapsActivity", i => i.Action == Intent.ActionView && i.Data?.Scheme == "geo"),
        ("com.google.android.documentsui", "com.android.documentsui.picker.PickActivity", i => i.Action == Intent.ActionGetContent),
        ("com.android.settings", "com.android.settings.Settings", i => i.Action?.StartsWith("android.settings.") == true),
        ("android", "com.android.internal.app.ChooserActivity", i => i.Action == Intent.ActionChooser),
    ];

    /// <summary>The app's own launcher intent (MAIN/LAUNCHER for its main activity), null for any other package.</summary>
    public Intent GetLaunchIntentForPackage(string packageName)
    {
        if (packageName != DeviceState.PackageName || AndroidSystem.LauncherActivityType == null) return null;
        var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        intent.Component = new ComponentName(packageName, AndroidSystem.LauncherActivityType);
        return intent.SetPackage(packageName);
    }

    /// <summary>
    /// The flags are ignored here, while on Android they filter the matches (MATCH_DEFAULT_ONLY
    /// keeps only activities that accept CATEGORY_DEFAULT); this stub returns every match, in the
    /// order Resolve yields them.
    /// </summary>
    public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags) => Resolve(intent).ToList();

    /// <summary>
    /// When several activities match and none is set as the default, Android answers with its
    /// resolver activity; this stub takes the first match instead.
    /// </summary>
    public ResolveInfo ResolveActivity(Intent intent, int flags) => Resolve(intent).FirstOrDefault();

    static IEnumerable<ResolveInfo> Resolve(Intent intent)
    {
        if (intent.Component != null)
        {
            var known = intent.Component.PackageName == DeviceState.PackageName
                ? intent.Component.Type != null || AndroidSystem.FindAppType(intent.Component.ClassName) != null
                : _systemApps.Any(a => a.Package == intent.Component.PackageName && a.Activity == intent.Component.ClassName);
            if (known) yield return Info(intent.Component.PackageName, intent.Component.ClassName);
            yield break;
        }
        if (intent.Action == Intent.ActionMain && intent.Package == DeviceState.PackageName && AndroidSystem.LauncherActivityType != null)
            yield return Info(DeviceState.PackageName, AndroidSystem.LauncherActivityType.FullName);
        foreach (var app in _systemApps)
            if ((intent.Package == null || intent.Package == app.Package) && app.Handles(intent))
                yield return Info(app.Package, app.Activity);
    }

    static ResolveInfo Info(string package, string activity) => new() { ActivityInfo = new ActivityInfo { PackageName = package, Name = activity } };
}
