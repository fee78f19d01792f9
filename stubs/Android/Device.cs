// Stand-in for the Android device: it starts the app as Android does and carries out the device's commands (design.md), writing every outcome to the device log.
#nullable enable
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.Content;
using Microsoft.Maui;
using Controls = Microsoft.Maui.Controls;

namespace StandIn;

/// <summary>
/// The stand-in phone. Execute runs one command line on the device and returns once the app's main thread (and the bridge thread) are idle again.
/// A new Device resets the phone's state; one with the folder of an earlier one is the same phone relaunched (preferences, secure storage, permissions survive).
/// </summary>
public sealed class Device
{
    const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
    static readonly TimeSpan _settle = TimeSpan.FromMilliseconds(150), _maxWait = TimeSpan.FromSeconds(20);
    static readonly Looper _bridgeThread = new("JavaBridge", false);

    public Device(Assembly appAssembly, string? folder = null, string? packageFilesFolder = null)
    {
        AndroidSystem.StopProcess();
        DeviceState.ResetDevice();
        DeviceState.Folder = Directory.CreateDirectory(folder ?? Path.Combine(Path.GetTempPath(), "gartetro-device-" + Guid.NewGuid().ToString("N"))).FullName;
        DeviceState.PackageFilesFolder = packageFilesFolder ?? Path.GetDirectoryName(appAssembly.Location)!;
        AndroidSystem.AppAssembly = appAssembly;
        AndroidEssentials.ReadManifest();
        AndroidSystem.LoadPermissions();
        var tokenFile = Path.Combine(DeviceState.Folder, "firebase_token.txt");
        // The token is made up here once for each device folder and kept in firebase_token.txt, so
        // a relaunched device keeps it and it changes only through the token command; with
        // Firebase, tokens are issued by its servers.
        if (!File.Exists(tokenFile)) File.WriteAllText(tokenFile, "fcm-" + Guid.NewGuid().ToString("N"));
        DeviceState.FirebaseToken = File.ReadAllText(tokenFile).Trim();
    }

    static Looper? Main => AndroidSystem.MainLooper;
    static Activity? RunningActivity => AndroidSystem.Activity is { IsFinishing: false } activity ? activity : null;
    static Android.Webkit.WebView? Page => RunningActivity == null ? null : AndroidSystem.WebViews.FirstOrDefault();

    /// <summary>Runs one command of the device (launch, open, tap, call, back, pause, resume, network, push, token, permission, result, upload, download, share-target, scan, keyboard, size, screen, wait, geolocation, location).</summary>
    public void Execute(string commandLine)
    {
        var args = Tokenize(commandLine);
        if (args.Count == 0) return;
        DeviceState.Log("> " + commandLine.Trim());
        try { Run(args[0], args.Skip(1).ToArray(), commandLine.Trim()[args[0].Length..].Trim()); }
        catch (Exception e) { DeviceState.Log($"command failed: {e.GetType().Name}: {e.Message}"); }
        WaitIdle();
    }

    static void WaitIdle()
    {
        var deadline = Environment.TickCount64 + (long)_maxWait.TotalMilliseconds;
        for (var i = 0; i < 2; i++)
        {
            _bridgeThread.WaitIdle(_settle, deadline);
            Main?.WaitIdle(_settle, deadline);
        }
    }

    void Run(string command, string[] args, string rest)
    {
        switch (command)
        {
            case "launch": Launch(args.FirstOrDefault()); break;
            case "open": Open(args[0]); break;
            case "tap": var tapped = RequirePage(); OnMain(() => tapped.Tap(args[0])); break;
            case "call": RequirePage().CallBridge(_bridgeThread, "NativeBridge", args[0], args.Skip(1).ToArray()); break;
            case "back": var shown = RequireActivity(); OnMain(shown.OnBackPressed); break;
            case "pause": RequireActivity(); OnMain(Pause); break;
            case "resume": RequireActivity(); OnMain(Resume); break;
            case "network":
                DeviceState.NetworkOn = args[0] == "on";
                DeviceState.Log($"network: {(DeviceState.NetworkOn ? "on" : "off")}");
                Main?.Post(() => DeviceConnectivity.Instance?.RaiseChanged());
                break;
            case "push": Push(rest); break;
            case "token":
                DeviceState.FirebaseToken = args[0];
                File.WriteAllText(Path.Combine(DeviceState.Folder, "firebase_token.txt"), args[0]);
                ToServices(s => s.Actions.Contains(MessagingEvent), s => s.OnNewToken(args[0]));
                break;
            case "permission": AndroidSystem.AnswerPermissions(int.Parse(args[0]), args[1] == "grant"); break;
            case "result": AndroidSystem.AnswerActivity(int.Parse(args[0]), args[1] == "ok" ? Result.Ok : Result.Canceled, args.Skip(2).ToArray()); break;
            case "upload":
                var types = args.Length > 0 ? args[0].Split(',', StringSplitOptions.TrimEntries) : [""];
                var chooserPage = RequirePage();
                OnMain(() => chooserPage.ShowFileChooser(types, args.Contains("multiple")));
                break;
            case "download": var downloading = RequirePage(); OnMain(() => downloading.StartDownload(args[0], args.ElementAtOrDefault(1), args.ElementAtOrDefault(2))); break;
            case "share-target": ShareTarget(args.FirstOrDefault() ?? "com.facebook.katana"); break;
            case "scan": Task.Run(() => DeviceState.ShowToCamera(args[0], string.Join(' ', args.Skip(1)))).Wait(); break;
            case "keyboard":
                DeviceState.KeyboardInset = args[0] == "hide" ? 0 : int.Parse(args[0]);
                DeviceState.Log(DeviceState.KeyboardInset == 0 ? "keyboard: hidden" : $"keyboard: {DeviceState.KeyboardInset}");
                OnMain(DispatchInsets);
                break;
            case "size":
                (DeviceState.ScreenWidth, DeviceState.ScreenHeight) = (double.Parse(args[0]), double.Parse(args[1]));
                OnMain(Layout);
                break;
            case "screen":
                if (RunningActivity == null || !DeviceState.IsForeground) DeviceState.Log("screen: home screen (the app is not shown)");
                else OnMain(() => DeviceState.Log(Screen.Describe()));
                break;
            case "press": RequireActivity(); OnMain(() => Screen.Press(rest)); break;
            case "wait": Thread.Sleep(int.Parse(args[0])); break;
            case "geolocation": var asking = RequirePage(); OnMain(() => asking.AskGeolocation(args.FirstOrDefault() ?? asking.Url ?? "")); break;
            case "location":
                DeviceState.LocationEnabled = args[0] == "on";
                DeviceState.Log($"location: {(DeviceState.LocationEnabled ? "on" : "off")}");
                break;
            default: DeviceState.Log($"unknown command: {command}"); break;
        }
    }

    static void OnMain(Action action)
    {
        if (Main == null) { DeviceState.Log("the app is not running"); return; }
        Main.Post(action);
    }

    static Android.Webkit.WebView RequirePage() => Page ?? throw new InvalidOperationException("no web view is shown");
    static Activity RequireActivity() => RunningActivity ?? throw new InvalidOperationException("no activity is shown");

    /// <summary>The launcher (or a link) starts the app: its process if needed, then its main activity, created, started and resumed; then the first layout.</summary>
    static void Launch(string? url)
    {
        var intent = url == null
            ? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)
            : new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddCategory(Intent.CategoryBrowsable);
        intent.AddFlags(ActivityFlags.NewTask);
        if (RunningActivity is { } running)
        {
            Main!.Run(() =>
            {
                if (!DeviceState.IsForeground) { running.PerformRestart(); running.PerformStart(); }
                if (url != null) running.PerformNewIntent(intent);
                if (!DeviceState.IsForeground) { DeviceState.IsForeground = true; running.PerformResume(); }
            });
            return;
        }
        if (Main == null || AndroidSystem.Activity != null) AndroidSystem.StartProcess();
        var type = AndroidSystem.LauncherActivityType ?? throw new InvalidOperationException("the app has no main launcher activity");
        intent.Component = new ComponentName(DeviceState.PackageName, type.FullName!);
        Main!.Run(() =>
        {
            var activity = (Activity)Activator.CreateInstance(type)!;
            activity.Intent = intent;
            AndroidSystem.Activity = activity;
            (DeviceState.StatusBarColor, DeviceState.LightStatusBarIcons, DeviceState.KeyboardInset) = (null, null, 0);
            DeviceState.Log($"activity created: {type.FullName} {intent}");
            activity.PerformCreate(null!);
            activity.PerformStart();
            DeviceState.IsForeground = true;
            activity.PerformResume();
        });
        Main.Post(Layout);
    }

    /// <summary>A link to the app: a running activity gets it as a new intent (brought to the front); otherwise the app starts with it.</summary>
    static void Open(string url) => Launch(url);

    static void Pause()
    {
        if (RunningActivity is not { } activity) return;
        if (!DeviceState.IsForeground) return;
        DeviceState.IsForeground = false;
        activity.PerformPause();
        activity.PerformStop();
        DeviceState.Log("app in background");
    }

    static void Resume()
    {
        if (RunningActivity is not { } activity) return;
        if (DeviceState.IsForeground) return;
        activity.PerformRestart();
        activity.PerformStart();
        DeviceState.IsForeground = true;
        activity.PerformResume();
        DeviceState.Log("app in foreground");
    }

    /// <summary>The window is laid out at the screen's size (the page's size is allocated), then the window's insets go to the listeners.</summary>
    static void Layout()
    {
        if (AndroidSystem.Window is Controls.Window { Page: { } page } window)
            foreach (IView view in new[] { page }.Concat(window.Navigation.ModalStack))
            {
                view.Measure(DeviceState.ScreenWidth, DeviceState.ScreenHeight);
                view.Arrange(new Microsoft.Maui.Graphics.Rect(0, 0, DeviceState.ScreenWidth, DeviceState.ScreenHeight));
            }
        DeviceState.Log($"screen size: {DeviceState.ScreenWidth}x{DeviceState.ScreenHeight}");
        DispatchInsets();
    }

    static void DispatchInsets()
    {
        foreach (var (view, listener) in AndroidSystem.InsetsListeners.ToList())
            listener.OnApplyWindowInsets(view, AndroidX.Core.View.WindowInsetsCompat.Current);
    }

    /// <summary>A Firebase message: the app's messaging services get it on a background thread (the app's process starts for it if needed).</summary>
    void Push(string json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        var data = root.TryGetProperty("data", out var d) ? d.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()! : p.Value.GetRawText()) : [];
        string? Notification(string name) => root.TryGetProperty("notification", out var n) && n.TryGetProperty(name, out var v) ? v.GetString() : null;
        // A message without a messageId gets "0:" followed by the current UTC ticks, whereas with
        // Firebase the message id comes from its servers.
        var id = root.TryGetProperty("messageId", out var m) ? m.GetString()! : $"0:{DateTime.UtcNow.Ticks}";
        var message = new Firebase.Messaging.RemoteMessage(id, data, Notification("title"), Notification("body"));
        ToServices(s => s.Actions.Contains(MessagingEvent), s => s.OnMessageReceived(message));
    }

    /// <summary>Creates the app's [Service] classes whose intent filter matches (as Android does for Firebase's intents) and calls them on a background thread.</summary>
    static void ToServices(Func<(Type Type, string[] Actions), bool> matches, Action<Firebase.Messaging.FirebaseMessagingService> call)
    {
        var services = AndroidSystem.AppAssembly!.GetTypes()
            .Where(t => t.GetCustomAttribute<ServiceAttribute>() != null && typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t))
            .Select(t => (Type: t, Actions: t.GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions).ToArray()))
            .Where(matches).ToList();
        if (services.Count == 0) { DeviceState.Log("no service of the app takes it"); return; }
        if (Main == null) AndroidSystem.StartProcess();
        var looper = Main!;
        foreach (var (type, _) in services)
        {
            looper.BeginOperation();
            Task.Run(() =>
            {
                try
                {
                    DeviceState.Log($"service: {type.FullName}");
                    var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type)!;
                    service.OnCreate();
                    call(service);
                }
                catch (Exception e) { DeviceState.Log($"FATAL EXCEPTION in {type.Name}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}"); }
                finally { looper.EndOperation(); }
            });
        }
    }

    /// <summary>The user picks a target in the last chooser: the target app gets the intent; the chooser's IntentSender is sent with the chosen component.</summary>
    static void ShareTarget(string package)
    {
        if (AndroidSystem.LastChooser is not { } chooser) { DeviceState.Log("no chooser is shown"); return; }
        var target = chooser.GetParcelableExtra<Intent>(Intent.ExtraIntent);
        // The chosen component is always the given package plus ".ShareActivity", whereas on
        // Android it names the activity the user actually picked. The target intent is only logged
        // and no activity is started with it, unlike Android, which starts the chosen app with
        // that intent.
        var component = new ComponentName(package, package + ".ShareActivity");
        DeviceState.Log($"share target: {component.FlattenToShortString()} gets {target}");
        chooser.GetParcelableExtra<IntentSender>(Intent.ExtraChosenComponentIntentSender)?.PendingIntent.Send(new Intent().PutExtra(Intent.ExtraChosenComponent, component));
    }

    /// <summary>Words, or 'quoted text' as one word.</summary>
    static List<string> Tokenize(string line)
    {
        var tokens = new List<string>();
        for (var i = 0; i < line.Length;)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            var quoted = line[i] == '\'';
            var end = quoted ? line.IndexOf('\'', i + 1) : line.IndexOfAny([' ', '\t'], i);
            if (end < 0) end = line.Length;
            tokens.Add(quoted ? line[(i + 1)..end] : line[i..end]);
            i = end + 1;
        }
        return tokens;
    }
}

/// <summary>What the screen shows: the visible views of the window's page and modal pages, and the status bar.</summary>
internal static class Screen
{
    public static string Describe()
    {
        var parts = new List<string> { $"status bar {DeviceState.StatusBarColor ?? "default"}{(DeviceState.LightStatusBarIcons is { } light ? light ? " (dark icons)" : " (light icons)" : "")}" };
        if (AndroidSystem.Window is Controls.Window { Page: { } page } window)
            foreach (var shown in new[] { page }.Concat(window.Navigation.ModalStack))
                parts.Add((shown == page ? "page " : "modal ") + shown.GetType().Name + ": " + string.Join(", ", Visible(shown)));
        else parts.Add("no window");
        return "screen: " + string.Join(" | ", parts);
    }

    /// <summary>The user presses the visible button with that text on the page in front.</summary>
    public static void Press(string text)
    {
        var front = AndroidSystem.Window is Controls.Window { Page: { } page } window ? window.Navigation.ModalStack.LastOrDefault() ?? page : null;
        var button = front == null ? null : Shown(front).OfType<Controls.Button>().FirstOrDefault(b => b.Text == text);
        if (button == null) DeviceState.Log($"no button \"{text}\" is shown");
        else button.SendClicked();
    }

    static IEnumerable<Controls.Element> Shown(Controls.Element element) =>
        element is Controls.VisualElement { IsVisible: false } ? [] :
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Controls.Element>().SelectMany(Shown).Prepend(element);

    /// <summary>The visible views under the element; those moved from their place (translation, with their parents') say by how much.</summary>
    static IEnumerable<string> Visible(Controls.Element element, double moveX = 0, double moveY = 0)
    {
        if (element is Controls.VisualElement { IsVisible: false }) yield break;
        if (element is Controls.VisualElement visual) (moveX, moveY) = (moveX + visual.TranslationX, moveY + visual.TranslationY);
        var shown = element switch
        {
            Controls.Image image => $"image {(image.Source as Controls.FileImageSource)?.File ?? image.Source?.ToString()}",
            Controls.ActivityIndicator { IsRunning: true } => "spinner",
            Controls.Label { Text: { Length: > 0 } text } => $"label \"{text}\"",
            Controls.Button button => $"button \"{button.Text}\"",
            Controls.WebView web => $"web view {(web.Source as Controls.UrlWebViewSource)?.Url} margin {web.Margin.Left},{web.Margin.Top},{web.Margin.Right},{web.Margin.Bottom}",
            Controls.Layout or Controls.Page or Controls.ContentView or Controls.ActivityIndicator or Controls.Label => null,
            Controls.View view => view.GetType().Name,
            _ => null,
        };
        if (shown != null) yield return moveX == 0 && moveY == 0 ? shown : $"{shown} moved {moveX},{moveY}";
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Controls.Element>())
            foreach (var line in Visible(child, moveX, moveY)) yield return line;
    }
}
