/*
 * Checks the app's rules by launching it on a TestDevice, resolving its services from the running
 * app and asserting on their results. Most tests call the services directly. A few drive the
 * device with commands, then read its log through Take or the PageServer's recorded requests. Each
 * test builds its own device inside a using block, so the device's log subscription ends with the
 * test.
 */
using System.Globalization;
using Gartetro.Native.Converters;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Platforms.Android.WebViewExtensions;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Services.Implementations;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.ViewModels;
using Gartetro.Native.Views;
using Microsoft.Extensions.Logging;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Gartetro.Native.Tests;

/// <summary>
/// The rules that the jobs rest on, each part through the services of the launched app.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// The hash-routed start page, used as the current page for navigation decisions.
    /// </summary>
    private const string Home = "http://demo.gartetroapp.example/#/";

    [Fact]
    public void WebViewNavigation_DecidesWhereALinkOpens()
    {
        // "launch" starts the app, which Service needs to resolve anything from the app's
        // services.
        using var device = new TestDevice().Run("launch");
        var navigation = device.Service<IWebViewNavigationService>();
        // Defaults the click to a user action made from Home, so each case below varies only what
        // it names.
        WebViewNavigationType Type(string url, bool? isUserAction = true) => navigation.GetNavigationType(url, Home, isUserAction);

        // A non-URL string and a tel: link both leave the app.
        Assert.Equal(WebViewNavigationType.External, Type("no url"));
        Assert.Equal(WebViewNavigationType.External, Type("tel:+4512345678"));
        // An app-domain link still opens externally when its query asks for it, here with the
        // value in capitals and no user action.
        Assert.Equal(WebViewNavigationType.External, Type("http://demo.gartetroapp.example/doc?External=TRUE", false));
        Assert.Equal(WebViewNavigationType.Stay, Type("https://www.example.org/", false));
        // The same foreign URL stays when the flag is false but leaves when it is null, so null is
        // its own case and not the same as false.
        Assert.Equal(WebViewNavigationType.External, Type("https://www.example.org/", null));
        // A user's click to another page on the same foreign host stays in the web view.
        Assert.Equal(WebViewNavigationType.Stay, navigation.GetNavigationType("https://www.example.org/b", "https://www.example.org/a", true));
        Assert.Equal(WebViewNavigationType.Stay, Type("http://files.demo.gartetroapp.example/"));
        Assert.Equal(WebViewNavigationType.Stay, Type("https://media.gartetrotest.example/"));
        Assert.Equal(WebViewNavigationType.Stay, Type("https://eu.login.microsoftonline.com/"));
        // Only the listed domains stay; another customer's host is sent out.
        Assert.Equal(WebViewNavigationType.External, Type("https://customer-a.example/"));
    }

    [Fact]
    public void WebViewNavigation_AllowsBackOnlyAwayFromHomeAndLogin()
    {
        using var device = new TestDevice().Run("launch");
        var navigation = device.Service<IWebViewNavigationService>();

        // With the first flag false, back is refused whatever the URLs.
        Assert.False(navigation.IsBackNavigationAllowed(false, "http://demo.gartetroapp.example/a", Home));
        // A current value that is not a URL, with a null second URL, still allows back.
        Assert.True(navigation.IsBackNavigationAllowed(true, "not a url", null!));
        // Home, a startpage path and the hash login route each count as a place back must not
        // leave.
        Assert.False(navigation.IsBackNavigationAllowed(true, Home, "http://demo.gartetroapp.example/a"));
        Assert.False(navigation.IsBackNavigationAllowed(true, "http://demo.gartetroapp.example/startpage", "http://demo.gartetroapp.example/a"));
        Assert.False(navigation.IsBackNavigationAllowed(true, "http://demo.gartetroapp.example/#/login", "http://demo.gartetroapp.example/a"));
        // A blank or login-host second URL also refuses back.
        Assert.False(navigation.IsBackNavigationAllowed(true, "http://demo.gartetroapp.example/a", " "));
        Assert.False(navigation.IsBackNavigationAllowed(true, "http://demo.gartetroapp.example/a", "http://login.gartetroapp.example/account/login"));
        // Going back from a deeper hash route to its parent is allowed.
        Assert.True(navigation.IsBackNavigationAllowed(true, "http://demo.gartetroapp.example/#/orders/2", "http://demo.gartetroapp.example/#/orders"));
    }

    [Fact]
    public void WebViewNavigation_RecognisesTheDomains()
    {
        using var device = new TestDevice().Run("launch");
        var navigation = device.Service<IWebViewNavigationService>();

        // The bare gartetroapp.example host fails while a subdomain of gartetrodev.example passes,
        // so a subdomain is required.
        Assert.False(navigation.IsGartetroDomain("http://gartetroapp.example/"));
        Assert.True(navigation.IsGartetroDomain("http://other.gartetrodev.example/"));
        Assert.True(navigation.IsGartetroAppDomain("http://demo.gartetroapp.example/x"));
        // The app domain means the configured app host only, not any sibling subdomain.
        Assert.False(navigation.IsGartetroAppDomain("http://other.gartetroapp.example/"));
        Assert.False(navigation.IsGartetroAppDomain("no url"));
        Assert.True(navigation.IsAllowedExternalDomain("https://login.microsoftonline.com/"));
        // "evillogin." does not pass for "login.", so the host must match on a label boundary.
        Assert.False(navigation.IsAllowedExternalDomain("https://evillogin.microsoftonline.com/"));
        Assert.True(navigation.IsGartetroMediaDomain("https://media.gartetroapp.example/download/1", "download"));
        Assert.False(navigation.IsGartetroMediaDomain("https://media.gartetroapp.example/view/1", "download"));
        // The media check needs both the path segment and the exact host; a host that only begins
        // with the media host fails.
        Assert.False(navigation.IsGartetroMediaDomain("https://media.gartetroapp.example.evil.example/download/1", "download"));
        // A logout page is recognised on the login host whatever its query, and not on the app
        // host.
        Assert.True(navigation.IsLogoutPage("http://login.gartetroapp.example/account/logout?x=1"));
        Assert.False(navigation.IsLogoutPage("http://demo.gartetroapp.example/account/logout"));
        // URIs differing only in letter case of path and query count as equal.
        Assert.True(navigation.IsUriEqual(new UrlWebViewSource { Url = "http://demo.gartetroapp.example/A?B=1" }, new UrlWebViewSource { Url = "http://demo.gartetroapp.example/a?b=1" }));
        Assert.True(navigation.IsNavigationToApp(new Uri("http://login.gartetroapp.example/"), new Uri(Home)));
        Assert.True(navigation.IsNavigationAwayFromApp(new Uri(Home), new Uri("https://www.example.org/")));
    }

    [Fact]
    public void ApplicationNavigation_FindsTheBrandAndKeepsItThroughTheCallback()
    {
        // Multibranded settings start from app.gartetroapp.example, so a brand found later is
        // visible as a change.
        using var device = new TestDevice(multibranded: true).Run("launch");
        var navigation = device.Service<IApplicationNavigationService>();
        var appService = device.Service<IAppService>();
        var configuration = device.Service<AppConfiguration>();

        // The current app URI becomes the requested URL's scheme and host, while PreviousUri keeps
        // the full URL.
        navigation.OnPageRequested("http://login.gartetrotest.example/login/idserver", saveAsPreviousUri: true);
        Assert.Equal("http://login.gartetrotest.example/", appService.GetCurrentAppUri(configuration)!.ToString());
        Assert.Equal("http://login.gartetrotest.example/login/idserver", navigation.PreviousUri!.ToString());

        navigation.OnPageRequested("http://login.gartetroapp.example/connect/authorize/callback?client=1&redirect_uri=http%3A%2F%2Fbrand.gartetroapp.example%2Fsignin%3Fa%3D1");
        Assert.Equal("http://brand.gartetroapp.example/", appService.GetCurrentAppUri(configuration)!.ToString());

        // Leaving for login counts as a logout only once a brand is the current app.
        configuration.CurrentAppUri = new Uri("http://brand.gartetroapp.example/");
        // Loading the authorize callback keeps the cached brand; loading the account login page
        // afterwards clears it.
        navigation.OnPageLoaded("http://login.gartetroapp.example/connect/authorize/callback?x=1");
        Assert.Equal("http://brand.gartetroapp.example/", Preferences.Default.Get<string?>("CACHE_CurrentAppUri", null));
        navigation.OnPageLoaded("http://login.gartetroapp.example/account/login");
        Assert.Null(Preferences.Default.Get<string?>("CACHE_CurrentAppUri", null));
    }

    [Fact]
    public void ApplicationEvents_QueuePushUntilTheUserIsReady()
    {
        using var device = new TestDevice().Run("launch");
        var events = device.Service<IApplicationEventService>();
        var received = new List<string>();
        events.OnPushMessageRecieved += (s, m) => received.Add(m.Id + m.Title);
        events.OnPushTokenRefreshed += (s, t) => received.Add(t);

        // Sent before any login, this token never reaches a handler, even after the user is ready.
        events.PushTokenRefreshed("dropped: push is off until login");
        device.Service<IUserService>().RegisterLogin(true);
        events.PushMessageRecieved(new PushNotificationMessageModel("a") { Title = "1" });
        events.PushMessageRecieved(new PushNotificationMessageModel("b") { Title = "2" });
        // The second message with id "a" replaces the first, and the replacement is delivered
        // after "b": the order is b2, a3, t1.
        events.PushMessageRecieved(new PushNotificationMessageModel("a") { Title = "3" });
        events.PushTokenRefreshed("t1");
        Assert.Empty(received);

        events.UserIsReady(true);
        Assert.Equal(["b2", "a3", "t1"], received);

        // The queue is drained by the first call, so a repeat delivers nothing.
        events.UserIsReady(true);
        Assert.Equal(3, received.Count);

        events.AppIsReady();
        // Once the app is ready, a refreshed token reaches the handler straight away.
        events.PushTokenRefreshed("t2");
        Assert.Equal("t2", received[^1]);
    }

    [Fact]
    public void ApplicationEvents_AcceptOnlyAppLinksAndKeepTheStartupLinkOnce()
    {
        using var device = new TestDevice().Run("launch");
        var events = device.Service<IApplicationEventService>();
        var fallback = new UrlWebViewSource { Url = TestDevice.AppUrl };

        // A link outside the app is refused at startup and leaves the fallback untouched, returned
        // as the same object.
        Assert.False(events.AppOpenedFromUrl(new Uri("https://www.example.org/"), isStartup: true));
        Assert.Same(fallback, events.GetStartupUri(fallback));

        Assert.True(events.AppOpenedFromUrl(new Uri("http://demo.gartetroapp.example/#/orders"), isStartup: true));
        // An accepted startup link is handed out once; the next call returns the fallback again.
        Assert.Equal("http://demo.gartetroapp.example/#/orders", ((UrlWebViewSource)events.GetStartupUri(fallback)).Url);
        Assert.Same(fallback, events.GetStartupUri(fallback));
    }

    [Fact]
    public void UserService_ReadsTheObsoleteKeysAndDefaults()
    {
        using var device = new TestDevice().Run("launch");
        var user = device.Service<IUserService>();

        // Without stored values the user is logged out and allows push.
        Assert.False(user.IsLoggedIn);
        Assert.True(user.AllowsPushNotifications);
        // The older keys are still read when nothing newer is stored.
        Preferences.Default.Set("IsUserLoggedIn", true);
        Preferences.Default.Set("AllowPushNotification", false);
        Assert.True(user.IsLoggedIn);
        Assert.False(user.ShowPushNotifications);

        // Registering a login removes the old key and turns push display back on.
        user.RegisterLogin(true);
        Assert.False(Preferences.Default.ContainsKey("IsUserLoggedIn"));
        Assert.True(user.ShowPushNotifications);

        // Once the newer value exists, the old key no longer changes the result.
        Preferences.Default.Set("IsUserLoggedIn", false);
        Assert.True(user.IsLoggedIn);

        user.RegisterLogOut();
        Assert.False(user.IsLoggedIn);
        Assert.False(user.ShowPushNotifications);
    }

    [Fact]
    public void AppService_ComparesVersionsPartByPart()
    {
        using var device = new TestDevice().Run("launch");
        var app = device.Service<IAppService>();

        // Parts compare as numbers, so 10 is ahead of 9. A missing part counts as 0 and "1.2"
        // equals "1.2.0"; a non-numeric part also counts as 0.
        Assert.Equal(AppVersionCompareState.Ahead, app.CompareVersion("1.2.10", "1.2.9"));
        Assert.Equal(AppVersionCompareState.Behind, app.CompareVersion("1.1.9", "1.2"));
        Assert.Equal(AppVersionCompareState.Same, app.CompareVersion("1.2", "1.2.0"));
        Assert.Equal(AppVersionCompareState.Same, app.CompareVersion("1.x", "1.0"));
        Assert.Equal(AppVersionCompareState.Ahead, app.CompareWithAppVersion("1.0.1"));
    }

    [Fact]
    public void PageScripts_EscapeValuesInsideTheQuotedLiteral()
    {
        using var device = new TestDevice().Run("launch");
        var events = device.Service<INativeWebEventService>();
        var scripts = new List<string>();
        events.OnInvokeJavascript += (s, script) => scripts.Add(script);

        events.InvokeJavascriptMethodWithStringValue("a.b", "it's \"x\"\n");
        events.InvokeJavascriptMethodWithStringValue("a.b", null!);
        // Objects are serialised to JSON with lower-case property names. The JSON keeps its own
        // quotes, while the backslashes of its escapes are doubled so they survive inside the
        // literal.
        events.InvokeJavascriptMethodWithValue("a.b", new FacebookShareResultModel("it's \"x\"\n"));
        events.InvokeJavascriptMethodWithJsonValue("a.b", new { Name = "o'k" });
        // Every call is prefixed with "NativeBridgeCallback."; without a value the parentheses
        // stay empty.
        events.InvokeJavascriptMethod("a.b");

        Assert.Equal(
            [
                @"NativeBridgeCallback.a.b('it\u0027s \u0022x\u0022\n');",
                "NativeBridgeCallback.a.b('');",
                @"NativeBridgeCallback.a.b('{""status"":""it\\u0027s \\u0022x\\u0022\\n""}');",
                @"NativeBridgeCallback.a.b('{""name"":""o\\u0027k""}');",
                "NativeBridgeCallback.a.b();"
            ],
            scripts);
    }

    [Fact]
    public void HttpService_ReadsTheHeadersAndQueries()
    {
        using var device = new TestDevice().Run("launch");
        var http = device.Service<IHttpService>();

        // A quoted filename is unquoted; a malformed or missing Content-Disposition gives null.
        Assert.Equal("report.pdf", http.GetContentDisposition(new Dictionary<string, string> { ["Content-Disposition"] = "attachment; filename=\"report.pdf\"" }).FileName);
        Assert.Null(http.GetContentDisposition(new Dictionary<string, string> { ["Content-Disposition"] = ";;" }));
        Assert.Null(http.GetContentDisposition(new Dictionary<string, string>()));
        Assert.Equal(42, http.GetContentLength(new Dictionary<string, string> { ["Content-Length"] = "42" }));
        // A non-numeric Content-Length gives null rather than throwing, as does a relative path
        // given to ConvertToUri.
        Assert.Null(http.GetContentLength(new Dictionary<string, string> { ["Content-Length"] = "many" }));
        Assert.Null(http.GetContentType(new Dictionary<string, string>()));
        Assert.Null(http.ConvertToUri("relative/path"));

        // The leading "?" is skipped and values are URL-decoded. Keys are looked up regardless of
        // case, and a key with no "=" is still present.
        var query = HttpService.ParseQueryString("?a=1&redirect_uri=http%3A%2F%2Fx.example%2F%3Fb%3D2&c");
        Assert.Equal("http://x.example/?b=2", query["REDIRECT_URI"]);
        Assert.True(query.ContainsKey("c"));
    }

    [Fact]
    public void Scanner_MapsTheFormatNamesAndFallsBackToAll()
    {
        using var device = new TestDevice().Run("launch");
        var scanner = device.Service<IZXingScannerService>();
        BarcodeFormat Formats(params string[] names) => ((CameraBarcodeReaderView)scanner.CreateBarcodeScanner(names).Content).Options.Formats;

        // Several reader names can map to one format, as both code_39 names do to Code39, and the
        // results are OR-ed into one flags value.
        Assert.Equal(BarcodeFormat.Code39 | BarcodeFormat.Ean8, Formats("code_39_reader", "code_39_vin_reader", "ean_8_reader"));
        Assert.Equal(BarcodeFormat.QrCode, Formats("QrCode", "qr_reader"));
        // A list with no known name falls back to this set of eight formats.
        Assert.Equal(
            BarcodeFormat.Code128 | BarcodeFormat.Ean13 | BarcodeFormat.Ean8 | BarcodeFormat.Code39 | BarcodeFormat.Codabar | BarcodeFormat.UpcA | BarcodeFormat.UpcE | BarcodeFormat.Code93,
            Formats("bogus"));
    }

    [Fact]
    public void WebViewClient_RetriesTheMainPageAndShowsOtherErrorsByKind()
    {
        using var device = new TestDevice().Run("launch");
        var viewModel = device.Service<GartetroViewViewModel>();
        var client = new GartetroWebViewClient(device.Service<GartetroWebView>(), viewModel, device.Service<IApplicationNavigationService>(),
            device.Service<IWebViewNavigationService>(), device.Service<ILogger<ApplicationLog>>(), device.Service<IHttpService>());
        // Runs the handler on the main thread and blocks until it finishes, with -2 as the error
        // code in every call.
        void Error(AdvancedWebViewClientErrorType type, string description, string url) =>
            MainThread.InvokeOnMainThreadAsync(() => client.OnPageError(type, -2, description, url, null!)).Wait();
        // Clears the launch log so the reload count below covers only these errors.
        device.Take();

        // A cache miss on the main page, a 404 for an image and a failed script all pass without
        // showing an error.
        Error(AdvancedWebViewClientErrorType.GeneralError, "net::ERR_CACHE_MISS", TestDevice.AppUrl);
        Error(AdvancedWebViewClientErrorType.HttpError, "Not Found", "http://demo.gartetroapp.example/missing.png");
        Error(AdvancedWebViewClientErrorType.GeneralError, "net::ERR_FAILED", "http://demo.gartetroapp.example/script.js");
        Assert.False(viewModel.HasError);

        // Connection resets on the main page are first answered by reloading, three times; the
        // fourth shows the error with the raw description.
        for (var i = 0; i < 3; i++)
        {
            Error(AdvancedWebViewClientErrorType.GeneralError, "net::ERR_CONNECTION_RESET", TestDevice.AppUrl);
        }

        Assert.False(viewModel.HasError);
        Error(AdvancedWebViewClientErrorType.GeneralError, "net::ERR_CONNECTION_RESET", TestDevice.AppUrl);
        Assert.Equal("net::ERR_CONNECTION_RESET", viewModel.ErrorMessage);
        Assert.Equal(3, device.Take().Split('\n').Count(l => l.StartsWith("web view: reload")));

        // A lost connection on another page shows its description at once.
        Error(AdvancedWebViewClientErrorType.GeneralError, "net::ERR_INTERNET_DISCONNECTED", "http://demo.gartetroapp.example/page");
        Assert.Equal("net::ERR_INTERNET_DISCONNECTED", viewModel.ErrorMessage);

        // An SSL error shows a fixed message instead of the description.
        Error(AdvancedWebViewClientErrorType.SSLError, "Untrusted", "https://demo.gartetroapp.example/");
        Assert.Equal("Something went wrong: a network security error occurred", viewModel.ErrorMessage);
    }

    [Fact]
    public void ShowWebViewConverter_ShowsOnlyWhenNeitherLoadingNorFailed()
    {
        var converter = new ShowWebViewConverter();
        object Convert(params object[] values) => converter.Convert(values, typeof(bool), null!, CultureInfo.InvariantCulture);

        // Shown only when both inputs are false; a null input hides the view, while a non-bool
        // such as a string throws when cast.
        Assert.Equal(true, Convert(false, false));
        Assert.Equal(false, Convert(true, false));
        Assert.Equal(false, Convert(false, true));
        Assert.Equal(false, Convert(null!, false));
        Assert.Throws<InvalidCastException>(() => Convert("no", false));
    }

    [Fact]
    public void Bridge_KeepsTheAppReadyOnBadColoursAndDropsBadgesBehind()
    {
        using var device = new TestDevice().Run("launch");
        device.Take();

        // Truncated JSON for the status bar still leaves the app marked ready.
        device.Run("call basic_appIsReady '{\"statusBar\":'");
        Assert.True(device.Service<IApplicationEventService>().IsAppReady);

        // After "pause" the badge call leaves no badge line in the log.
        device.Run("pause", "call push_setBadge 4");
        Assert.DoesNotContain("badge_count=4", device.Take());
    }

    [Fact]
    public void PushMessage_IsDroppedWithoutAReportWhenPushIsOff()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // "wait 100" gives the app time to act before the log and the server's requests are
        // checked.
        device.Run("push {\"data\":{\"id\":\"m3\",\"title\":\"T\",\"deliveryReportCallback\":\"http://demo.gartetroapp.example/report/m3\"}}", "wait 100");
        Assert.DoesNotContain("push.messageRecieved", device.Take());
        // Requests is shared by every test through the single server, so this checks a URL that no
        // other test uses.
        Assert.DoesNotContain(TestDevice.Server.Requests, r => r.Url.EndsWith("/report/m3"));
    }

    [Fact]
    public void Sharing_ReportsFailureForAnEmptyShare()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // An empty share object is answered with a failed status.
        device.Run("call sharing_shareOnFacebook {}");
        Assert.Contains("sharing.shareOnFacebook('{\"status\":\"failed\"}')", device.Take());
    }
}
