using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using StandIn;
using Device = StandIn.Device;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gartetro.Native.Tests;

/// <summary>
/// The app on the stand-in device, as the device program starts it, with test settings whose
/// pages the PageServer serves through the device's proxy.
/// </summary>
public sealed class TestDevice : IDisposable
{
    public const string AppUrl = "http://demo.gartetroapp.example/";
    public const string AppPage = "<html><body>app</body></html>";

    private readonly ConcurrentQueue<string> _log = new();
    private readonly Device _device;

    public TestDevice(string? folder = null, bool multibranded = false)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("gartetro-test-").FullName;
        var packageFiles = Directory.CreateTempSubdirectory("gartetro-package-").FullName;
        foreach (var packageFile in new[] { "AndroidManifest.xml", "colors.xml" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, packageFile), Path.Combine(packageFiles, packageFile));
        }

        File.WriteAllText(Path.Combine(packageFiles, "appsettings.json"), $$"""
            { "AppConfiguration": {
                "BaseUri": "{{(multibranded ? "http://app.gartetroapp.example/" : AppUrl)}}",
                "CurrentAppUri": "{{(multibranded ? "http://app.gartetroapp.example/" : AppUrl)}}",
                "LoginUri": "http://login.gartetroapp.example/",
                "IsMultibrandedApp": {{(multibranded ? "true" : "false")}},
                "LaunchBackgroundColor": "#FFFFFF", "LaunchContentColor": "#1B1B1B", "StatusBarBackgroundColor": "#FFFFFF",
                "PushSettings": { "ProviderReference": "sender-1", "PushProviderType": "Firebase" } } }
            """);
        Server.Pages[AppUrl] = new(200, AppPage);
        DeviceState.Logged += _log.Enqueue;
        _device = new Device(typeof(MainActivity).Assembly, Folder, packageFiles);
    }

    public static PageServer Server => PageServer.Instance;

    public string Folder { get; }

    public IEnumerable<string> Log => _log;

    /// <summary>Runs the device's commands, each to its end.</summary>
    public TestDevice Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            _device.Execute(command);
        }

        return this;
    }

    /// <summary>Launches the app and lets the app page say it is ready.</summary>
    public TestDevice LaunchReady() => Run("launch", "call basic_appIsReady {}", "wait 100");

    /// <summary>The log lines since the last call, so a test sees what one step did.</summary>
    public string Take()
    {
        var lines = new List<string>();
        while (_log.TryDequeue(out var line))
        {
            lines.Add(line);
        }

        return string.Join('\n', lines);
    }

    /// <summary>The log lines since the last call, once one of them has the text (work that the app runs on its own takes a while).</summary>
    public string TakeUntil(string text)
    {
        var lines = Take();
        for (var waited = 0; !lines.Contains(text) && waited < 5000; waited += 100)
        {
            Run("wait 100");
            lines += "\n" + Take();
        }

        return lines;
    }

    /// <summary>What the screen shows now.</summary>
    public string Screen()
    {
        Take();
        Run("screen");
        return Take();
    }

    public T Service<T>() where T : notnull => IPlatformApplication.Current!.Services.GetRequiredService<T>();

    public void Dispose() => DeviceState.Logged -= _log.Enqueue;
}
