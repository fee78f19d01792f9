/*
 * Application-wide event hub: readiness and background flags, and events paired by name with many
 * of its methods, such as PushTokenRefreshed with OnPushTokenRefreshed and ErrorHappend with
 * OnErrorHappend. AppIsNotReady, GetStartupUri and UserIsReady have no event of matching name.
 */
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.Services.Implementations;

namespace Gartetro.Native.Services.Interfaces;

public interface IApplicationEventService
{
    bool IsAppInBackground { get; }
    bool IsAppReady { get; }
    bool IsLocationProvider { get; }
    bool IsReadyForWebClientConfiguration { get; }
    bool IsUserReady { get; }

    event EventHandler<Uri>? OnAppOpenedFromUrl;
    event EventHandler? OnAppPause;
    event EventHandler? OnAppReady;
    event EventHandler? OnCheckWebViewVisable;
    event EventHandler? OnAppResume;
    event EventHandler<AppScreenOrientation>? OnChangeAllowedOrientation;
    event EventHandler<Exception>? OnErrorHappend;
    event EventHandler<LocationChangedModel>? OnLocationProviderChanged;
    event EventHandler<PushNotificationMessageModel>? OnPushMessageRecieved;
    event EventHandler<string>? OnPushTokenRefreshed;
    event EventHandler? OnReadyForWebClientConfiguration;
    event EventHandler? OnReloadWebView;
    event EventHandler<StatusBarColorsModel>? OnStatusBarColorChange;
    /// <summary>
    /// The web view reference is untyped, matching WebViewIsReady(object).
    /// </summary>
    event EventHandler<object>? OnWebViewReady;
    /// <summary>
    /// The toggle event carries an ApplicationWebviewToggle, while ToggleWebview takes enable,
    /// message and showLoader separately.
    /// </summary>
    event EventHandler<ApplicationWebviewToggle>? OnWebviewToggle;

    void AppHasPaused();
    void AppHasResumed();
    void AppIsNotReady();
    void AppIsReady();

    /// <summary>
    /// Returns a bool, and isStartup marks a URL received during startup.
    /// </summary>
    bool AppOpenedFromUrl(Uri uri, bool isStartup = false);
    void ChangeAllowedScreenOrientation(AppScreenOrientation allowedOrientation);
    void ChangeStatusBarColor(StatusBarColorsModel model);
    /// <summary>
    /// Takes a log message too, but the error event carries only the exception.
    /// </summary>
    void ErrorHappend(Exception ex, string logMessage);
    /// <summary>
    /// Takes and returns a WebViewSource, so a caller can pass its current source and get the one
    /// to start with.
    /// </summary>
    WebViewSource GetStartupUri(WebViewSource webViewSource);
    void LocationProviderChanged(LocationChangedModel locationChangedModel);
    void PushMessageRecieved(PushNotificationMessageModel message);
    void PushTokenRefreshed(string token);
    void ReadyForWebClientConfiguration();
    void ReloadWebView();
    void ToggleWebview(bool enable, string message, bool showLoader);
    void UserIsReady(bool isReady = true);
    void WebViewIsReady(object webviewReference);
    void CheckWebViewVisable();
}
