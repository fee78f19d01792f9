// Stand-in device: the state of the stand-in Android device (its log, folders, settings, permissions, network, screen) that the stand-in platform reads and writes.
#nullable enable
namespace StandIn;

public static class DeviceState
{
    static readonly object _logLock = new();

    /// <summary>Raised for every line of the device log, after it is written to stdout.</summary>
    public static event Action<string>? Logged;

    /// <summary>Raised when the app's process starts (launch, or a message that wakes it): process-wide state starts afresh.</summary>
    public static event Action? NewProcess;

    /// <summary>The device's folder: preferences, secure storage, app files, cache, downloads.</summary>
    public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "gartetro-device-" + Guid.NewGuid().ToString("N"));

    /// <summary>The folder of the app's package files (appsettings.json, AndroidManifest.xml); the build output by default.</summary>
    public static string PackageFilesFolder { get; set; } = AppContext.BaseDirectory;

    /// <summary>From the app's manifest.</summary>
    public static string PackageName { get; internal set; } = "";
    public static string VersionName { get; internal set; } = "";
    public static int VersionCode { get; internal set; }

    /// <summary>True while the app's activity is resumed (in the foreground).</summary>
    public static bool IsForeground { get; set; }

    /// <summary>The device's current Firebase token (the `token` command issues a new one).</summary>
    public static string? FirebaseToken { get; set; }

    /// <summary>Whether the device has network (the `network` command).</summary>
    public static bool NetworkOn { get; set; } = true;

    /// <summary>The device's location setting.</summary>
    public static bool LocationEnabled { get; set; } = true;

    /// <summary>Runtime permissions the user has granted the app (kept across launches, as on a phone).</summary>
    public static HashSet<string> GrantedPermissions { get; } = [];

    /// <summary>The status bar as the app last set it.</summary>
    public static string? StatusBarColor { get; set; }
    public static bool? LightStatusBarIcons { get; set; }

    /// <summary>The screen in dp, the system bars' insets and the keyboard's inset (0: hidden).</summary>
    public static double ScreenWidth { get; set; } = 412;
    public static double ScreenHeight { get; set; } = 915;
    public static (int Left, int Top, int Right, int Bottom) SystemBars { get; set; } = (0, 24, 0, 48);
    public static int KeyboardInset { get; set; }

    /// <summary>How long the web view waits for a server before net::ERR_TIMED_OUT.</summary>
    public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>Raised when the device's camera sees a code (format name, text); camera views listen while they detect.</summary>
    public static event Action<string, string>? CameraSees;

    public static void ShowToCamera(string format, string text) => CameraSees?.Invoke(format, text);

    public static void Log(string line)
    {
        lock (_logLock)
        {
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }
    }

    /// <summary>A new process of the app: what the old one listened to is gone.</summary>
    internal static void StartNewProcess()
    {
        CameraSees = null;
        NewProcess?.Invoke();
    }

    /// <summary>Back to a phone fresh out of the box, keeping the log's listeners (a new Device does this).</summary>
    internal static void ResetDevice()
    {
        PackageName = VersionName = "";
        VersionCode = 0;
        IsForeground = false;
        FirebaseToken = null;
        NetworkOn = LocationEnabled = true;
        GrantedPermissions.Clear();
        StatusBarColor = null;
        LightStatusBarIcons = null;
        ScreenWidth = 412;
        ScreenHeight = 915;
        SystemBars = (0, 24, 0, 48);
        KeyboardInset = 0;
        RequestTimeout = TimeSpan.FromSeconds(10);
    }
}
