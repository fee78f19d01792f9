/*
 * Runs the app's main Android activity and passes the system's lifecycle calls into the app's
 * services. OnCreate resolves the services from the app's provider. A URL carried by the launching
 * or a later intent becomes AppOpenedFromUrl. Resume and pause are reported, and activity results
 * and permission answers go to the native web event service. A status bar colour change raised by
 * the app recolours the bar.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;

namespace Gartetro.Native;

/// <summary>
/// SingleTop delivers a link that arrives while this activity is on top through OnNewIntent,
/// instead of creating a second activity.
/// </summary>
[Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
public class MainActivity : MauiAppCompatActivity
{
    private IApplicationEventService _applicationEventService = null!;
    private INativeWebEventService _nativeWebEventService = null!;
    private IAppVisualsService _appVisualsService = null!;
    private AppConfiguration _appConfiguration = null!;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // The provider comes from IPlatformApplication.Current, so MainApplication must already
        // have built the MAUI app when this runs.
        var services = ServicesUtility.GetServiceProvider()!;
        _applicationEventService = services.GetRequiredService<IApplicationEventService>();
        _nativeWebEventService = services.GetRequiredService<INativeWebEventService>();
        _appVisualsService = services.GetRequiredService<IAppVisualsService>();
        _appConfiguration = services.GetRequiredService<AppConfiguration>();

        // A link that launched the app is known before the web view starts, so it is the first page.
        HandleIntent(Intent, isStartup: true);

        base.OnCreate(savedInstanceState);

        services.GetRequiredService<ILocalNotificationService>().InitLocalNotificationChannel();
        _appVisualsService.SetStatusBarStyleToDefault();
        _applicationEventService.OnStatusBarColorChange += OnStatusBarColorChange;
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        // An intent that reaches the running activity is reported as a non-startup open.
        HandleIntent(intent, isStartup: false);
    }

    protected override void OnResume()
    {
        base.OnResume();
        _applicationEventService.AppHasResumed();
    }

    protected override void OnPause()
    {
        base.OnPause();
        _applicationEventService.AppHasPaused();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        // Passed on only after the base class has handled the result.
        _nativeWebEventService.ActivityResult(requestCode, resultCode, data);
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        _nativeWebEventService.RequestPermissionsResult(requestCode, permissions, grantResults);
    }

    private void HandleIntent(Intent? intent, bool isStartup)
    {
        // Only an absolute URI in the intent's data counts; an intent with no data or a relative
        // one raises nothing.
        if (Uri.TryCreate(intent?.DataString, UriKind.Absolute, out var uri))
        {
            _applicationEventService.AppOpenedFromUrl(uri, isStartup);
        }
    }

    private void OnStatusBarColorChange(object? sender, StatusBarColorsModel model)
    {
        // A null or unparsable background falls back to the configured status bar colour.
        var color = ColorUtility.GetColorFromHex(model.Background, _appConfiguration.StatusBarBackgroundColor);
        // The window change is posted to the main thread, since Android views may only be changed
        // on the UI thread.
        MainThread.BeginInvokeOnMainThread(() => _appVisualsService.SetStatusBarStyle(color));
    }
}
