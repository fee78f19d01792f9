using Gartetro.Native.Enums;
using Gartetro.Native.Services.Implementations;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Tests;

/// <summary>
/// One test a job of the app, from its start on the device, reading what the page, the screen or
/// the device log receives.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Prefix of the log line for a script the app runs to call back into the page; a test appends
    /// area.method, so Script + "push.newPushToken('" matches a new push token handed to the page's
    /// push area.
    /// </summary>
    private const string Script = "script: if(window.NativeBridgeCallback){ NativeBridgeCallback.";

    [Fact]
    public void Launch_ShowsSplashUntilThePageIsReady()
    {
        // Without a basic_appIsReady call from the page the splash stays up, here still after 700
        // ms; only that call, made at the next step, replaces it with the web view.
        using var device = new TestDevice().Run("launch", "wait 700");

        var splash = device.Screen();
        Assert.Contains("image SplashImage", splash);
        Assert.Contains("spinner", splash);
        Assert.Contains("label \"Powered by gartetro\"", splash);
        Assert.Contains("label \"1.0.0 (1)\"", splash);
        Assert.DoesNotContain("web view", splash);

        device.Run("call basic_appIsReady {}");
        Assert.Contains($"web view {TestDevice.AppUrl}", device.Screen());

        // A page outside the app shows once it has finished, the logout page after 3000 ms.
        TestDevice.Server.Pages["http://login.gartetroapp.example/account/logout"] = new(200, TestDevice.AppPage);
        device.Run("tap http://login.gartetroapp.example/account/logout");
        Assert.Contains("spinner", device.Screen());
        // 3500 ms clears the 3000 ms delay with room to spare; the spinner checked just before
        // shows the splash is back while the outside page waits.
        device.Run("wait 3500");
        Assert.Contains("web view", device.Screen());
    }

    [Fact]
    public void LoadErrors_RetryThreeTimesThenShowTheErrorUntilReloadOrTheNetworkComesBack()
    {
        using var device = new TestDevice();
        // Set before launch so the very first load already fails; every load answers 500 until the
        // page is replaced below.
        TestDevice.Server.Pages[TestDevice.AppUrl] = new(500, "down");
        device.Run("launch", "wait 300");

        // Four loads with status 500, the first and three retries, after which the error label and
        // the Reload button replace the spinner.
        Assert.Equal(4, device.Take().Split('\n').Count(l => l.StartsWith($"web view: loaded {TestDevice.AppUrl} (500")));
        var error = device.Screen();
        Assert.Contains("label \"Internal Server Error\", button \"Reload\"", error);
        Assert.DoesNotContain("spinner", error);

        device.Run("press Reload", "wait 100");
        // Reload starts a new round of the same four loads; the count is 4 again because the
        // earlier Take dropped the first round's lines.
        Assert.Equal(4, device.Take().Split('\n').Count(l => l.StartsWith($"web view: loaded {TestDevice.AppUrl} (500")));

        TestDevice.Server.Pages[TestDevice.AppUrl] = new(200, TestDevice.AppPage);
        // Dropping and restoring the network reloads without a press, and with the page now
        // answering 200 the spinner shows again, as at launch.
        device.Run("network off", "network on", "wait 100");
        Assert.Contains($"web view: loaded {TestDevice.AppUrl} (200", device.Take());
        Assert.Contains("spinner", device.Screen());
    }

    [Fact]
    public void LinkPolicy_KeepsAppLinksAndOpensOthersOutside()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // An address of the app's domain stays in the web view.
        device.Run("tap http://demo.gartetroapp.example/orders");
        Assert.Contains("web view: loaded http://demo.gartetroapp.example/orders", device.Take());

        // An outside https address goes to a VIEW intent for another app, and the web view loads
        // nothing.
        device.Run("tap https://www.example.org/news");
        var external = device.Take();
        Assert.Contains("activity started: Intent { act=android.intent.action.VIEW dat=https://www.example.org/news", external);
        Assert.DoesNotContain("web view: load", external);

        // A mailto link is handed to the launcher.
        device.Run("tap mailto:someone@example.org");
        Assert.Contains("launcher: mailto:someone@example.org", device.Take());
    }

    [Fact]
    public void Back_AsksForASecondPressThenClosesTheApp()
    {
        using var device = new TestDevice().LaunchReady();

        device.Take();
        // The first back press only shows the toast; the second closes the app.
        device.Run("back");
        Assert.Contains("toast: Press back again to close the app", device.Take());

        device.Run("back");
        Assert.Contains("app closed", device.Take());
    }

    [Fact]
    public void BridgeBasic_AnswersThePage()
    {
        // Bridge calls are answered while the splash is still up, so the page need not be ready
        // first.
        using var device = new TestDevice().Run("launch");
        device.Take();

        device.Run("call basic_getAvailableMethods", "call basic_getAppInfo", "call basic_readyForWebClientConfiguration");
        var answers = device.Take();
        // getAvailableMethods lists each method with its area and parameters, here appIsReady of
        // area basic with its statusBar parameter.
        Assert.Contains("{\"Method\":{\"MethodName\":\"appIsReady\",\"Area\":\"basic\"},\"Description\":null,\"Parameters\":[{\"Name\":\"statusBar\"", answers);
        Assert.Contains("\"AppVersion\":\"1.0.0\",\"AppIdentifier\":\"com.gartetro.native\"", answers);
        // readyForWebClientConfiguration answers by setting a flag on IApplicationEventService,
        // read here from the service itself.
        Assert.True(device.Service<IApplicationEventService>().IsReadyForWebClientConfiguration);

        // appIsReady with a statusBar object both sets the bar's colour and takes the splash down.
        device.Run("call basic_appIsReady '{\"statusBar\":{\"background\":\"#102030\"}}'");
        Assert.Contains("status bar colour: #102030", device.Take());
        Assert.Contains("web view", device.Screen());

        // reload loads the app address again.
        device.Run("call basic_reload");
        Assert.Contains($"web view: load {TestDevice.AppUrl}", device.Take());
    }

    [Fact]
    public void BridgeUser_KeepsTheLoginState()
    {
        using var device = new TestDevice().Run("launch");

        // getLoginStatus gives true after isLoggedIn even with false as its argument, so the call
        // itself marks the user logged in; isLoggedOut turns it back to false.
        device.Run("call user_isLoggedIn false", "call user_getLoginStatus");
        Assert.Contains("bridge: user_getLoginStatus returned true", device.Take());

        device.Run("call user_isLoggedOut", "call user_getLoginStatus");
        Assert.Contains("bridge: user_getLoginStatus returned false", device.Take());
    }

    [Fact]
    public void BridgeBiometric_ReportsWhatThisAndroidVersionAllows()
    {
        using var device = new TestDevice().Run("launch");
        device.Take();

        // This Android version allows no biometrics: getStatus answers UNKNOWN and savePin an
        // ERROR naming the version, while clearPin still succeeds.
        device.Run("call biometric_getStatus {\"userToken\":\"u1\"}");
        Assert.Contains("returned {\"status\":\"UNKNOWN\",\"errorMessage\":\"Unknown error.\",\"errorCode\":\"BIOMETRIC_UNKNOWN_ERROR\"", device.Take());

        device.Run("call biometric_savePin {\"userToken\":\"u1\",\"pinCode\":\"1234\"}");
        Assert.Contains("returned {\"status\":\"ERROR\",\"errorMessage\":\"Biometric is not available on android version", device.Take());

        // The web view is still behind the splash, so the page gets no prompt.
        device.Run("call biometric_getPin {\"userToken\":\"u1\"}");
        Assert.Contains("returned {\"status\":\"CANCELLED\"", device.Take());

        device.Run("call biometric_clearPin {\"userToken\":\"u1\"}");
        Assert.Contains("returned {\"status\":\"SUCCESS\"", device.Take());
    }

    [Fact]
    public void BridgePush_RegistersAndSetsBadgesAndNotifications()
    {
        // The token command gives the device push token tok-1 before the page switches push on, so
        // togglePush true can send it at once with the sender id, provider and package.
        using var device = new TestDevice().LaunchReady().Run("token tok-1");
        device.Take();

        device.Run("call push_togglePush true");
        Assert.Contains(Script + "push.newPushToken('{\"pushToken\":\"tok-1\",\"providerIdentifier\":\"sender-1\",\"provider\":\"Firebase\",\"appIdentifier\":\"com.gartetro.native\"", device.Take());

        device.Run("call push_getToken null");
        Assert.Contains("bridge: push_getToken returned {\"pushToken\":\"tok-1\"", device.Take());

        // setBadge goes out as a BADGE_COUNT_UPDATE broadcast carrying the count, the package and
        // MainActivity's class name.
        device.Run("call push_setBadge 3");
        Assert.Contains("BADGE_COUNT_UPDATE extras={badge_count=3, badge_count_package_name=com.gartetro.native, badge_count_class_name=Gartetro.Native.MainActivity}", device.Take());

        // A local push with badge 2 becomes a notification numbered 2 on the local_notification
        // channel.
        device.Run("call push_sendLocalPush {\"id\":\"l1\",\"title\":\"Hi\",\"body\":\"There\",\"badge\":2}");
        Assert.Contains("title=\"Hi\" body=\"There\" number=2 channel=local_notification", device.Take());
    }

    [Fact]
    public void BridgeScanner_ReportsScanCancelAndInvalidFormats()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // The formats come as a JSON array here and as a bare name below; both open the scanner
        // page as a modal.
        device.Run("call scanner_scanBarcode [\"code_128_reader\"]");
        Assert.Contains("modal BarcodeScannerPage", device.Screen());
        // The camera sees a Code 128 barcode; the result goes to the page's scanner callback and
        // the modal closes.
        device.Run("scan code128 ABC-123");
        Assert.Contains(Script + "scanner.scanBarcode('{\"Success\":true,\"Status\":\"scanned\",\"Result\":\"ABC-123\"}')", device.Take());
        Assert.DoesNotContain("modal", device.Screen());

        // Back on the scanner page cancels it: Success false, status cancelled and a null result.
        device.Run("call scanner_scanBarcode code_128_reader", "back");
        Assert.Contains(Script + "scanner.scanBarcode('{\"Success\":false,\"Status\":\"cancelled\",\"Result\":null}')", device.Take());

        // An empty format list is answered with invalid_formats.
        device.Run("call scanner_scanBarcode ''");
        Assert.Contains("\"Status\":\"invalid_formats\"", device.Take());
    }

    [Fact]
    public void BridgeVisual_ChangesTheStatusBar()
    {
        // A black background gets light status bar icons, and the call works before the page is
        // ready.
        using var device = new TestDevice().Run("launch", "call visual_changeStatusBar {\"background\":\"#000000\"}");

        Assert.Contains("status bar #000000 (light icons)", device.Screen());
    }

    [Fact]
    public void BridgeBrowser_OpensTheLinkInABrowser()
    {
        using var device = new TestDevice().Run("launch");
        device.Take();

        // An https link opens as a VIEW intent in the BROWSABLE category.
        device.Run("call browser_openlink https://www.example.org/");
        Assert.Contains("activity started: Intent { act=android.intent.action.VIEW cat=[android.intent.category.BROWSABLE] dat=https://www.example.org/ }", device.Take());

        // For an address of another scheme the test checks only that the call returns.
        device.Run("call browser_openlink foo://bar");
        Assert.Contains("bridge: browser_openlink returned", device.Take());
    }

    [Fact]
    public void BridgeSharing_ReportsSuccessWhenATargetIsPicked()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // The share text is the quote, a newline and the URL, sent as text/plain inside a chooser.
        device.Run("call sharing_shareOnFacebook {\"url\":\"https://demo.gartetroapp.example/x\",\"quote\":\"Look\"}");
        Assert.Contains("act=android.intent.action.CHOOSER extras={android.intent.extra.INTENT=Intent { act=android.intent.action.SEND typ=text/plain extras={android.intent.extra.TEXT=Look\\nhttps://demo.gartetroapp.example/x}", device.Take());

        // Picking a target answers the page with status success.
        device.Run("share-target");
        Assert.Contains(Script + "sharing.shareOnFacebook('{\"status\":\"success\"}')", device.Take());

        // The user closes the chooser without a target.
        var dismissed = device.Service<IGartetroSharingService>().RequestAsync(new() { Text = "Look" });
        // The request above goes through the service directly so its task can be read; result
        // 51427 cancel answers the chooser as closed, and the task must end within 5000 ms with
        // false.
        device.Run("result 51427 cancel");
        Assert.True(dismissed.Wait(5000));
        Assert.False(dismissed.Result);
    }

    [Fact]
    public void PushMessage_GoesToThePageInFrontAndToANotificationBehind()
    {
        // Logged in and in front: a data push goes to the page, its badge string "5" arrives as
        // the number 5 and as the badge broadcast, and its delivery report is posted to the
        // callback address.
        using var device = new TestDevice().LaunchReady().Run("call user_isLoggedIn true");
        device.Take();

        device.Run("push {\"data\":{\"id\":\"m1\",\"title\":\"T\",\"body\":\"B\",\"badge\":\"5\",\"deliveryReportCallback\":\"http://demo.gartetroapp.example/report/m1\"}}", "wait 200");
        var inFront = device.Take();
        Assert.Contains(Script + "push.messageRecieved('{\"id\":\"m1\",\"title\":\"T\",\"body\":\"B\",\"badge\":5", inFront);
        Assert.Contains("badge_count=5", inFront);
        // Polled for up to 5000 ms, as the report can reach the server after the push command
        // returns.
        Assert.True(SpinWait.SpinUntil(() => TestDevice.Server.Requests.Any(r => r.Method == "POST" && r.Url == "http://demo.gartetroapp.example/report/m1"), 5000));

        // Paused, the app shows the notification part's title and body as a notification and calls
        // nothing on the page.
        device.Run("pause", "push {\"data\":{\"id\":\"m2\"},\"notification\":{\"title\":\"T2\",\"body\":\"B2\"}}");
        var behind = device.Take();
        Assert.Contains("title=\"T2\" body=\"B2\"", behind);
        Assert.DoesNotContain("push.messageRecieved", behind);

        // An image entry becomes the large icon; one that can't be had leaves it out.
        TestDevice.Server.Pages["http://demo.gartetroapp.example/logo.gif"] = new(200, "GIF89a", "image/gif");
        device.Run("push {\"data\":{\"id\":\"m3\",\"title\":\"T3\",\"image\":\"http://demo.gartetroapp.example/logo.gif\"}}",
            "push {\"data\":{\"id\":\"m4\",\"title\":\"T4\",\"image\":\"no url\"}}");
        // A missing body or badge gives an empty body and number 0; T4's line runs from the
        // package straight to content-intent, so it carries no large-icon.
        var images = device.Take();
        Assert.Contains("title=\"T3\" body=\"\" number=0 channel=local_notification package=com.gartetro.native large-icon", images);
        Assert.Contains("title=\"T4\" body=\"\" number=0 channel=local_notification package=com.gartetro.native content-intent", images);

        // After togglePush false a push no longer reaches the page, even with the app in front.
        device.Run("resume", "call push_togglePush false", "push {\"data\":{\"id\":\"m5\",\"title\":\"T5\"}}");
        Assert.DoesNotContain("push.messageRecieved", device.Take());
    }

    [Fact]
    public void NewToken_ReachesTheReadyPageOfALoggedInUser()
    {
        using var device = new TestDevice().LaunchReady().Run("call user_isLoggedIn true");
        device.Take();

        // A new token reaches the page of a logged-in user with a ready page, with no togglePush
        // call first.
        device.Run("token tok-2");
        Assert.Contains(Script + "push.newPushToken('{\"pushToken\":\"tok-2\"", device.Take());
    }

    [Fact]
    public void PauseAndResume_ReachThePage()
    {
        using var device = new TestDevice().Run("launch");
        device.Take();

        // Pause and resume each reach the page through its basic area; the resume payload carries
        // a null deviceId and a date.
        device.Run("pause", "resume");
        var log = device.Take();
        Assert.Contains(Script + "basic.onAppPause('", log);
        Assert.Contains(Script + "basic.onAppResume('{\"deviceId\":null,\"date\":\"", log);
    }

    [Fact]
    public void FileUpload_AsksForTheCameraThenHandsThePickedFilesToThePage()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // An image upload first asks for the camera and storage, with request code 14213.
        device.Run("upload image/*");
        Assert.Contains("permission request 14213: android.permission.CAMERA, android.permission.WRITE_EXTERNAL_STORAGE", device.Take());

        device.Run("permission 14213 grant");
        // On grant the chooser offers a camera capture as an initial intent; flg=0x3 is the read
        // and write URI permission flags, 0x1 | 0x2.
        Assert.Contains("android.intent.extra.INITIAL_INTENTS=[Intent { act=android.media.action.IMAGE_CAPTURE flg=0x3", device.Take());

        // The content URI picked in result 51426 is handed to the page.
        device.Run("result 51426 ok content://media/external/images/1");
        Assert.Contains("page received files: content://media/external/images/1", device.Take());

        // For a PDF with several files allowed, cancelling the picker hands the page no files.
        device.Run("upload application/pdf multiple", "result 51426 cancel");
        Assert.Contains("page received no files", device.Take());
    }

    [Fact]
    public void FileDownload_AsksForStorageThenDownloadsWithTheCookies()
    {
        const string url = "http://demo.gartetroapp.example/files/get?id=7";
        // Set before the device is made, while the app page set below adds a session cookie that
        // the download must send.
        TestDevice.Server.Pages[url] = new(200, "%PDF-report", "application/pdf");
        using var device = new TestDevice();
        TestDevice.Server.Pages[TestDevice.AppUrl] = new(200, TestDevice.AppPage, Headers: "Set-Cookie: session=abc; Path=/\r\n");
        device.LaunchReady().Take();

        // The download command gives the URL, a Content-Disposition with the file name and the
        // MIME type; storage permission is asked first, with code 14214.
        device.Run("download " + url + " 'attachment; filename=\"report.pdf\"' application/pdf");
        Assert.Contains("permission request 14214: android.permission.WRITE_EXTERNAL_STORAGE", device.TakeUntil("permission request"));

        device.Run("permission 14214 grant");
        // After the grant the file is saved under the device folder's storage/Download with the
        // name from Content-Disposition, and its request carried the cookie from the app page.
        Assert.Equal("%PDF-report", File.ReadAllText(Path.Combine(device.Folder, "storage", "Download", "report.pdf")));
        Assert.Contains(TestDevice.Server.Requests, r => r.Url == url && r.Headers.Contains("Cookie: session=abc"));
    }

    [Fact]
    public void Multibrand_StoresTheBrandAtLoginAndClearsItOnLogout()
    {
        const string brand = "http://brand.gartetroapp.example/";
        // The default app address, the brand and the login page all answer with the app page.
        foreach (var page in new[] { "http://app.gartetroapp.example/", brand, "http://login.gartetroapp.example/account/login" })
        {
            TestDevice.Server.Pages[page] = new(200, TestDevice.AppPage);
        }

        string folder;
        using (var first = new TestDevice(multibranded: true).Run("launch"))
        {
            first.Run("tap http://login.gartetroapp.example/connect/authorize/callback?redirect_uri=http%3A%2F%2Fbrand.gartetroapp.example%2Fsignin");
            folder = first.Folder;
        }

        // A new device on the same folder starts at the stored brand.
        using var next = new TestDevice(folder, multibranded: true).Run("launch");
        Assert.Contains($"web view: load {brand}", next.Take());

        // Reaching the login page counts as logout: the badge is reset to 0 and the next launch
        // goes back to the default app address.
        next.Run("tap http://login.gartetroapp.example/account/login");
        Assert.Contains("badge_count=0", next.Take());

        using var afterLogout = new TestDevice(folder, multibranded: true).Run("launch");
        Assert.Contains("web view: load http://app.gartetroapp.example/", afterLogout.Take());
    }

    [Fact]
    public void DeepLink_LoadsTheLinkedAppPageAtLaunchAndWhileRunning()
    {
        // A launch with a link of the app's domain loads that address.
        using var device = new TestDevice().Run("launch http://demo.gartetroapp.example/#/orders");
        Assert.Contains("web view: loaded http://demo.gartetroapp.example/#/orders (200 OK)", device.Take());

        device.Run("open http://demo.gartetroapp.example/#/invoices");
        Assert.Contains("web view: loaded http://demo.gartetroapp.example/#/invoices (200 OK)", device.Take());

        // An outside address opened this way loads nothing in the web view.
        device.Run("open https://www.example.org/");
        Assert.DoesNotContain("web view: load", device.Take());

        // A link opened while the error screen shows replaces it.
        using var failed = new TestDevice();
        TestDevice.Server.Pages[TestDevice.AppUrl] = new(500, "down");
        TestDevice.Server.Pages["http://demo.gartetroapp.example/orders"] = new(200, TestDevice.AppPage);
        // The launch fails on the 500 page and shows the error; opening the link then loads the
        // working page, and appIsReady puts it in front.
        failed.Run("launch", "wait 300", "open http://demo.gartetroapp.example/orders", "call basic_appIsReady {}", "wait 100");
        Assert.Contains("web view http://demo.gartetroapp.example/orders", failed.Screen());
    }

    [Fact]
    public void Keyboard_MovesTheWebViewsBottomMargin()
    {
        using var device = new TestDevice().LaunchReady().Run("keyboard 300");

        // The keyboard's height above the 48 px navigation bar.
        Assert.Contains("margin 0,0,0,252", device.Screen());

        // Hiding the keyboard puts the margin back to 0.
        device.Run("keyboard hide");
        Assert.Contains("margin 0,0,0,0", device.Screen());
    }

    [Fact]
    public void Layout_MovesTheLogoByTheInsetsAndTellsTheOrientation()
    {
        using var device = new TestDevice().Run("launch", "size 915 412");

        // Half of the 48 px bottom bar less the 24 px status bar.
        Assert.Contains("image SplashImage moved 0,12", device.Screen());
        // 915 by 412 is wider than high, so the orientation is Landscape; Orientation is read on
        // the concrete DeviceOrientationService.
        Assert.Equal(AppScreenOrientation.Landscape, ((DeviceOrientationService)device.Service<IDeviceOrientationService>()).Orientation);
    }

    [Fact]
    public void Geolocation_AnswersThePagesPromptWithTheLocationSetting()
    {
        using var device = new TestDevice().LaunchReady();
        device.Take();

        // A location prompt from an app origin is answered allowed, following the location
        // setting.
        device.Run("geolocation http://demo.gartetroapp.example");
        Assert.Contains("geolocation http://demo.gartetroapp.example: allowed", device.Take());
    }
}
