// Stand-in for MAUI Essentials' Android implementations (Preferences, SecureStorage, AppInfo, DeviceInfo, Connectivity, FileSystem, Browser, Launcher, MainThread), installed as MAUI's Android platform does at start.
#nullable enable
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace StandIn;

internal static class AndroidEssentials
{
    /// <summary>Sets each Essentials API's implementation (their internal SetDefault/SetCurrent) and the main thread.</summary>
    public static void Install()
    {
        Set(typeof(Preferences), "SetDefault", new DevicePreferences());
        Set(typeof(SecureStorage), "SetDefault", new DeviceSecureStorage());
        Set(typeof(AppInfo), "SetCurrent", new DeviceAppInfo());
        Set(typeof(DeviceInfo), "SetCurrent", new DeviceDeviceInfo());
        Set(typeof(Connectivity), "SetCurrent", DeviceConnectivity.Instance = new DeviceConnectivity());
        Set(typeof(FileSystem), "SetCurrent", new DeviceFileSystem());
        Set(typeof(Browser), "SetDefault", new DeviceBrowser());
        Set(typeof(Launcher), "SetDefault", new DeviceLauncher());
        var looper = AndroidSystem.MainLooper!;
        Set(typeof(MainThread), "SetCustomImplementation", new Func<bool>(() => looper.IsCurrentThread), new Action<Action>(looper.Post));
        DispatcherProvider.SetCurrent(new MainDispatcherProvider());
    }

    static void Set(Type api, string method, params object[] arguments) =>
        api.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, arguments);

    /// <summary>Reads package name, version name and code from the app's AndroidManifest.xml among its package files.</summary>
    public static void ReadManifest()
    {
        var path = Path.Combine(DeviceState.PackageFilesFolder, "AndroidManifest.xml");
        if (!File.Exists(path)) { DeviceState.Log($"no AndroidManifest.xml in {DeviceState.PackageFilesFolder}"); return; }
        var manifest = XDocument.Load(path).Root!;
        XNamespace android = "http://schemas.android.com/apk/res/android";
        DeviceState.PackageName = (string?)manifest.Attribute("package") ?? "";
        DeviceState.VersionName = (string?)manifest.Attribute(android + "versionName") ?? "";
        DeviceState.VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 0;
        AppLabel = (string?)manifest.Element("application")?.Attribute(android + "label");
    }

    public static string? AppLabel { get; private set; }
}

/// <summary>A JSON file of string values in the device's folder.</summary>
internal sealed class JsonStore(string path)
{
    public Dictionary<string, string> Read() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [] : [];

    public void Write(Dictionary<string, string> values)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}

/// <summary>Shared preferences: one JSON file a name in the device's folder, so values live across launches.</summary>
internal sealed class DevicePreferences : IPreferences
{
    static readonly object _lock = new();

    static JsonStore Store(string? sharedName) =>
        new(Path.Combine(DeviceState.Folder, "shared_prefs", (string.IsNullOrWhiteSpace(sharedName) ? DeviceState.PackageName + ".microsoft.maui.essentials.preferences" : sharedName) + ".json"));

    public bool ContainsKey(string key, string? sharedName = null) { lock (_lock) return Store(sharedName).Read().ContainsKey(key); }

    public void Remove(string key, string? sharedName = null) => Change(sharedName, values => values.Remove(key));

    public void Clear(string? sharedName = null) => Change(sharedName, values => values.Clear());

    public void Set<T>(string key, T value, string? sharedName = null) => Change(sharedName, values =>
    {
        if (value is null) values.Remove(key);
        else values[key] = value switch
        {
            DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)!,
        };
    });

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        string? text;
        lock (_lock) text = Store(sharedName).Read().GetValueOrDefault(key);
        if (text == null) return defaultValue;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        object value = type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
            : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        return (T)value;
    }

    static void Change(string? sharedName, Action<Dictionary<string, string>> change)
    {
        lock (_lock)
        {
            var store = Store(sharedName);
            var values = store.Read();
            change(values);
            store.Write(values);
        }
    }
}

/// <summary>Secure storage: a JSON file in the device's folder (the Keystore-encrypted preferences of Android), living across launches.</summary>
internal sealed class DeviceSecureStorage : ISecureStorage
{
    static readonly object _lock = new();
    static JsonStore Store => new(Path.Combine(DeviceState.Folder, "secure_storage.json"));

    public Task<string?> GetAsync(string key) { lock (_lock) return Task.FromResult(Store.Read().GetValueOrDefault(key)); }

    public Task SetAsync(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        lock (_lock) { var values = Store.Read(); values[key] = value; Store.Write(values); }
        return Task.CompletedTask;
    }

    public bool Remove(string key) { lock (_lock) { var values = Store.Read(); var removed = values.Remove(key); Store.Write(values); return removed; } }

    public void RemoveAll() { lock (_lock) Store.Write([]); }
}

/// <summary>The app's package and version as its manifest declares them.</summary>
internal sealed class DeviceAppInfo : IAppInfo
{
    public string PackageName => DeviceState.PackageName;
    public string Name => AndroidEssentials.AppLabel is { Length: > 0 } label && !label.StartsWith('@') ? label : AndroidSystem.AppAssembly?.GetName().Name ?? PackageName;
    public string VersionString => DeviceState.VersionName;
    public Version Version => Version.TryParse(VersionString, out var version) ? version : new Version(0, 0);
    public string BuildString => DeviceState.VersionCode.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// The theme and layout direction are fixed here, unlike MAUI, which reads them from the
    /// current Android configuration's UI mode and layout direction.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>Opens the app's page in the device's settings, as MAUI does on Android.</summary>
    public void ShowSettingsUI() =>
        AndroidSystem.StartActivity(AndroidSystem.Application!, new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
            Android.Net.Uri.Parse("package:" + PackageName)).AddFlags(Android.Content.ActivityFlags.NewTask), null);
}

/// <summary>
/// Every property returns a fixed value for one virtual phone, unlike MAUI, which reads the model,
/// manufacturer, name and Android version from the running device's build information.
/// </summary>
internal sealed class DeviceDeviceInfo : IDeviceInfo
{
    public string Model => "Pixel 7";
    public string Manufacturer => "Google";
    public string Name => "Pixel 7";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>The device's network (on: Wi-Fi with internet); changes are raised on the main thread, as Android's connectivity broadcast.</summary>
internal sealed class DeviceConnectivity : IConnectivity
{
    public static DeviceConnectivity? Instance { get; set; }
    public NetworkAccess NetworkAccess => DeviceState.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    /// <summary>
    /// At most one Wi-Fi profile is reported, following DeviceState.NetworkOn, unlike MAUI, which
    /// lists the profiles of the device's active networks.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles => DeviceState.NetworkOn ? [ConnectionProfile.WiFi] : [];
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    public void RaiseChanged() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
}

/// <summary>The app's folders in the device's folder; package files from the app's package files folder.</summary>
internal sealed class DeviceFileSystem : IFileSystem
{
    public string CacheDirectory => Folder("cache");
    public string AppDataDirectory => Folder("files");

    static string Folder(string name) => Directory.CreateDirectory(Path.Combine(DeviceState.Folder, name)).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(DeviceState.PackageFilesFolder, filename.Replace('\\', '/'))));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(DeviceState.PackageFilesFolder, filename.Replace('\\', '/'))));
}

/// <summary>
/// Opening only logs the URI and reports success, unlike MAUI, which shows the page in a Custom Tab
/// or an external browser as the launch mode asks.
/// </summary>
internal sealed class DeviceBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        DeviceState.Log($"browser: {uri.AbsoluteUri} ({options.LaunchMode})");
        return Task.FromResult(true);
    }
}

/// <summary>Opens URIs in the device app that takes them (as an ACTION_VIEW intent); an URI no app takes cannot be opened.</summary>
internal sealed class DeviceLauncher : ILauncher
{
    static Android.Content.Intent ViewIntent(Uri uri) =>
        new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString)).AddFlags(Android.Content.ActivityFlags.NewTask);

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(Android.Content.PM.PackageManager.Instance.ResolveActivity(ViewIntent(uri), 0) != null);

    public Task<bool> OpenAsync(Uri uri)
    {
        DeviceState.Log($"launcher: {uri.OriginalString}");
        AndroidSystem.StartActivity(AndroidSystem.Application!, ViewIntent(uri), null);
        return Task.FromResult(true);
    }

    /// <summary>
    /// A file request only logs the file's path and reports success, unlike MAUI, which starts an
    /// activity that views the file through a content URI.
    /// </summary>
    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        DeviceState.Log($"launcher: file {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public async Task<bool> TryOpenAsync(Uri uri)
    {
        if (await CanOpenAsync(uri)) return await OpenAsync(uri);
        DeviceState.Log($"launcher: no app opens {uri.OriginalString}");
        return false;
    }
}
