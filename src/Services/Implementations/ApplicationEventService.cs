/*
 * Acts as the hub between platform callbacks and the app's UI and web view: platform code calls
 * methods such as AppHasPaused, PushMessageRecieved or AppOpenedFromUrl, which update the public
 * state flags and raise the matching events for subscribers. Push tokens and push messages are
 * first put into a DataQueues instance and removed only after their event has been raised, so
 * items that arrive before the app is ready are kept and replayed when UserIsReady is called. A
 * startup deep link is held in StartupUri until GetStartupUri hands it out once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Gartetro.Native.Core;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public sealed class ApplicationEventService : IApplicationEventService
{
    private readonly ILogger<ApplicationLog> _logger;
    private readonly IWebViewNavigationService _webViewNavigationUtility;
    private readonly ILocalNotificationService _localNotificationService;
    private readonly IUserService _userService;

    /// <summary>
    /// Holds push messages and tokens not yet delivered to subscribers; entries are removed in
    /// InvokePushMessageRecieved and InvokePushTokenRefreshed.
    /// </summary>
    private DataQueues DataQueue { get; }

    /// <summary>
    /// Set only by AppOpenedFromUrl with isStartup true, and cleared by GetStartupUri after it has
    /// been read once.
    /// </summary>
    private Uri? StartupUri { get; set; }

    // Public state
    public bool IsAppReady { get; private set; }
    public bool IsUserReady { get; private set; }
    public bool IsAppInBackground { get; private set; }
    public bool IsLocationProvider { get; private set; }


    public ApplicationEventService(ILogger<ApplicationLog> logger
        , IWebViewNavigationService webViewNavigationUtility
        , ILocalNotificationService localNotificationService
        , IUserService userService
        )
    {
        DataQueue = new DataQueues();
        StartupUri = null;

        _logger = logger;
        _webViewNavigationUtility = webViewNavigationUtility;
        _localNotificationService = localNotificationService;
        _userService = userService;
    }

    public event EventHandler<string>? OnPushTokenRefreshed;
    public event EventHandler<PushNotificationMessageModel>? OnPushMessageRecieved;
    public event EventHandler<Exception>? OnErrorHappend;
    public event EventHandler<Uri>? OnAppOpenedFromUrl;
    public event EventHandler<object>? OnWebViewReady;
    public event EventHandler? OnCheckWebViewVisable;
    public event EventHandler? OnAppResume;
    public event EventHandler? OnAppPause;
    public event EventHandler? OnReadyForWebClientConfiguration;
    public event EventHandler? OnAppReady;
    public event EventHandler? OnReloadWebView;
    public event EventHandler<ApplicationWebviewToggle>? OnWebviewToggle;
    public event EventHandler<StatusBarColorsModel>? OnStatusBarColorChange;
    public event EventHandler<AppScreenOrientation>? OnChangeAllowedOrientation;
    public event EventHandler<LocationChangedModel>? OnLocationProviderChanged;

    /// <summary>
    /// The first call after a startup link was stored returns that link instead of the given source
    /// and clears it, so later calls, such as a reload, get webViewSource back; the Uri is
    /// converted to a WebViewSource implicitly.
    /// </summary>
    public WebViewSource GetStartupUri(WebViewSource webViewSource)
    {
        if (StartupUri != null)
        {
            var startupUri = new Uri(StartupUri.AbsoluteUri);
            StartupUri = null;
            return startupUri;
        }

        return webViewSource;
    }

    public void WebViewIsReady(object webviewReference)
    {
        OnWebViewReady?.Invoke(this, webviewReference);
    }

    public void CheckWebViewVisable()
    {
        OnCheckWebViewVisable?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Resets both flags without raising an event; while IsAppReady is false, incoming push
    /// messages and tokens stay queued instead of being raised.
    /// </summary>
    public void AppIsNotReady()
    {
        IsAppReady = false;
        IsUserReady = false;
    }

    /// <summary>
    /// Raises OnAppReady but does not replay queued pushes; that replay happens in UserIsReady.
    /// </summary>
    public void AppIsReady()
    {
        IsAppReady = true;
        OnAppReady?.Invoke(this, EventArgs.Empty);
    }

    public void ReadyForWebClientConfiguration()
    {
        IsReadyForWebClientConfiguration = true;
        OnReadyForWebClientConfiguration?.Invoke(this, EventArgs.Empty);
    }

    public bool IsReadyForWebClientConfiguration { get; private set; }

    /// <summary>
    /// Passing false only clears IsUserReady; passing true also replays every queued push message
    /// and then every queued push token, whether or not IsAppReady is set.
    /// </summary>
    public void UserIsReady(bool isReady = true)
    {
        IsUserReady = isReady;

        if (isReady)
        {
            try
            {
                // Iterates a copy because each InvokePushMessageRecieved call removes its message
                // from DataQueue while the loop runs.
                var pushMessageQueue = new List<PushNotificationMessageModel>(DataQueue.PushMessageQueue);

                if (pushMessageQueue.Count > 0)
                {
                    pushMessageQueue.ForEach(x =>
                    {
                        InvokePushMessageRecieved(x);
                    });
                }
            }
            catch
            {
            }

            // Runs in its own try block, so a failure while replaying messages does not stop token
            // replay; exceptions in either block are discarded.
            try
            {
                var pushTokenQueue = new List<string>(DataQueue.PushTokenQueue);

                if (pushTokenQueue.Count > 0)
                {
                    pushTokenQueue.ForEach(x =>
                    {
                        InvokePushTokenRefreshed(x);
                    });
                }
            }
            catch
            {
            }
        }
    }

    public void ErrorHappend(Exception ex, string logMessage)
    {
        _logger.LogError(ex, "{message}", logMessage);
        OnErrorHappend?.Invoke(this, ex);
    }

    public void AppHasResumed()
    {
        IsAppInBackground = false;
        OnAppResume?.Invoke(this, EventArgs.Empty);
    }

    public void AppHasPaused()
    {
        IsAppInBackground = true;
        OnAppPause?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tokens are ignored entirely when the user has push notifications turned off; otherwise they
    /// are queued and, if the app is ready, raised and removed at once.
    /// </summary>
    public void PushTokenRefreshed(string token)
    {
        if (_userService.ShowPushNotifications)
        {
            DataQueue.AddPushToken(token);

            if (IsAppReady)
            {
                InvokePushTokenRefreshed(token);
            }
        }
    }

    public void PushMessageRecieved(PushNotificationMessageModel message)
    {
        // The badge count is applied before the message is queued, whether or not the app is
        // ready.
        if (message.Badge != null)
        {
            _localNotificationService.SetBadge(message.Badge.Value);
        }

        DataQueue.AddPushMessage(message);

        if (IsAppReady)
        {
            InvokePushMessageRecieved(message);
        }
    }

    /// <summary>
    /// URIs outside the Gartetro app domain return false and raise nothing; startup links are also
    /// stored for GetStartupUri, and OnAppOpenedFromUrl is raised in both cases.
    /// </summary>
    public bool AppOpenedFromUrl(Uri uri, bool isStartup = false)
    {
        if (_webViewNavigationUtility.IsGartetroAppDomain(uri))
        {
            if (isStartup)
            {
                StartupUri = uri;
            }

            OnAppOpenedFromUrl?.Invoke(this, uri);
            return true;
        }

        return false;
    }

    public void ReloadWebView()
    {
        OnReloadWebView?.Invoke(this, EventArgs.Empty);
    }

    public void ChangeStatusBarColor(StatusBarColorsModel model)
    {
        OnStatusBarColorChange!.Invoke(this, model);
    }

    public void ToggleWebview(bool enable, string? message, bool showLoader)
    {
        OnWebviewToggle?.Invoke(this, new ApplicationWebviewToggle()
        {
            Enable = enable,
            Message = message,
            ShowLoader = showLoader
        });
    }

    public void ChangeAllowedScreenOrientation(AppScreenOrientation allowedOrientation)
    {
        OnChangeAllowedOrientation?.Invoke(this, allowedOrientation);
    }

    /// <summary>
    /// The message is removed only after the subscribers have run, so a message whose handler
    /// throws stays queued.
    /// </summary>
    private void InvokePushMessageRecieved(PushNotificationMessageModel message)
    {
        OnPushMessageRecieved?.Invoke(this, message);
        DataQueue.RemovePushMessage(message);
    }

    private void InvokePushTokenRefreshed(string token)
    {
        OnPushTokenRefreshed?.Invoke(this, token);
        DataQueue.RemovePushToken(token);
    }

    public void LocationProviderChanged(LocationChangedModel locationChangedModel)
    {
        // IsLocationProvider mirrors the GPS flag of the most recent change.
        IsLocationProvider = locationChangedModel.IsGpsEnabled;
        OnLocationProviderChanged?.Invoke(this, locationChangedModel);
    }
}
