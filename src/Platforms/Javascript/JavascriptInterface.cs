/*
 * Bridges a web page in an Android WebView with native services: methods marked with both the
 * WebView JavascriptInterface and Export attributes are callable from script, and most take or
 * return JSON strings made with JsonModel and ToJson. In the other direction, the constructor
 * subscribes to the application and web event services so that push tokens, received push
 * messages, app resume and pause, and completed shares are sent into the page through
 * _nativeWebEventService under dotted names such as "push.newPushToken". Biometric, push, scanner
 * and sharing work is delegated to injected services. Asynchronous service calls are blocked on
 * with GetAwaiter().GetResult() because the bridge methods return synchronously. Scanner and
 * Facebook share outcomes come back later as calls to "scanner.scanBarcode" and
 * "sharing.shareOnFacebook" rather than as return values, and every exported method first logs its
 * name at debug level.
 */
using System.Reflection;
using Android.Webkit;
using Java.Lang.Annotation;
using Gartetro.Native.Core;
using Gartetro.Native.Enums;
using Gartetro.Native.Extensions;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Biometric;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Platforms.Android.Notifications;
using Gartetro.Native.Platforms.Biometric;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Services;
using Gartetro.Native.Services.Implementations;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using OperatingSystem = System.OperatingSystem;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace Gartetro.Native.Platforms.Javascript;

/// <summary>
/// Native App to Javascript methods
/// All methods in this class need to be called from i.e. html as {namespace_methodname} e.g. basic_appIsReady.
/// The min API is API 24 - Android 7
/// </summary>
public class JavascriptInterface : Java.Lang.Object, IJavascriptInterface, IGartetroJavascriptInterface
{
    private readonly IApplicationEventService _applicationEventService;
    private readonly AppConfiguration _appConfiguration;
    private readonly IPermissionService _permissionService;
    private readonly IZXingScannerService _ZXingScannerService;
    private readonly IBiometricAuthenticationService _biometricAuthenticationService;
    /// <summary>
    /// Used only to check whether the web view is visible before Biometric_GetPin shows a prompt.
    /// </summary>
    private readonly GartetroViewViewModel _gartetroViewViewModel;
    private readonly ILogger<ApplicationLog> _logger;
    private readonly IAppService _appService;
    private readonly IFcmService _fcmService;
    /// <summary>
    /// The single channel for every native-to-page callback in this class, both from event handlers
    /// and from scanner and share outcomes.
    /// </summary>
    private readonly INativeWebEventService _nativeWebEventService;
    private readonly IGartetroSharingService _gartetroSharingService;
    private readonly IUserService _userService;
    private readonly ILocalNotificationService _localNotificationService;

    /// <summary>
    /// Request code passed with the post-notifications permission request in User_IsLoggedIn.
    /// </summary>
    protected static readonly int REQUEST_PERMISSIONS_POST_NOTIFICATION = 14216;

    /// <summary>
    /// These mirror the result values of Android's BiometricManager and are compared with the code
    /// returned by GetBiometricAvailabilityCode in ValidateBiometricAvailability.
    /// </summary>
    private const int BiometricSuccess = 0;
    private const int BiometricErrorHwUnavailable = 1;
    private const int BiometricErrorNoneEnrolled = 11;
    private const int BiometricErrorNoHardware = 12;
    private const int BiometricErrorSecurityUpdateRequired = 15;

    /// <summary>
    /// Create a new Javascript interface
    /// </summary>
    /// <param name="appConfiguration">Configuration</param>
    /// <param name="applicationEventService"></param>
    /// <param name="permissionService"></param>
    /// <param name="zXingScannerService"></param>
    /// <param name="logger"></param>
    /// <param name="appService"></param>
    /// <param name="fcmService"></param>
    /// <param name="nativeWebEventService"></param>
    /// <param name="gartetroSharingService"></param>
    /// <param name="userService"></param>
    /// <param name="localNotificationService"></param>
    public JavascriptInterface(IApplicationEventService applicationEventService,
        AppConfiguration appConfiguration,
        IPermissionService permissionService,
        IZXingScannerService zXingScannerService,
        IBiometricAuthenticationService biometricAuthenticationService,
        GartetroViewViewModel gartetroViewViewModel,
        ILogger<ApplicationLog> logger,
        IAppService appService,
        IFcmService fcmService,
        INativeWebEventService nativeWebEventService,
        IGartetroSharingService gartetroSharingService,
        IUserService userService,
        ILocalNotificationService localNotificationService
    )
    {
        // Connect native events to the handlers below, each of which forwards its data to the page
        // through _nativeWebEventService.
        applicationEventService.OnPushTokenRefreshed += OnPushTokenRefreshed;
        applicationEventService.OnPushMessageRecieved += OnPushMessageRecieved;
        applicationEventService.OnReadyForWebClientConfiguration += OnReadyForWebClientConfiguration;
        applicationEventService.OnAppResume += OnAppResume;
        applicationEventService.OnAppPause += OnAppPause;
        // A completed share raised by the web event service is reported to the page as a success
        // of sharing.shareOnFacebook.
        nativeWebEventService.OnSocialShared += OnSocialShared;

        _gartetroViewViewModel = gartetroViewViewModel;
        _appConfiguration = appConfiguration;
        _applicationEventService = applicationEventService;
        _permissionService = permissionService;
        _ZXingScannerService = zXingScannerService;
        _biometricAuthenticationService = biometricAuthenticationService;
        _logger = logger;
        _appService = appService;
        _fcmService = fcmService;
        _nativeWebEventService = nativeWebEventService;
        _gartetroSharingService = gartetroSharingService;
        _userService = userService;
        _localNotificationService = localNotificationService;
    }

    /// <summary>
    /// Part of the Java annotation contract that IJavascriptInterface carries; it returns the Java
    /// class that wraps this type.
    /// </summary>
    public Java.Lang.Class AnnotationType()
    {
        return Java.Lang.Class.FromType(typeof(JavascriptInterface));
    }

    public void OnPushTokenRefreshed(object sender, string token)
    {
        // The payload combines the push settings from configuration with the app identifier,
        // device id, notification features and token type held by _appService, and the OS is fixed
        // to Android.
        var senderId = _appConfiguration.PushSettings.ProviderReference;
        var providerType = _appConfiguration.PushSettings.PushProviderType;
        var model = new PushTokenModel(token, senderId, providerType, _appService.GartetroAppInfo.AppIdentifier, _appService.GartetroAppInfo.DeviceId, _appService.GartetroAppInfo.NotificationFeatures, _appService.GartetroAppInfo.PushTokenType, NativeAppOS.Android);

        _nativeWebEventService.InvokeJavascriptMethodWithValue("push.newPushToken", model);
    }

    /// <summary>
    /// Push was received and app is active
    /// </summary>
    /// <param name="message"></param>
    /// <param name="sender"></param>
    public void OnPushMessageRecieved(object sender, PushNotificationMessageModel message)
    {
        // The message model is passed to the page unchanged, under the name "push.messageRecieved"
        // with that exact spelling, which the page handler must match.
        _nativeWebEventService.InvokeJavascriptMethodWithValue("push.messageRecieved", message);
    }

    /// <summary>
    /// Static helper typed to this class and ExportAttribute; Basic_GetAvailableMethods takes its
    /// list of methods from ListMethods.
    /// </summary>
    private static readonly JavascriptAttributes<JavascriptInterface, Java.Interop.ExportAttribute> _javascriptAttributes = new();

    private void OnReadyForWebClientConfiguration(object sender, EventArgs e)
    {
    }

    public void OnAppResume(object sender, EventArgs args)
    {
        // Resume sends an object that carries the UTC time, while pause sends only a formatted
        // string, so the page receives different shapes for the two events.
        var model = new AppResumeModel
        {
            Date = DateTimeOffset.UtcNow
        };
        _nativeWebEventService.InvokeJavascriptMethodWithValue("basic.onAppResume", model);
    }

    public void OnAppPause(object sender, EventArgs args)
    {
        var date = DateTimeOffset.UtcNow.ToUnifiedString();
        _nativeWebEventService.InvokeJavascriptMethodWithStringValue("basic.onAppPause", date);
    }

    /// <summary>
    /// Get available methods
    /// </summary>
    /// <remarks>Returns a list of method names.</remarks>
    /// <returns></returns>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("basic_getAvailableMethods")]
    public string Basic_GetAvailableMethods()
    {
        LogMethodExecution(nameof(Basic_GetAvailableMethods));

        var methods = new List<AvailableMethodsModel>();

        var methodInfos = _javascriptAttributes.ListMethods();
        
        foreach(var method in methodInfos)
        {
            var model = new AvailableMethodsModel();
            // Exported names must have the form namespace_method. For example, "basic_getAppInfo"
            // splits into "basic" and "getAppInfo". Any parts after a second underscore are
            // dropped, because only the first two are used.
            var methodNames = method.GetCustomAttribute<Java.Interop.ExportAttribute>().Name.Split('_');
            model.Method = new JavascriptMethodAttribute(methodNames[0], methodNames[1]);

            // Description and parameters are optional metadata. A failure reading either one
            // leaves that property at its default, and the method is still listed.
            try
            {
                model.Description = method.GetCustomAttribute<JavascriptDescriptionAttribute>();
            }
            catch (Exception ex)
            {
                //Ignore
            }

            try
            {
                model.Parameters = method.GetCustomAttributes<JavascriptParameterAttribute>().ToList();
            }
            catch (Exception ex)
            {
                //Ignore
            }
            
            methods.Add(model);
        }
        
        // The list is serialised to a JSON array string, which is what the page receives.
        return methods.ToJson();
    }

    /// <summary>
    /// Get app info
    /// </summary>
    /// <remarks>Returns apps file name, build and version</remarks>
    /// <returns>Json containing version, build and apps file name</returns>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("basic_getAppInfo")]
    public string Basic_GetAppInfo()
    {
        LogMethodExecution(nameof(Basic_GetAppInfo));

        // Returns the app info that _appService holds, serialised as it stands. The existing
        // remarks name file name, build and version.
        return _appService.GartetroAppInfo.ToJson();
    }

    /// <summary>
    /// App call this to make us ready to load config
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("basic_readyForWebClientConfiguration")]
    public void Basic_ReadyForWebClientConfiguration()
    {
        LogMethodExecution(nameof(Basic_ReadyForWebClientConfiguration));

        try
        {
            // Lets the event service raise OnReadyForWebClientConfiguration. Any exception is
            // logged here rather than thrown back to the page.
            _applicationEventService.ReadyForWebClientConfiguration();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Not ready for web client config");
        }
    }

    /// <summary>
    /// App calls this when it is ready, optionally with status bar colors.
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("basic_appIsReady")]
    [JavascriptParameter("statusBar", "statusBar object", false)]
    public void Basic_AppIsReady(string model)
    {
        LogMethodExecution(nameof(Basic_AppIsReady));

        try
        {
            // The model is optional: an empty string, or one without statusBar, skips the colour
            // change. A parse or colour failure is only logged. Either way AppIsReady below still
            // runs, so a bad status bar payload never suppresses the ready signal.
            if (!string.IsNullOrWhiteSpace(model))
            {
                var readyModel = JsonModel.FromJson<AppReadyModel>(model);
                if (readyModel?.StatusBar != null)
                {
                    _applicationEventService.ChangeStatusBarColor(readyModel.StatusBar);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "App is ready failed, most likely it mailed to set Status bar colors");
        }

        _applicationEventService.AppIsReady();
    }

    /// <summary>
    /// User clicked the reload button on our loading screen
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("basic_reload")]
    public void Basic_Reload()
    {
        LogMethodExecution(nameof(Basic_Reload));
        _applicationEventService.ReloadWebView();
    }

    /// <summary>
    /// User logged in
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("user_isLoggedIn")]
    [JavascriptParameter("allowPush", "boolean", true)]
    public void User_IsLoggedIn(bool allowPush)
    {
        LogMethodExecution(nameof(User_IsLoggedIn));

        // Order matters here. The login is recorded first, then Push_TogglePush stores the push
        // preference and, when push is allowed, registers and sends a token. An exception at any
        // step skips all the remaining steps, including the permission request.
        try
        {
            //Shared info about login and allow push notifications
            _userService.RegisterLogin(allowPush);

            //This is used to trigger some code if needed
            _applicationEventService.UserIsReady(true);

            //Toggle push notifications
            Push_TogglePush(allowPush);

            // POST_NOTIFICATIONS is a runtime permission only from API 33, so older versions skip
            // the request. It is asked for even when allowPush is false.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                //Ask for permission
                _permissionService.AskForPermission(Platform.CurrentActivity, global::Android.Manifest.Permission.PostNotifications, REQUEST_PERMISSIONS_POST_NOTIFICATION);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(User_IsLoggedIn));
        }
    }

    /// <summary>
    /// User logged out
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("user_isLoggedOut")]
    public void User_IsLoggedOut()
    {
        LogMethodExecution(nameof(User_IsLoggedOut));

        // Logout only records the logout and signals that no user is ready. It does not change the
        // push preference or the badge.
        try
        {
            //Shared info about log out
            _userService.RegisterLogOut();

            _applicationEventService.UserIsReady(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(User_IsLoggedOut));
        }
    }

    /// <summary>
    /// Get users login status
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("user_getLoginStatus")]
    public bool User_GetLoginStatus()
    {
        LogMethodExecution(nameof(User_GetLoginStatus));

        // Returned as a plain boolean rather than JSON, unlike the other getters.
        return _userService.IsLoggedIn;
    }

    /// <summary>
    /// Get biometric status
    /// <paramref name="jsonRequest">Request data as Json</paramref>
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("biometric_getStatus")]
    public string Biometric_GetStatus(string jsonRequest)
    {
        LogMethodExecution(nameof(Biometric_GetStatus));

        // Starts from a default model. If parsing the request throws, the outer catch logs the
        // error and this default is returned as JSON.
        var model = new BiometricStatusResultModel();

        try
        {
            // The request is parsed before availability is checked, so invalid JSON means the
            // availability code is never read.
            var requestModel = JsonModel.FromJson<BiometricRequestModel>(jsonRequest);

            try
            {
                // The raw availability code is mapped by ValidateBiometricAvailability. If this
                // throws, the response becomes Error with BiometricUnknownError and the exception
                // message.
                model = ValidateBiometricAvailability(_biometricAuthenticationService.GetBiometricAvailabilityCode());
            }
            catch (Exception ex)
            {
                model.Status = BiometricStatus.Error;
                model.ErrorCode = BiometricErrorCodes.BiometricUnknownError;
                model.ErrorMessage = ex.Message;
                _logger.LogError(ex, "Unknow Error on biometric check to se if bimetric is available.");
            }

            // Error and Unknown return early, so the stored-pin lookup runs only when the device
            // reported Available.
            if (model.Status is BiometricStatus.Error or BiometricStatus.Unknown)
            {
                return model.ToJson();
            }

            // When a pin is already saved for this user token, Available is upgraded to Stored.
            // For example, code 0 with a saved pin reports Stored, while code 0 without one stays
            // Available with type FINGERPRINT.
            if (model.Status == BiometricStatus.Available)
            {
                if (_biometricAuthenticationService.IsPinStoredAsync(requestModel.UserToken).GetAwaiter().GetResult())
                {
                    model.Status = BiometricStatus.Stored;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get bimetric status");
        }

        return model.ToJson();
    }

    /// <summary>
    /// Get biometric pin for user
    /// <paramref name="jsonRequest">Request data as Json</paramref>
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("biometric_getPin")]
    public string Biometric_GetPin(string jsonRequest)
    {
        LogMethodExecution(nameof(Biometric_GetPin));

        var model = new BiometricPinResultModel();

        // When the web view is not visible, the call is answered with Cancelled and no biometric
        // prompt is shown.
        if (!_gartetroViewViewModel.IsWebViewVisible())
        {
            model.Status = BiometricStatus.Cancelled;

            return model.ToJson();
        }

        try
        {
            var requestModel = JsonModel.FromJson<BiometricRequestModel>(jsonRequest);

            // The prompt result decides the path: only Success goes on to read the stored pin. Any
            // other status, together with its error code and message, is copied to the response as
            // is.
            var result = _biometricAuthenticationService.AuthenticateAsync(requestModel.UserToken, "Log on using biometrics").GetAwaiter().GetResult();

            if (result.Status == BiometricStatus.Success)
            {
                var pincode = _biometricAuthenticationService.GetAuthenticationAsync(requestModel.UserToken).GetAwaiter().GetResult();
                // A successful prompt with no saved pin is reported as Error with
                // BiometricNotAvailable, never as Success with an empty pin.
                if (!string.IsNullOrWhiteSpace(pincode))
                {
                    model.Status = BiometricStatus.Success;
                    model.PinCode = pincode;

                    return model.ToJson();
                }

                model.Status = BiometricStatus.Error;
                model.ErrorCode = BiometricErrorCodes.BiometricNotAvailable;
                model.ErrorMessage = "No biometric was available to load";

                return model.ToJson();
            }

            model.Status = result.Status;
            model.ErrorCode = result.ErrorCode;
            model.ErrorMessage = result.ErrorMessage;

            return model.ToJson();
        }
        catch (Exception ex)
        {
            // Any exception from parsing, prompting or reading the pin ends here as
            // BiometricUnknownError with the exception message.
            model.Status = BiometricStatus.Error;
            model.ErrorMessage = ex.Message;
            model.ErrorCode = BiometricErrorCodes.BiometricUnknownError;
        }

        return model.ToJson();
    }

    /// <summary>
    /// Clear biometric pin for user
    /// </summary>
    /// <paramref name="jsonRequest">Request data as Json</paramref>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("biometric_clearPin")]
    public string Biometric_ClearPin(string jsonRequest)
    {
        LogMethodExecution(nameof(Biometric_ClearPin));

        var model = new BiometricResultModel();

        try
        {
            var requestModel = JsonModel.FromJson<BiometricRequestModel>(jsonRequest);

            // Status stays at the model's default when removal returns false; only a true result
            // reports Success. No prompt is shown before removal.
            if (_biometricAuthenticationService.RemoveAuthentication(requestModel.UserToken))
            {
                model.Status = BiometricStatus.Success;
            }
        }
        catch (Exception ex)
        {
            model.Status = BiometricStatus.Error;
            model.ErrorCode = BiometricErrorCodes.BiometricUnknownError;
            model.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Failed to remove PinCode");
        }

        return model.ToJson();
    }

    /// <summary>
    /// Save biometric for user
    /// </summary>
    /// <paramref name="jsonRequest">Request data as Json</paramref>
    /// <returns>Json encoded result</returns>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("biometric_savePin")]
    public string Biometric_SavePin(string jsonRequest)
    {
        LogMethodExecution(nameof(Biometric_SavePin));

        var model = new BiometricResultModel();

        try
        {
            var requestModel = JsonModel.FromJson<BiometricSavePinRequestModel>(jsonRequest);

            // Saving requires a fresh successful prompt. A failed or cancelled prompt is returned
            // as is, and nothing is stored.
            var authResult = _biometricAuthenticationService.AuthenticateAsync(requestModel.UserToken, "Enable biometric login").GetAwaiter().GetResult();

            if (authResult.Status != BiometricStatus.Success)
            {
                model.Status = authResult.Status;
                model.ErrorCode = authResult.ErrorCode;
                model.ErrorMessage = authResult.ErrorMessage;

                return model.ToJson();
            }

            // A false save result and an exception both map to BiometricSaveFailed: the false
            // result with a fixed message, the exception with its own message.
            if (!_biometricAuthenticationService.SaveAuthenticationAsync(requestModel.UserToken, requestModel.PinCode).GetAwaiter().GetResult())
            {
                model.Status = BiometricStatus.Error;
                model.ErrorCode = BiometricErrorCodes.BiometricSaveFailed;
                model.ErrorMessage = "Failed to securely store pin.";

                return model.ToJson();
            }

            model.Status = BiometricStatus.Success;

            return model.ToJson();
        }
        catch (Exception ex)
        {
            model.Status = BiometricStatus.Error;
            model.ErrorCode = BiometricErrorCodes.BiometricSaveFailed;
            model.ErrorMessage = ex.Message;
            _logger.LogError(ex, "Failed to save biometric");
        }

        return model.ToJson();
    }

    /// <summary>
    /// Maps an availability code to a status model. Below API 29, any code yields a default model.
    /// From API 30, code 15 is checked first. Otherwise codes 0, 1, 11 and 12 each get a specific
    /// result, and any other code gets a default model. For example, 11 gives Error with
    /// BiometricNotAvailable and the not-enrolled message.
    /// </summary>
    private static BiometricStatusResultModel ValidateBiometricAvailability(int code)
    {
        if (!OperatingSystem.IsAndroidVersionAtLeast(29))
        {
            return new BiometricStatusResultModel();
        }

        // Android added the security-update-required result in API 30, so code 15 is only given
        // this meaning from there on. On API 29 it falls through to the default case.
        if (OperatingSystem.IsAndroidVersionAtLeast(30) && code == BiometricErrorSecurityUpdateRequired)
        {
            return new BiometricStatusResultModel
            {
                Status = BiometricStatus.Error,
                ErrorCode = BiometricErrorCodes.BiometricNotAvailable,
                ErrorMessage = "The user can't authenticate because a security vulnerability has been discovered with one or more hardware sensors."
            };
        }

        return code switch
        {
            BiometricSuccess => new BiometricStatusResultModel { Status = BiometricStatus.Available, Types = ["FINGERPRINT"] },
            BiometricErrorNoneEnrolled => new BiometricStatusResultModel
            {
                Status = BiometricStatus.Error, ErrorCode = BiometricErrorCodes.BiometricNotAvailable,
                ErrorMessage = "The user can't authenticate because no biometric or device credential is enrolled."
            },
            BiometricErrorNoHardware => new BiometricStatusResultModel
            {
                Status = BiometricStatus.Error, ErrorCode = BiometricErrorCodes.BiometricNotAvailable,
                ErrorMessage = "The user can't authenticate because there is no suitable hardware (e.g. no biometric sensor or no keyguard)."
            },
            BiometricErrorHwUnavailable => new BiometricStatusResultModel
            {
                Status = BiometricStatus.Error, ErrorCode = BiometricErrorCodes.BiometricNotAvailable, ErrorMessage = "The user can't authenticate because the hardware is unavailable."
            },
            _ => new BiometricStatusResultModel()
        };
    }

    /// <summary>
    ///     Toggle user allow pushnotifications
    /// </summary>
    /// <param name="enabled">True if enabled</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("push_togglePush")]
    [JavascriptParameter("enabled", "bool", true)]
    public void Push_TogglePush(bool enabled)
    {
        LogMethodExecution(nameof(Push_TogglePush));

        // Disabling clears the badge and stores the preference. No token is requested or sent.
        if (!enabled)
        {
            _localNotificationService.ClearBadge();
            _userService.ToggleAllowPushNotifications(false);
        }
        else
        {
            _userService.ToggleAllowPushNotifications(true);

            // The current activity is cast to MainActivity, so this must run while a MainActivity
            // is current or the cast throws. This method has no catch; when it is called from
            // User_IsLoggedIn, the exception lands in that method's catch.
            _fcmService.RegisterForPushNotifications((MainActivity)Platform.CurrentActivity!);

            // The token lookup is blocked on. The activity argument does not reach the FCM
            // service.
            var pushTokenModel = GetPushTokenAsync(Platform.CurrentActivity!).GetAwaiter().GetResult();
            //To be sure we don't send an empty token to JavaScript
            if (!string.IsNullOrEmpty(pushTokenModel?.PushToken))
            {
                //Send push token to JS
                _nativeWebEventService.InvokeJavascriptMethodWithValue("push.newPushToken", pushTokenModel);
            }
        }
    }

    /// <summary>
    ///     Get push token from Native app
    /// </summary>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("push_getToken")]
    public string Push_GetToken(MainActivity activity)
    {
        LogMethodExecution(nameof(Push_GetToken));

        //Note that the "activity" is redundant, not used at all
        var pushTokenModel = GetPushTokenAsync(activity).GetAwaiter().GetResult();
        // Unlike Push_TogglePush, this returns the model even when its token is empty, and it has
        // no exception handling of its own.
        return pushTokenModel.ToJson();
    }

    /// <summary>
    /// Get the push token and register required data
    /// </summary>
    /// <param name="activity"></param>
    private async Task<PushTokenModel> GetPushTokenAsync(global::Android.App.Activity activity)
    {
        // The whole token model, including any registration data, comes from the FCM service.
        return await _fcmService.GetPushTokenModelAsync();
    }

    /// <summary>
    ///     Set badge count
    /// </summary>
    /// <param name="badgeCount">Count to set on badge</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("push_setBadge")]
    [JavascriptParameter("badgeCount", "int", true)]
    public void Push_SetBadge(int badgeCount)
    {
        LogMethodExecution(nameof(Push_SetBadge));

        try
        {
            // Badge counts sent while the app is in the background are dropped, not stored.
            if (!_applicationEventService.IsAppInBackground)
            {
                _localNotificationService.SetBadge(badgeCount);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to set badge (JS Interface)");
        }
    }

    /// <summary>
    /// Sends a local notification
    /// </summary>
    /// <param name="data">LocalPushNotificationMessageModel as a JSON string</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("push_sendLocalPush")]
    [JavascriptParameter("data", "local push object", true)]
    public void Push_SendLocalPush(string data)
    {
        LogMethodExecution(nameof(Push_SendLocalPush));

        try
        {
            // Parsing and sending share one try block, so malformed JSON and send failures are
            // both only logged, and the page gets no result.
            var model = JsonModel.FromJson<LocalPushNotificationMessageModel>(data);
            _localNotificationService.SendLocalPush(model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to send local notification (JS Interface)");
        }
    }

    /// <summary>
    ///     Barcode scanner
    /// </summary>
    /// <param name="formats">A list of formats</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("scanner_scanBarcode")]
    [JavascriptParameter("formats", "format string array", false)]
    public void Scanner_ScanBarcode(string formats)
    {
        LogMethodExecution(nameof(Scanner_ScanBarcode));

        // Opens the barcode scanner. Needed to pass a list of formats like: [qr, ean13, aztec, code128].
        // Check the ZXing.NET.MAUI nuget package for more information.
        // "scanner.scanBarcode(data)" will be called where data is then a JSON string of the BarcodeScanResultModel class.
        // Status can have the values: scanned, failed, cancelled or invalid_formats. If scanned then "result" is provided.

        if (!string.IsNullOrWhiteSpace(formats))
        {
            BarcodeScannerPage scannerPage = null;
            try
            {
                List<string> formatList = null;
                // formats may be a single bare name such as "qr" or a JSON array such as
                // ["qr","ean13"]. Anything not starting with "[" is treated as one format, so a
                // comma-separated string becomes a single entry.
                if (!formats.StartsWith('['))
                {
                    formatList = new List<string>
                    {
                        formats
                    };
                }
                else
                {
                    formatList = JsonModel.FromJson<List<string>>(formats);
                }

                // Both handlers are attached before Show. Outcomes reach the page later through
                // scanner.scanBarcode, not as a return value of this method.
                scannerPage = _ZXingScannerService.CreateBarcodeScanner(formatList);
                scannerPage.OnCancelled += (s,e) =>
                {
                    var barcodeScannerResult = new BarcodeScanResultModel(false)
                    {
                        Status = "cancelled"
                    };
                    _nativeWebEventService.InvokeJavascriptMethodWithValue("scanner.scanBarcode", barcodeScannerResult);
                };
                scannerPage.OnScanResult += (s, result) =>
                {
                    var barcodeScannerResult = new BarcodeScanResultModel(true)
                    {
                        Status = "scanned",
                        Result = result.FirstOrDefault().Value
                    };
                    _nativeWebEventService.InvokeJavascriptMethodWithValue("scanner.scanBarcode", barcodeScannerResult);
                };

                scannerPage.Show();
            }
            catch (Exception ex)
            {
                // Failures while parsing formats, creating the scanner or showing it are logged
                // and reported to the page as failed.
                _logger.LogError(ex, "Barcode scanner failed");
                var barcodeScannerResult = new BarcodeScanResultModel(false)
                {
                    Status = "failed"
                };
                _nativeWebEventService.InvokeJavascriptMethodWithValue("scanner.scanBarcode", barcodeScannerResult);
            }
        }
        else
        {
            // Empty or whitespace formats short-circuit with invalid_formats, and the scanner is
            // never opened.
            var barcodeScannerResult = new BarcodeScanResultModel(false)
            {
                Status = "invalid_formats"
            };
            _nativeWebEventService.InvokeJavascriptMethodWithValue("scanner.scanBarcode", barcodeScannerResult);
        }
    }

    /// <summary>
    ///     Change color of status bar
    /// </summary>
    /// <param name="model">StatusBarColorsModel</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("visual_changeStatusBar")]
    [JavascriptParameter("background", "hex string", true)]
    [JavascriptParameter("text", "hex string", true)]
    public void Visual_ChangeStatusBar(string model)
    {
        LogMethodExecution(nameof(Visual_ChangeStatusBar));

        try
        {
            // The JSON must match StatusBarColorsModel, with background and text hex strings. The
            // colour change goes through the same event-service call that Basic_AppIsReady uses.
            var color = JsonModel.FromJson<StatusBarColorsModel>(model);

            _applicationEventService.ChangeStatusBarColor(color);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to change status bar color (JS Interface)");
        }
    }

    #region Browser
    /// <summary>
    /// Browser - open link
    /// </summary>
    /// <param name="text">Url</param>
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("browser_openlink")]
    [JavascriptParameter("text", "string", true)]
    public void Browser_OpenLink(string text)
    {
        LogMethodExecution(nameof(Browser_OpenLink));

        try
        {
            var uri = global::Android.Net.Uri.Parse(text);
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, uri);
            // Adding CategoryBrowsable limits resolution to activities that declare they can be
            // opened from a link. Clearing the component and selector means the intent resolves
            // only by action, data and category.
            intent.AddCategory(global::Android.Content.Intent.CategoryBrowsable);
            intent.SetComponent(null);
            intent.SetSelector(null);
            // This needs a current activity; without one, the null-forgiving dereference throws.
            // That failure, and one where no activity handles the URL, are only logged.
            Platform.CurrentActivity!.StartActivity(intent);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open link (JS Interface)");
        }
    }
    #endregion Browser

    #region Sharing
    [global::Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("sharing_shareOnFacebook")]
    [JavascriptParameter("url", "string", true)]
    [JavascriptParameter("quote", "string", false)]
    public async void Sharing_ShareOnFacebook(string model)
    {
        LogMethodExecution(nameof(Sharing_ShareOnFacebook));

        try
        {
            // An empty payload returns silently, without any callback to the page.
            if (string.IsNullOrWhiteSpace(model)) return;

            // A parse failure here skips the inner try, so it is only logged, and the page gets no
            // failed callback.
            var request = JsonModel.FromJson<FacebookShareRequestModel>(model);

            try
            {
                // Url becomes the share Uri, and Quote is used for both the text and the title.
                await _gartetroSharingService.RequestAsync(
                    new ShareTextRequest
                    {
                        Uri = request.Url,
                        Text = request.Quote,
                        Title = request.Quote
                    }
                );
            }
            catch
            {
                // A failed share notifies the page with failed before rethrowing to the outer
                // catch for logging. Success is not reported here but by OnSocialShared.
                _nativeWebEventService.InvokeJavascriptMethodWithValue("sharing.shareOnFacebook",
                    new FacebookShareResultModel("failed"));
                throw;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Process to share to facebook failed");
        }
    }

    private void OnSocialShared(object sender, EventArgs e)
    {
        // Every OnSocialShared event reports success to sharing.shareOnFacebook, whichever share
        // started it.
        _nativeWebEventService.InvokeJavascriptMethodWithValue("sharing.shareOnFacebook",
            new FacebookShareResultModel("success"));
    }
    #endregion Sharing

    /// <summary>
    /// Create logging statements
    /// </summary>
    /// <param name="methodName"></param>
    private void LogMethodExecution(string methodName)
    {
        // methodName is passed as a structured logging property rather than being formatted into
        // the message text.
        _logger.LogDebug("JSI: {methodName}", methodName);
    }
}
