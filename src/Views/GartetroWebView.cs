/*
 * Hosts web content in an Android WebView and connects it to native services. OnHandlerChanged
 * configures the platform view once MAUI attaches it, and installs the client, chrome client and
 * download listener; these call back into the public methods here for page lifecycle, errors, URL
 * overrides, downloads and file choosers. Two flows span several callbacks and share fields. A
 * file upload runs OpenFileInput, then an optional permission round trip, then OnActivityResult,
 * which delivers the files and clears the pending callbacks, capture files and chooser intent. A
 * download that needs storage permission stores its arguments until OnRequestPermissionsResult
 * replays it. Back navigation reads NavigationStack.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Gartetro.Native.Core;
using Gartetro.Native.Enums;
using Gartetro.Native.Listeners;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Platforms.Android.WebViewExtensions;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Platforms.Extensions;
using Gartetro.Native.Platforms.Javascript;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.ViewModels;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Activity = Android.App.Activity;
using Intent = Android.Content.Intent;
using Color = Android.Graphics.Color;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using File = Java.IO.File;
using Bitmap = Android.Graphics.Bitmap;
using MediaStore = Android.Provider.MediaStore;

namespace Gartetro.Native.Views;

/// <summary>
/// Every service dependency comes in through the constructor. The events it subscribes to on the
/// native web event service drive JavaScript calls, back navigation, activity results and
/// permission results.
/// </summary>
public class GartetroWebView : Microsoft.Maui.Controls.WebView
{
    /// <summary>
    /// Top of the stack is the current page and the next element is the previous one, because
    /// ConcurrentStack enumerates newest first. OnBackNavigationRequested pops the top after
    /// GoBack.
    /// </summary>
    public ConcurrentStack<string> NavigationStack { get; set; }
    /// <summary>
    /// Read once in OnHandlerChanged from the device location switch, and applied to the WebView's
    /// geolocation setting at that time.
    /// </summary>
    public bool GeolocationEnabled { get; private set; }
    readonly GartetroViewViewModel _viewModel;
    readonly IApplicationNavigationService _applicationNavigationService;
    readonly IWebViewNavigationService _webViewNavigationService;
    readonly IApplicationEventService _applicationEventService;
    readonly INativeWebEventService _nativeWebEventService;
    readonly ILogger<ApplicationLog> _logger;
    readonly IAppService _appService;
    readonly IHttpService _httpService;
    readonly JavascriptInterface _jsInterface;
    readonly IAppVisualsService _appVisualsService;
    readonly IPermissionService _permissionService;
    /// <summary>
    /// Attached to the platform view in OnHandlerChanged; its keyboard event drives the bottom
    /// margin in SafeAreaInsetsListenerOnOnKeyboardStateChanged.
    /// </summary>
    SafeAreaInsetsListener _safeAreaInsetsListener = new SafeAreaInsetsListener();

    /// <summary>
    /// Shared by GeneralError and HttpError. Values 0 to 2 trigger another reload, and 3 shows the
    /// error and resets to 0, so the fourth consecutive failure of the main URL is reported.
    /// </summary>
    int _errorRetryCount = 0;
    /// <summary>
    /// Pending chooser callback that takes one Uri. When both are set, OnActivityResult serves this
    /// one first, and each is set to null once it has been answered.
    /// </summary>
    protected IValueCallback _fileUploadCallbackFirst;
    /// <summary>
    /// Pending chooser callback that takes a Uri array. It is used when the first callback is null.
    /// </summary>
    protected IValueCallback _fileUploadCallbackSecond;
    /// <summary>
    /// Request codes that let OnActivityResult and OnRequestPermissionsResult pick out the
    /// responses to requests made here and ignore other codes.
    /// </summary>
    protected static readonly int REQUEST_CODE_FILE_PICKER = 51426;
    protected static readonly int REQUEST_PERMISSION_CAMERA_FILEPICKER = 14213;
    protected static readonly int REQUEST_PERMISSIONS_WRITE_FILEDOWNLOAD = 14214;
    protected static readonly int REQUEST_PERMISSION_GEOLOCATION = 14215;
    public static readonly string PACKAGE_NAME_DOWNLOAD_MANAGER = "com.android.providers.downloads";
    /// <summary>
    /// Must match the authority of a FileProvider declared for the app, otherwise
    /// FileProvider.GetUriForFile throws in OpenFileInput and CreateFileCaptures.
    /// </summary>
    protected static readonly string FILEPROVIDER_AUTHORITY = $"{Platform.AppContext.PackageName}.fileProvider";
    /// <summary>
    /// Output files that camera apps write into. They are offered as the upload result only when
    /// HasData reports content, and are cleared after every activity result.
    /// </summary>
    File? _selectedImageFile;
    File? _selectedVideoFile;
    /// <summary>
    /// Compared by exact, case-sensitive string equality against accept types, so ".jpg" matches
    /// but ".JPG" does not. MIME types are matched by prefix instead.
    /// </summary>
    protected static readonly string[] _uploadImageFileTypes = new string[] { ".png", ".jpg", ".jpeg" };
    protected static readonly string[] _uploadVideoFileTypes = new string[] { ".mp4" };
    /// <summary>
    /// Chooser built in OpenFileInput and kept across the camera permission request so
    /// OnRequestPermissionsResult and OpenFileInputWithCamera can launch it.
    /// </summary>
    protected Intent _fileUploadIntent;

    /// <summary>
    /// Arguments of a download that is waiting for storage permission. They are replayed and then
    /// nulled in OnRequestPermissionsResult.
    /// </summary>
    protected Context _fileDownloadContext;
    protected string _fileDownloadFromUrl;
    protected string _fileDownloadToFilename;
    /// <summary>
    /// Held weakly; if the target has been collected, IsDeviceLocationEnabled falls back to
    /// reporting location as enabled.
    /// </summary>
    private readonly WeakReference<LocationManager?> _mLocationManager;
    public GartetroWebView
    (
        GartetroViewViewModel viewModel,
            IWebViewNavigationService webViewNavigationService,
            IApplicationEventService applicationEventService,
            IApplicationNavigationService applicationNavigationService,
            INativeWebEventService nativeWebEventService,
            IZXingScannerService zXingScannerService,
            IPushNotificationService pushNotificationService,
            ILogger<ApplicationLog> logger,
            IAppService appService,
            IHttpService httpService,
            JavascriptInterface jsInterface,
            IAppVisualsService appVisualsService,
            IPermissionService permissionService
     )
    {
        _viewModel = viewModel;
        _applicationNavigationService = applicationNavigationService;
        _webViewNavigationService = webViewNavigationService;
        _applicationEventService = applicationEventService;
        _nativeWebEventService = nativeWebEventService;
        _logger = logger;
        _appService = appService;
        _httpService = httpService;
        _jsInterface = jsInterface;
        _appVisualsService = appVisualsService;
        // Handlers are attached to the shared service, so these events reach this view for as long
        // as the service holds the subscriptions.
        nativeWebEventService.OnInvokeJavascript += OnInvokeJavascript;
        nativeWebEventService.BackNavigationChecking += OnBackNavigationChecking;
        nativeWebEventService.BackNavigationRequested += OnBackNavigationRequested;

        NavigationStack = new ConcurrentStack<string>();
        // Activity and permission results arrive through the same service, and the handlers filter
        // them by the request codes above.
        nativeWebEventService.OnActivityResult += OnActivityResult;
        nativeWebEventService.OnRequestPermissionsResult += OnRequestPermissionsResult;
        _safeAreaInsetsListener.OnKeyboardStateChanged += SafeAreaInsetsListenerOnOnKeyboardStateChanged;
        _permissionService = permissionService;
        // cache the system service in a weak reference
        _mLocationManager = new WeakReference<LocationManager?>(Platform.AppContext.GetSystemService(Context.LocationService) as LocationManager);
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // Runs the setup only when the handler exposes a native Android WebView; on other
        // handlers, or while detached, nothing is configured.
        if (Handler?.PlatformView is global::Android.Webkit.WebView platformWebView)
        {
            platformWebView.SetLayerType(Android.Views.LayerType.Hardware, null);

            //Web View tweaks
            var storedAppVersion = _appService.GetLastAppVersion();
            try
            {
                if (storedAppVersion != _appService.GartetroAppInfo.AppVersion)
                {
                    platformWebView.ClearCache(true);
                }
            }
            catch (Exception e)
            {
                // A failed cache clear is only logged, so setup continues and the new version is
                // still saved.
                _logger.LogError(e, "failed to clear cache on new app version");
            }

            ViewCompat.SetOnApplyWindowInsetsListener(platformWebView, _safeAreaInsetsListener);
            _appService.SaveAppVersion(_appService.GartetroAppInfo.AppVersion);

            // Exposes the interface object to page scripts as the global NativeBridge.
            platformWebView.AddJavascriptInterface(_jsInterface, "NativeBridge");
            //Add User Agent string for the host app
            platformWebView.Settings.UserAgentString += " " + _appService.PartialUserAgent;
            platformWebView.Focusable = true;
            platformWebView.FocusableInTouchMode = true;
            platformWebView.SaveEnabled = true;
            // With these three settings off, pages cannot read the device file system through file
            // URLs; uploads go through the chooser flow instead.
            platformWebView.Settings.AllowFileAccess = false;
            platformWebView.Settings.AllowFileAccessFromFileURLs = false;
            platformWebView.Settings.AllowUniversalAccessFromFileURLs = false;
            platformWebView.Settings.BuiltInZoomControls = true;
            platformWebView.Settings.DisplayZoomControls = false;
            platformWebView.Settings.JavaScriptEnabled = true;
            platformWebView.Settings.DomStorageEnabled = true;
            platformWebView.Settings.DatabaseEnabled = true;
            // HTTPS pages cannot load plain HTTP subresources.
            platformWebView.Settings.MixedContentMode = MixedContentHandling.NeverAllow;
            // Requests to open a new window do not create one and are handled by this single view.
            platformWebView.Settings.SetSupportMultipleWindows(false);
            // Reflects the device location switch at attach time only; turning location on later
            // does not change this setting.
            GeolocationEnabled = IsDeviceLocationEnabled();
            platformWebView.Settings.SetGeolocationEnabled(GeolocationEnabled);


            // Enable cookies and allow third-party cookies
            CookieManager.Instance.SetAcceptCookie(true);
            // Third-party cookies are accepted for this view. HandleDownloadAsync reads the same
            // cookie store to pass cookies to downloads.
            CookieManager.Instance.SetAcceptThirdPartyCookies(platformWebView, true);

            // Both clients get this instance so their callbacks can reach OnPageStarted,
            // OnPageFinished, OnPageError and ShouldOverrideUrlLoading.
            platformWebView.SetWebViewClient(new GartetroWebViewClient(this, _viewModel, _applicationNavigationService, _webViewNavigationService, _logger, _httpService));
            platformWebView.SetWebChromeClient(new GartetroWebChromeClient(this, _nativeWebEventService));

            //File download listener
            platformWebView.SetDownloadListener(new GartetroWebViewDownloadListener(this));

            // The startup URL is loaded only when it is a URL source that the navigation service
            // considers equal to the view model source; in every other case nothing is loaded
            // here.
            var startupUrl = _applicationEventService.GetStartupUri(_viewModel.Source);
            if (startupUrl != null)
            {
                if (startupUrl is UrlWebViewSource startupUrlSource)
                {
                    if (_webViewNavigationService.IsUriEqual(startupUrlSource, _viewModel.Source))
                    {
                        platformWebView.LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                        platformWebView.LoadUrl(startupUrlSource.Url);
                    }
                }
            }

            
        }
    }

    /// <summary>
    /// Adds a bottom margin equal to the reported keyboard height so content stays above the
    /// keyboard; for example, a height of 300 gives Margin (0,0,0,300). Hiding the keyboard
    /// restores 0, and events are ignored while the web view is hidden.
    /// </summary>
    private void SafeAreaInsetsListenerOnOnKeyboardStateChanged(object? sender, KeyboardShownModel e)
    {
        //keyboard fix
        if (!_viewModel.IsWebViewVisible())
            return;
        if (e.IsKeyboardVisible)
        {
            Margin = new Thickness(0, 0, 0, e.KeyboardHeight);
        }
        else
        {
            Margin = new Thickness(0, 0, 0, 0);
        }
    }


    /// <summary>
    /// Entry point for a download from the page. Nothing more happens if HandleDownloadAsync
    /// returns true, which includes the case where a permission request is pending. On false it
    /// checks and, if needed, requests storage write permission, and if that is still not granted
    /// it offers the app settings screen.
    /// </summary>
    public async Task DownloadRequested(string url, string suggestedFilename)
    {
        if (!await HandleDownloadAsync(Platform.AppContext, url, suggestedFilename))
        {
            //check if downloads are not disabled and missing permission to access
            var hasPermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (hasPermission != PermissionStatus.Granted)
            {
                // Request Permission for storage
                hasPermission = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            if (hasPermission != PermissionStatus.Granted)
            {
                //its possible downloads are disabled - through app settings
                var requestPermissionAgain = await App.Current.Windows[0].Page.DisplayAlert(
                "Enable DownloadManager", "Please enable the DownloadManager in your settings to continue.", "Go To Settings", "Cancel");
                if (requestPermissionAgain)
                {
                    AppInfo.ShowSettingsUI();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the download was enqueued or when a storage permission request was
    /// started, and false when enqueueing failed. On versions below 29 it first requires
    /// WriteExternalStorage, and on every path it forwards the page cookies for the URL.
    /// </summary>
    public async Task<bool> HandleDownloadAsync(Context context, string fromUrl, string toFilename)
    {
        // if current activitty is using write permission, ask for it now
        Activity? currentActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
        // From version 29 on, this method asks for no storage permission before enqueueing.
        if (!OperatingSystem.IsAndroidVersionAtLeast(29) && currentActivity != null)
        {
            var hasPermisisons = _permissionService.HasPermissions(currentActivity, Android.Manifest.Permission.WriteExternalStorage);
            if (!hasPermisisons)
            {
                // Request Permission for storage
                _fileDownloadContext = context;
                _fileDownloadFromUrl = fromUrl;
                _fileDownloadToFilename = toFilename;
                // The answer arrives in OnRequestPermissionsResult under
                // REQUEST_PERMISSIONS_WRITE_FILEDOWNLOAD, which calls this method again with the
                // stored arguments.
                _permissionService.AskForPermission(currentActivity, Android.Manifest.Permission.WriteExternalStorage, REQUEST_PERMISSIONS_WRITE_FILEDOWNLOAD);

                // let calling code know that it can not move on from requesting permissions currently.
                // Later on calling code should attempt to process download once more once permissions are granted
                return true;
            }
        }

        // create download request
        var request = new DownloadManager.Request(Android.Net.Uri.Parse(fromUrl));
        request.SetTitle(toFilename);

        // application cookies may be needed to successfully call requests
        try
        {
            // Any cookie lookup error is logged and the download goes ahead without a Cookie
            // header.
            var cookie = CookieManager.Instance.GetCookie(fromUrl);
            if (!string.IsNullOrWhiteSpace(cookie))
            {
                request.AddRequestHeader("Cookie", cookie);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to set cookie if needed");
        }

        if (OperatingSystem.IsAndroidVersionAtLeast(11))
        {
            // Because this check is nested, media scanning is requested only when the version is
            // at least 11 and below 29.
            if (!OperatingSystem.IsAndroidVersionAtLeast(29))
            {
                // older Android versions use media scanning
                request.AllowScanningByMediaScanner();
            }

            // While Android 11 introduced Downloads as a MediaStore there does not appear to be a way to make downloaded content visibile to other apps by calling MediaStore.Downloads with IS_PENDING = 1, then updating the query to IS_PENDING = 1.
            // this appears to be broken logic in the DownloadManager so we are skipping that logic and just doing VISIBILITY_VISIBLE_NOTIFY_COMPLETED
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
        }

        request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, toFilename);

        // get download service and enqueue file
        var dm = (DownloadManager?)context.GetSystemService(Context.DownloadService);
        try
        {

            try
            {
                // The id returned by Enqueue goes into a broadcast with the extra "downloadId",
                // and both the file name and the id are stored in SecureStorage under "fileName"
                // and "downloadId".
                var downloadId = dm.Enqueue(request);
                var intent = new Intent();
                intent.SetAction("android.intent.action.EXTRA_DOWNLOAD_ID");
                intent.PutExtra("downloadId", downloadId);
                await SecureStorage.SetAsync("fileName", toFilename);
                await SecureStorage.SetAsync("downloadId", downloadId.ToString());
                Platform.AppContext.SendBroadcast(intent);
            }
            catch (Java.Lang.SecurityException)
            {
                request.SetNotificationVisibility(DownloadVisibility.Visible);

                try
                {
                    var downloadId = dm.Enqueue(request);
                    var intent = new Intent();
                    intent.SetAction("android.intent.action.EXTRA_DOWNLOAD_ID");
                    intent.PutExtra("downloadId", downloadId);
                    Platform.AppContext.SendBroadcast(intent);
                }
                catch
                {
                    // Any failure on the second attempt returns false, which leads
                    // DownloadRequested to the storage permission prompt.
                    return false;
                }
            }
            return true;
        }
        catch (Java.Lang.IllegalArgumentException)
        {
            //if dm service doesn't load, download service might be disabled
            OpenAppSettings(context, PACKAGE_NAME_DOWNLOAD_MANAGER);
            return false;
        }
    }

    /// <summary>
    /// Opens the app details screen for the package. NewTask is set because the context may not be
    /// an Activity, and starting an activity from a non-Activity context requires it. Any exception
    /// returns false.
    /// </summary>
    static bool OpenAppSettings(Context context, string packageName)
    {
        try
        {
            Intent settingsIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            settingsIntent.SetData(Android.Net.Uri.Parse("package:" + packageName));
            settingsIntent.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(settingsIntent);
            return true;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Returns the location manager's switch state on version 28 and above. It returns true when
    /// the version is lower, when the weak reference is empty, or when the call throws.
    /// </summary>
    bool IsDeviceLocationEnabled()
    {
        try
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(28))
            {
                if (_mLocationManager.TryGetTarget(out var locationManager))
                    return locationManager!.IsLocationEnabled;
            }
        }
        catch { }
        return true;
    }

    /// <summary>
    /// Runs at the start of each page load. It reports the request to the navigation service,
    /// clears any error, sets loading, and then decides whether the content should count as
    /// unloaded.
    /// </summary>
    public void OnPageStarted(string url, Bitmap? favicon)
    {
        var uri = _httpService.ConvertToUri(url);
        // Read before OnPageRequested, which may update PreviousUri, so the comparisons below use
        // the page being left.
        var previousUri = _applicationNavigationService.PreviousUri;

        _applicationNavigationService.OnPageRequested(uri, false);
        _viewModel.SetError();
        _viewModel.SetLoading(true);

        var isNavigationToApp = _webViewNavigationService.IsNavigationToApp(previousUri, uri);
        var isNavigationAwayFromApp = _webViewNavigationService.IsNavigationAwayFromApp(previousUri, uri);
        var isAppRootNavigation = _webViewNavigationService.IsAppRootNavigation(uri);
        var isGartetroMediaDomain = _webViewNavigationService.IsGartetroMediaDomain(uri);




        // Content is marked unloaded when entering the app, when leaving it for a domain other
        // than the media domain, or on an app root navigation. Leaving the app for the media
        // domain keeps the current content state.
        if ((isNavigationToApp || (isNavigationAwayFromApp && !isGartetroMediaDomain)) || isAppRootNavigation)
        {
            _viewModel.SetContentAsUnloaded();
        }
    }

    /// <summary>
    /// For a page outside the app domain with no error set, content is marked loaded after a delay
    /// of 3000 on a logout page and 500 otherwise. An app-domain page that is still loading is
    /// marked unloaded instead.
    /// </summary>
    public void OnPageFinished(string url)
    {
        _applicationNavigationService.OnPageLoaded(url);
        var isGartetroAppDomain = _webViewNavigationService.IsGartetroAppDomain(url);
        if (!_viewModel.IsErrorSet() && !isGartetroAppDomain)
        {
            var delay = _webViewNavigationService.IsLogoutPage(url) ? 3000 : 500;
            _viewModel.SetContentLoaded(delay);
        }
        else if (_viewModel.IsLoading && isGartetroAppDomain)
        {
            _viewModel.SetContentAsUnloaded();
        }
    }

    /// <summary>
    /// Errors on subresources are only logged; retries and user-facing errors apply only when
    /// failingUrl equals the current Source URL. SSL errors are shown at once with no retry.
    /// </summary>
    public void OnPageError(AdvancedWebViewClientErrorType errorType, int errorCode, string description, string failingUrl, object errorObject)
    {
        
        switch (errorType)
        {
            case AdvancedWebViewClientErrorType.GeneralError:
                // Cache-miss errors are skipped completely: they are not logged, retried or shown.
                if (!description.Equals("net::ERR_CACHE_MISS", StringComparison.OrdinalIgnoreCase))
                {
                    TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);
                    if (failingUrl == (this.Source as UrlWebViewSource)?.Url)
                    {
                        // Potentially retry loading the URL again if failed
                        if (_errorRetryCount >= 3)
                        {
                            _errorRetryCount = 0;
                            _viewModel.SetError(description, failingUrl);
                            return;
                        }
                        else
                        {
                            _errorRetryCount++;
                            base.Reload();
                            return;
                        }
                    }
                }
                break;
            case AdvancedWebViewClientErrorType.HttpError:
                if (failingUrl == (this.Source as UrlWebViewSource)?.Url)
                {
                    TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);
                    // Potentially retry loading the URL again if failed
                    if (_errorRetryCount >= 3)
                    {
                        _errorRetryCount = 0;
                        _viewModel.SetError(description, failingUrl, errorCode);
                        return;
                    }
                    else
                    {
                        _errorRetryCount++;
                        _viewModel.Reload();
                        return;
                    }
                }
                break;
            case AdvancedWebViewClientErrorType.SSLError:
                _viewModel.SetError("Something went wrong: a network security error occurred", failingUrl);
                TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);
                try
                {
                    // The error object is expected to be an SslError. A failed cast or property
                    // read is caught and logged, and the error already set on the view model stays
                    // in place.
                    var sslError = (Android.Net.Http.SslError)errorObject;
                    var errorMessage = $"(Url:{failingUrl})";
                    if (sslError.Certificate != null)
                    {
                        errorMessage += $",(IssuedBy:{sslError.Certificate.IssuedBy}),(IssuedTo:{sslError.Certificate.IssuedTo}),(ValidBefore:{sslError.Certificate?.ValidNotBeforeDate}),(ValidAfter:{sslError.Certificate?.ValidNotAfterDate})";
                    }

                    _logger.LogError(new Exception($"{sslError.PrimaryError} {errorMessage}"), "{message}", errorMessage);

                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to track ssl error");
                }
                break;
        }
    }
    /// <summary>
    /// Logs one error whose message is the JSON of a metadata dictionary. The error object is
    /// serialized separately, and if that fails, for example on a native object, the errorObject
    /// key is omitted.
    /// </summary>
    private void TrackErrorOnPageError(AdvancedWebViewClientErrorType errorType, int errorCode, string description, string failingUrl, object errorObject)
    {
        var metadata = new Dictionary<string, string>
        {
            { "errorType", $"{errorType}" },
            { "errorCode", $"{errorCode}" },
            { "description", description },
            { "failingUrl", failingUrl }
        };
        try
        {
            string errorObjectString = JsonSerializer.Serialize(errorObject);
            metadata.Add("errorObject", errorObjectString);
        }
        catch { }
        _logger.LogError(new Exception(description), "{message}", JsonSerializer.Serialize(metadata));
    }

    /// <summary>
    /// Returning true stops the WebView from loading the URL. The navigation service classifies the
    /// request from its URL, the current URL and the gesture flag. Stay lets the WebView load,
    /// External opens the URL outside the app, and any other type also returns false. The request
    /// must not be null.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Ignore from inherited modules")]
    public bool ShouldOverrideUrlLoading(string currentUrl, IWebResourceRequest? request)
    {
        var isOverridingUrlLoading = false;

        var url = request!.Url!.ToString();
        var navigationType = _webViewNavigationService.GetNavigationType(request!.Url!.ToString(), currentUrl, request!.HasGesture);


        switch (navigationType)
        {
            case WebViewNavigationType.Stay:
                isOverridingUrlLoading = false;
                break;
            case WebViewNavigationType.External:
                isOverridingUrlLoading = true;//let native deal with this
                var uriToOpen = _httpService.ConvertToUri(url);
                try
                {
                    // http and https URLs open in the browser, while other schemes go to
                    // Launcher.TryOpenAsync so that a matching app can handle them.
                    if (uriToOpen.Scheme == "http" || uriToOpen.Scheme == "https")
                    {
                        Browser.OpenAsync(uriToOpen);
                    }
                    else
                    {
                        Launcher.TryOpenAsync(uriToOpen);
                    }

                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    //doesn't need to close gracefully - this is just to prevent app from crashing
                }
                catch (System.Exception e)
                {

                    _logger.LogError(e, "failed to open uri in browser or other apps where schheme matches");
                }
                break;
        }

        return isOverridingUrlLoading;
    }

    private bool HasCapturedMedia()
    {
        // True when either capture file reports data through HasData; a file that was created but
        // never written to does not count.
        return (_selectedImageFile?.HasData() ?? false) || (_selectedVideoFile?.HasData() ?? false);
    }

    /// <summary>
    /// Prefers the image over the video and prefixes the absolute path with "file:"; for example,
    /// /data/x.jpg becomes file:/data/x.jpg. Returns null when neither file has data.
    /// </summary>
    private string? GetCapturedMediaPath()
    {
        if (_selectedImageFile?.HasData() ?? false)
        {
            return $"file:{_selectedImageFile.AbsolutePath}";
        }
        else if (_selectedVideoFile?.HasData() ?? false)
        {
            return $"file:{_selectedVideoFile.AbsolutePath}";
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Handles only REQUEST_CODE_FILE_PICKER results. With a result intent and Ok, it answers the
    /// pending callback with the picked URIs. Otherwise, it answers with the captured file if one
    /// exists, or with null. Each callback that is answered is then set to null.
    /// </summary>
    public void OnActivityResult(object? sender, ActivityResultRequests activityResultRequests)
    {
        var requestCode = activityResultRequests.RequestCode;
        var resultCode = activityResultRequests.ResultCode;
        var intent = activityResultRequests.Intent;


        if (requestCode == REQUEST_CODE_FILE_PICKER)
        {
            if (intent != null && resultCode == Result.Ok)
            {
                if (_fileUploadCallbackFirst != null)
                {
                    // The single-value callback receives only intent.Data, so extra items in
                    // ClipData are not passed to it.
                    _fileUploadCallbackFirst.OnReceiveValue(intent.Data);
                    _fileUploadCallbackFirst = null;
                }
                else if (_fileUploadCallbackSecond != null)
                {
                    Android.Net.Uri[]? resultValue = null;

                    try
                    {
                        if (!string.IsNullOrWhiteSpace(intent.DataString))
                        {
                            resultValue = new Android.Net.Uri[] { Android.Net.Uri.Parse(intent.DataString) };
                        }
                        else if (intent.ClipData != null)
                        {
                            // Multi-select results arrive as ClipData; for example, three selected
                            // items give an array of three URIs in selection order.
                            var numFiles = intent.ClipData.ItemCount;
                            resultValue = new Android.Net.Uri[numFiles];
                            for (var i = 0; i < numFiles; i++)
                            {
                                resultValue[i] = intent.ClipData.GetItemAt(i).Uri;
                            }
                        }

                        // Camera apps that write to the output file may return an intent without
                        // data, so the captured file is used as the fallback.
                        if ((resultValue == null) && HasCapturedMedia())
                        {
                            try
                            {
                                resultValue = new Android.Net.Uri[] { Android.Net.Uri.Parse(GetCapturedMediaPath()) };
                            }
                            catch { }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "failed to get files from camara");
                    }

                    // Receives null when nothing was resolved, which ends the page's pending file
                    // request with no files.
                    _fileUploadCallbackSecond.OnReceiveValue(resultValue);
                    _fileUploadCallbackSecond = null;
                }
            }
            else
            {
                if (resultCode == Result.Ok && HasCapturedMedia())
                {
                    if (_fileUploadCallbackFirst != null)
                    {
                        _fileUploadCallbackFirst.OnReceiveValue(Android.Net.Uri.Parse(GetCapturedMediaPath()));
                        _fileUploadCallbackFirst = null;
                    }
                    else if (_fileUploadCallbackSecond != null)
                    {
                        Android.Net.Uri[]? resultValue = null;
                        try
                        {
                            resultValue = new Android.Net.Uri[] { Android.Net.Uri.Parse(GetCapturedMediaPath()) };
                        }
                        catch { }
                        _fileUploadCallbackSecond.OnReceiveValue(resultValue);
                        _fileUploadCallbackSecond = null;
                    }
                }
                else if (_fileUploadCallbackFirst != null)
                {

                    // Cancelling, or Ok with no captured media, passes null so the pending file
                    // request ends with no files.
                    _fileUploadCallbackFirst.OnReceiveValue(null);
                    _fileUploadCallbackFirst = null;
                }
                else if (_fileUploadCallbackSecond != null)
                {
                    _fileUploadCallbackSecond.OnReceiveValue(null);
                    _fileUploadCallbackSecond = null;
                }
            }
        }

        // Cleared after every activity result, whatever its request code, so a new OpenFileInput
        // starts without old files or an old chooser.
        _selectedImageFile = null;
        _selectedVideoFile = null;
        _fileUploadIntent = null;
    }

    /// <summary>
    /// REQUEST_PERMISSION_CAMERA_FILEPICKER launches the stored chooser, with camera options only
    /// if every permission was granted. REQUEST_PERMISSIONS_WRITE_FILEDOWNLOAD replays the stored
    /// download and then clears its fields.
    /// </summary>
    public void OnRequestPermissionsResult(object? sender, PermissionRequests permissionRequest)
    {
        var requestCode = permissionRequest.RequestCode;
        var grantResults = permissionRequest.GrantResults;

        if (requestCode == REQUEST_PERMISSION_CAMERA_FILEPICKER && _fileUploadIntent != null)
        {


            var activity = Platform.CurrentActivity;
            if (activity != null)
            {

                // All returns true for an empty result array, so an empty grant list is treated as
                // granted.
                if (grantResults.All(x => x == Permission.Granted))
                {
                    OpenFileInputWithCamera();
                }
                else
                {
                    // When permission is refused, only the content intent inside the stored
                    // chooser is launched, without any camera options.
                    var intent = (Intent)_fileUploadIntent.Extras.Get(Intent.ExtraIntent);
                    activity.StartActivityForResult(Intent.CreateChooser(intent, "Choose an action"), REQUEST_CODE_FILE_PICKER);
                }
            }
        }
        else if (requestCode == REQUEST_PERMISSIONS_WRITE_FILEDOWNLOAD)
        {
            if (_fileDownloadContext != null)
            {
                HandleDownloadAsync(_fileDownloadContext, _fileDownloadFromUrl, _fileDownloadToFilename);//fire and forget
                _fileDownloadContext = null;
                _fileDownloadFromUrl = null;
                _fileDownloadToFilename = null;
            }
        }
    }


    public void OpenFileInput(IValueCallback fileUploadCallbackFirst, IValueCallback? fileUploadCallbackSecond, bool allowMultiple, IEnumerable<string> acceptTypes)
    {
        _fileUploadIntent = null;
        _selectedImageFile = null;
        _selectedVideoFile = null;

        if (!acceptTypes.Any() || acceptTypes.All(string.IsNullOrWhiteSpace))
        {
            acceptTypes = new[] { "*/*" };
        }

        if (_fileUploadCallbackFirst != null)
        {
            _fileUploadCallbackFirst.OnReceiveValue(null);
        }
        _fileUploadCallbackFirst = fileUploadCallbackFirst;

        if (_fileUploadCallbackSecond != null)
        {
            _fileUploadCallbackSecond.OnReceiveValue(null);
        }
        _fileUploadCallbackSecond = fileUploadCallbackSecond;

        Activity? currentActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

        if (currentActivity != null)
        {
            var listOfExtraIntents = new List<Intent>();
            var hasExtraIntents = false;

            if (acceptTypes.Any(x => x.StartsWith('*')) || acceptTypes.Any(x => x.StartsWith("image/")) || acceptTypes.Any(x => _uploadImageFileTypes.Contains(x)))
            {
                var intentCapture = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                // This intent mostly carries the capture action. OpenFileInputWithCamera copies it
                // for each camera app and adds a fresh output file.
                var photoUri = FileProvider.GetUriForFile(Android.App.Application.Context, FILEPROVIDER_AUTHORITY, new Java.IO.File(new FileResult(Path.Combine(FileSystem.CacheDirectory, $"photo_{DateTime.Now:yyyyMMdd_HHmmss}.png")).FullPath));
                intentCapture.PutExtra(Intent.ExtraStream, photoUri);

                // The capture intent is added only when some activity resolves it, so devices
                // without a camera app get the plain chooser.
                if (intentCapture.ResolveActivity(currentActivity.PackageManager) != null)
                {
                    hasExtraIntents = true;
                    listOfExtraIntents.Add(intentCapture);
                }
            }

            if (acceptTypes.Any(x => x.StartsWith('*')) || acceptTypes.Any(x => x.StartsWith("video/")) || acceptTypes.Any(x => _uploadVideoFileTypes.Contains(x)))
            {
                var intentCapture = new Intent(Android.Provider.MediaStore.ActionVideoCapture);
                if (intentCapture.ResolveActivity(currentActivity.PackageManager) != null)
                {
                    hasExtraIntents = true;
                    listOfExtraIntents.Add(intentCapture);
                }
            }

            var intentContent = new Intent(Intent.ActionGetContent);
            intentContent.AddCategory(Intent.CategoryOpenable);

            if (allowMultiple)
            {
                intentContent.PutExtra(Intent.ExtraAllowMultiple, true);
            }

            var mimeType = "*/*";
            if (acceptTypes.Count() == 1)
            {
                mimeType = acceptTypes.FirstOrDefault();
            }
            else
            {
                intentContent.PutExtra(Intent.ExtraMimeTypes, acceptTypes.ToArray());
            }

            intentContent.SetType(mimeType);

            if (hasExtraIntents)
            {
                // https://developer.android.com/reference/android/content/Intent#createChooser(android.content.Intent,%20java.lang.CharSequence,%20android.content.IntentSender)

                var intent = new Intent(Intent.ActionChooser);
                intent.PutExtra(Intent.ExtraIntent, intentContent);
                intent.PutExtra(Intent.ExtraTitle, "Choose an action");
                intent.PutExtra(Intent.ExtraInitialIntents, listOfExtraIntents.ToArray());
                _fileUploadIntent = intent;

                // Below version 29, both camera and storage write permissions are required; from
                // 29 on, only camera. A refusal goes through OnRequestPermissionsResult under the
                // camera file picker code.
                if (!OperatingSystem.IsAndroidVersionAtLeast(29))
                {
                    var hasPermisisons = _permissionService.HasPermissions(currentActivity, Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage);
                    if (hasPermisisons)
                    {
                        OpenFileInputWithCamera();
                    }
                    else
                    {
                        _permissionService.AskForPermissions(currentActivity, new[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }
                        , REQUEST_PERMISSION_CAMERA_FILEPICKER);
                    }
                }
                else
                {
                    var hasPermisisons = _permissionService.HasPermissions(currentActivity, Android.Manifest.Permission.Camera);
                    if (hasPermisisons)
                    {
                        OpenFileInputWithCamera();
                    }
                    else
                    {
                        _permissionService.AskForPermissions(currentActivity, new[] { Android.Manifest.Permission.Camera }
                        , REQUEST_PERMISSION_CAMERA_FILEPICKER);
                    }
                }
            }
            else
            {
                currentActivity.StartActivityForResult(Intent.CreateChooser(intentContent, "Choose an action"), REQUEST_CODE_FILE_PICKER);
            }
        }
    }


    /// <summary>
    /// Rebuilds the chooser's capture options before launching it. Each stored capture intent
    /// expands into one explicit intent per camera app, each with its own output file. Intents with
    /// other actions are dropped. It does nothing without a current activity or a stored chooser.
    /// </summary>
    void OpenFileInputWithCamera()
    {
        var activity = Platform.CurrentActivity;

        if (activity != null && _fileUploadIntent != null)
        {
            if (_fileUploadIntent.Extras?.ContainsKey(Intent.ExtraInitialIntents) == true)
            {
                IParcelable[]? initialIntents = null;
                // From version 33 on, the typed GetParcelableArray overload is used, and its
                // result is cast back to IParcelable.
                if (OperatingSystem.IsAndroidVersionAtLeast(33))
                {
                    initialIntents = _fileUploadIntent.Extras?.GetParcelableArray(Intent.ExtraInitialIntents, Java.Lang.Class.FromType(typeof(Intent)))?.Cast<IParcelable>().ToArray();
                }
                else
                {
                    initialIntents = _fileUploadIntent.Extras?.GetParcelableArray(Intent.ExtraInitialIntents);
                }

                if (initialIntents != null && initialIntents.Length != 0)
                {
                    var listOfExtraIntents = new List<Intent>();
                    foreach (Intent intent in initialIntents)
                    {
                        switch (intent.Action)
                        {

                            case Android.Provider.MediaStore.ActionImageCapture:
                                listOfExtraIntents.AddRange(CreateImageCapture(activity, intent));
                                break;
                            case Android.Provider.MediaStore.ActionVideoCapture:
                                listOfExtraIntents.AddRange(CreateVideoCapture(activity, intent));
                                break;
                        }
                    }
                    // Replaces the initial intents with the expanded list; an empty list leaves
                    // the chooser with only the content intent.
                    _fileUploadIntent.PutExtra(Intent.ExtraInitialIntents, listOfExtraIntents.ToArray());
                }
            }

            activity.StartActivityForResult(_fileUploadIntent, REQUEST_CODE_FILE_PICKER);
        }
    }

    /// <summary>
    /// Builds photo capture intents with a .jpg output file and stores that file in
    /// _selectedImageFile through the ref argument.
    /// </summary>
    List<Intent> CreateImageCapture(Activity a, Intent i)
    {
        try
        {
            return CreateFileCaptures(a, i, "JPEG", ".jpg", ref _selectedImageFile);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "failed to get range of file captures");
            return new List<Intent>();
        }
    }

    /// <summary>
    /// Creates a temp file in the app's external files directory, named from the prefix, a
    /// timestamp and the random part that CreateTempFile adds. It then returns one explicit copy of
    /// the intent for each activity that resolves it, each with the file's FileProvider URI as
    /// output and read and write grants. On an exception it returns the intents built so far, and
    /// fileReference may already point to the new file.
    /// </summary>
    List<Intent> CreateFileCaptures(Activity a, Intent i, string filePrefix, string fileSuffix, ref File fileReference)
    {
        var listOfCaptureIntents = new List<Intent>();
        try
        {
            string timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string fileName = $"{filePrefix}_{timeStamp}_";
            var storageDir = a.GetExternalFilesDir(null);

            // The file is assigned through the ref argument before the URI is made, so
            // GetCapturedMediaPath can find it once the capture finishes.
            fileReference = File.CreateTempFile(fileName, fileSuffix, storageDir);

            fileReference.DeleteOnExit();

            var uri = FileProvider.GetUriForFile(a, FILEPROVIDER_AUTHORITY, fileReference);
            foreach (var resolveInfo in a.PackageManager.QueryIntentActivities(i, 0))
            {
                var captureIntent = new Intent(i);
                captureIntent.SetComponent(new(resolveInfo.ActivityInfo.PackageName, resolveInfo.ActivityInfo.Name));
                captureIntent.SetPackage(resolveInfo.ActivityInfo.PackageName);
                captureIntent.PutExtra(MediaStore.ExtraOutput, uri);
                // SetFlags replaces any existing flags with the write grant, and AddFlags then
                // adds the read grant, so the camera app can use the provider URI.
                captureIntent.SetFlags(ActivityFlags.GrantWriteUriPermission);
                captureIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

                listOfCaptureIntents.Add(captureIntent);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "failed to get list of intents for file input");
        }
        return listOfCaptureIntents;
    }

    /// <summary>
    /// Builds video capture intents with an .mp4 output file stored in _selectedVideoFile, and sets
    /// the video quality extra to 1 on each intent.
    /// </summary>
    List<Intent> CreateVideoCapture(Activity a, Intent i)
    {
        try
        {
            var listOfCaptureIntents = CreateFileCaptures(a, i, "MP4", ".mp4", ref _selectedVideoFile);
            foreach (var intent in listOfCaptureIntents)
            {
                intent.PutExtra(MediaStore.ExtraVideoQuality, 1);
            }
            return listOfCaptureIntents;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "failed to get video files");
            return new List<Intent>();
        }
    }



    /// <summary>
    /// Back navigation is allowed only when the stack holds at least two pages and the navigation
    /// service approves the move from the current page to the previous one. If the peek fails, the
    /// current page falls back to the view model's source URL.
    /// </summary>
    void OnBackNavigationChecking(object? sender, NavigationCheckingEventArgs args)
    {

        if (this != null && NavigationStack.Count >= 2)
        {
            if (!NavigationStack.TryPeek(out string? currentLocation))
            {
                currentLocation = ((UrlWebViewSource)_viewModel.Source).Url;
            }
            args.NavigationIsAllowed = _webViewNavigationService.IsBackNavigationAllowed(true, currentLocation, GetPreviousPage());
        }
        else
        {
            args.NavigationIsAllowed = false;
        }
    }


    /// <summary>
    /// Runs on the main thread. It navigates back first and then pops the top entry, so the top of
    /// the stack matches the page being shown.
    /// </summary>
    void OnBackNavigationRequested(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            //Remove the last
            GoBack();
            NavigationStack.TryPop(out _);
        });
    }


    /// <summary>
    /// Returns the second-newest entry; for example, after pushes of A, B and C, ElementAt(1) is B.
    /// Returns null when there are fewer than two entries, when the entry is blank, or when the
    /// lookup throws.
    /// </summary>
    string? GetPreviousPage()
    {
        try
        {
            if (NavigationStack.Count > 1)
            {
                var previousPage = NavigationStack.ElementAt(1);
                if (!string.IsNullOrWhiteSpace(previousPage))
                {
                    return previousPage;
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "failed to find previous page.");
        }
        return null;
    }


    /// <summary>
    /// Time in milliseconds of the last "press back again" toast. It starts at 0, so the first
    /// press with no history always shows the toast.
    /// </summary>
    long lastPress;
    /// <summary>
    /// Returns true when the back press was handled: by closing media, by going back a page, or by
    /// showing the toast. It returns false only on a second press within 3500 ms of the toast; for
    /// example, a toast at 10000 and a press at 12000 give a difference of 2000, so the result is
    /// false.
    /// </summary>
    public bool WebGoBack()
    {
        bool navigatedBack = false;
        if (_viewModel.IsMedia)//go back to WebView from Media
        {
            navigatedBack = _viewModel.HideMedia();
            _nativeWebEventService.MediaClosed();
        }
        else
        {
            long currentTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            if (_nativeWebEventService.CanGoBack())//go back to previous web page
            {
                _nativeWebEventService.GoBack();
                navigatedBack = true;
            }
            else if (currentTime - lastPress > 3500)//if no pages to go back to then show toast
            {
                Toast.Make("Press back again to close the app", ToastDuration.Short, 14).Show();
                lastPress = currentTime;
                navigatedBack = true;
            }
        }
        return navigatedBack;
    }

    /// <summary>
    /// Runs script only when the current source is a URL that the navigation service accepts as an
    /// app domain, and evaluates it on the main thread. Errors inside the main-thread work are
    /// logged there, while the outer catches cover only scheduling or reading the source.
    /// </summary>
    private void OnInvokeJavascript(object? sender, string javascriptCode)
    {
        try
        {
            if (this != null && this?.Source != null)
            {
                var source = this.Source;
                if (source is UrlWebViewSource urlSource && _webViewNavigationService.IsGartetroDomain(urlSource.Url))
                {
                    try
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (javascriptCode.StartsWith(Constants.JavascriptCallbackMethodName))
                                {
                                    // Code that calls the callback method is wrapped in a check
                                    // that the method exists on window; for example, a call N(1)
                                    // to a callback named N becomes if(window.N){ N(1) }, so it
                                    // runs only if the page has defined N.
                                    javascriptCode = $"if(window.{Constants.JavascriptCallbackMethodName}){{ {javascriptCode} }}";
                                }

                                _logger.LogDebug("JIT: Invoke Javascript {js}", javascriptCode);
                                await EvaluateJavaScriptAsync(javascriptCode);
                            }
                            catch (Exception jse)
                            {
                                _logger.LogError(jse, "Failed to invoke javascript: URL = {url}, CODE = {js}", source!, javascriptCode);
                            }
                        });
                    }
                    catch (Exception me)
                    {
                        _logger.LogError(me, "Failed to invoke javascript on main thread: URL = {url}, CODE = {js}", source!, javascriptCode);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to access and invoke javascript: URL = {url}, CODE = {js}", this?.Source!, javascriptCode);
        }
    }
}
