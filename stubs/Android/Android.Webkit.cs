// Stand-in for Android.Webkit (Android platform): the system web view (loading pages over HTTP, history, clients, the JavaScript bridge), cookies and URLUtil.
#nullable enable
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Android.Net.Http;
using StandIn;

namespace Android.Webkit;

public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1 }

public enum ClientError
{
    Unknown = -1, HostLookup = -2, Connect = -6,
    Timeout = -8, RedirectLoop = -9, UnsupportedScheme = -10, FailedSslHandshake = -11, BadUrl = -12,
}

public enum ChromeFileChooserMode { Open = 0, OpenMultiple = 1 }

public class WebSettings : Java.Lang.Object
{
    public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 14; Pixel 7 Build/UQ1A.240105.004; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0.6099.230 Mobile Safari/537.36";
    public bool AllowFileAccess { get; set; }
    public bool AllowFileAccessFromFileURLs { get; set; }
    public bool AllowUniversalAccessFromFileURLs { get; set; }
    public bool BuiltInZoomControls { get; set; }
    public bool DisplayZoomControls { get; set; }
    public bool JavaScriptEnabled { get; set; }
    public bool DomStorageEnabled { get; set; }
    public bool DatabaseEnabled { get; set; }
    public MixedContentHandling MixedContentMode { get; set; }
    public bool GeolocationEnabled { get; private set; } = true;
    public void SetSupportMultipleWindows(bool support) { }
    public void SetGeolocationEnabled(bool enabled) => GeolocationEnabled = enabled;
}

public interface IWebResourceRequest
{
    Android.Net.Uri Url { get; }
    bool HasGesture { get; }
}

internal sealed class WebResourceRequest(string url, bool hasGesture) : Java.Lang.Object, IWebResourceRequest
{
    public Android.Net.Uri Url { get; } = Android.Net.Uri.Parse(url);
    public bool HasGesture { get; } = hasGesture;
}

public class WebResourceError : Java.Lang.Object
{
    internal WebResourceError(ClientError errorCode, string description) { ErrorCode = errorCode; Description = description; }
    public ClientError ErrorCode { get; }
    public string Description { get; }
}

public class WebResourceResponse : Java.Lang.Object
{
    internal WebResourceResponse(int statusCode, string reasonPhrase) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; }

    public int StatusCode { get; }
    public string ReasonPhrase { get; }
}

/// <summary>The app's answer to a TLS error: cancel the load.</summary>
public class SslErrorHandler : Java.Lang.Object
{
    internal bool? Proceeded { get; private set; }
    public void Cancel() => Proceeded = false;
}

public interface IValueCallback
{
    void OnReceiveValue(Java.Lang.Object value);
}

public interface IDownloadListener
{
    void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
}

public interface IJavascriptInterface : Java.Lang.Annotation.IAnnotation { }

/// <summary>Marks a method the page may call through the bridge.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class JavascriptInterfaceAttribute : Attribute { }

public class WebViewClient : Java.Lang.Object
{
    public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
    public virtual void OnPageFinished(WebView view, string url) { }
    public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
    public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
    public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
}

public class WebChromeClient : Java.Lang.Object
{
    public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
    public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }

    public abstract class FileChooserParams : Java.Lang.Object
    {
        public abstract ChromeFileChooserMode Mode { get; }
        public abstract string[] GetAcceptTypes();
    }
}

public class GeolocationPermissions : Java.Lang.Object
{
    public interface ICallback
    {
        void Invoke(string origin, bool allow, bool retain);
    }
}

/// <summary>The web view's cookies (one jar for the app's process, as Android's CookieManager).</summary>
public class CookieManager : Java.Lang.Object
{
    static CookieManager? _instance;
    public static CookieManager Instance => _instance ??= new CookieManager();
    internal CookieContainer Container { get; } = new();
    public bool AcceptCookie { get; private set; } = true;

    static CookieManager() => DeviceState.NewProcess += () => _instance = null;

    public void SetAcceptCookie(bool accept) => AcceptCookie = accept;
    public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }
    public string? GetCookie(string url) => Container.GetCookieHeader(new System.Uri(url)) is { Length: > 0 } header ? header : null;
}

public static class URLUtil
{
    static readonly Dictionary<string, string> _extensions = new()
    {
        ["text/html"] = "html", ["text/plain"] = "txt", ["text/csv"] = "csv", ["application/pdf"] = "pdf", ["application/zip"] = "zip",
        ["application/json"] = "json", ["image/png"] = "png", ["image/jpeg"] = "jpg", ["image/gif"] = "gif", ["video/mp4"] = "mp4",
        ["application/msword"] = "doc", ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"] = "docx",
        ["application/vnd.ms-excel"] = "xls", ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"] = "xlsx",
    };

    /// <summary>As Android: the Content-Disposition file name, else the URL's last path segment, else "downloadfile"; the extension follows the MIME type.</summary>
    public static string GuessFileName(string url, string? contentDisposition, string? mimeType)
    {
        string? name = null;
        if (contentDisposition != null)
        {
            var match = System.Text.RegularExpressions.Regex.Match(contentDisposition, "attachment;\\s*filename\\s*=\\s*(\"?)([^\"]*)\\1\\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success) name = match.Groups[2].Value is var n && n.LastIndexOf('/') is var i and >= 0 ? n[(i + 1)..] : match.Groups[2].Value;
        }
        if (string.IsNullOrEmpty(name))
        {
            var path = System.Uri.UnescapeDataString(url.Split('?', '#')[0]);
            if (!path.EndsWith('/') && path.LastIndexOf('/') is var slash and >= 0) name = path[(slash + 1)..];
        }
        if (string.IsNullOrEmpty(name)) name = "downloadfile";

        var dot = name.IndexOf('.');
        string? extension = null;
        if (dot < 0)
        {
            if (mimeType != null && _extensions.TryGetValue(mimeType.ToLowerInvariant(), out var ext)) extension = "." + ext;
            extension ??= mimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true ? (mimeType.Equals("text/html", StringComparison.OrdinalIgnoreCase) ? ".html" : ".txt") : ".bin";
            return name + extension;
        }
        if (mimeType != null)
        {
            var typeOfExtension = _extensions.FirstOrDefault(kv => kv.Value == name[(name.LastIndexOf('.') + 1)..].ToLowerInvariant()).Key;
            if (typeOfExtension != null && !typeOfExtension.Equals(mimeType, StringComparison.OrdinalIgnoreCase) && _extensions.TryGetValue(mimeType.ToLowerInvariant(), out var ext))
                extension = "." + ext;
        }
        return extension == null ? name : name[..name.LastIndexOf('.')] + extension;
    }
}

/// <summary>
/// The system web view. It has no page engine: LoadUrl fetches the page with an HTTP GET (the device's proxy and network apply) and reports the load
/// to its client as Android does; what a page would do (taps, bridge calls, file inputs, downloads, prompts) the device does through the methods below.
/// </summary>
public class WebView : Android.Views.View
{
    readonly List<string> _history = [];
    readonly Dictionary<string, Java.Lang.Object> _interfaces = [];
    int _index = -1;
    int _navigation;

    public WebView(Android.Content.Context context) : base(context) => AndroidSystem.WebViews.Add(this);

    public WebSettings Settings { get; } = new();
    public WebViewClient WebViewClient { get; private set; } = new();
    public WebChromeClient? WebChromeClient { get; private set; }
    internal IDownloadListener? DownloadListener { get; private set; }
    public string? Url { get; private set; }

    public void SetWebViewClient(WebViewClient client) => WebViewClient = client ?? new WebViewClient();
    public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
    public void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;
    public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;
    public void ClearCache(bool includeDiskFiles) => DeviceState.Log("web view: cache cleared");

    public void LoadUrl(string url)
    {
        DeviceState.Log($"web view: load {url}");
        Navigate(url, push: true);
    }
    public void Reload()
    {
        DeviceState.Log($"web view: reload {Url}");
        if (Url != null) Navigate(Url, push: false);
    }
    public bool CanGoBack() => _index > 0;
    public void GoBack()
    {
        if (!CanGoBack()) return;
        DeviceState.Log($"web view: back to {_history[_index - 1]}");
        Navigate(_history[--_index], push: false);
    }

    /// <summary>The script runs in the page (logged); without a page engine its result is null.</summary>
    public void EvaluateJavascript(string script, IValueCallback? resultCallback)
    {
        DeviceState.Log($"script: {script}");
        AndroidSystem.MainLooper?.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));
    }

    /// <summary>A new load replaces a pending one; the load itself starts on the main thread, as on Android.</summary>
    void Navigate(string url, bool push)
    {
        var id = Interlocked.Increment(ref _navigation);
        AndroidSystem.MainLooper?.Post(() => { if (id == _navigation) Load(Canonical(url), push, id); });
    }

    /// <summary>URLs as Chromium keeps them (http(s): lower-case host, a path of at least "/").</summary>
    static string Canonical(string url) =>
        System.Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" ? uri.AbsoluteUri : url;

    async void Load(string url, bool push, int id)
    {
        var looper = AndroidSystem.MainLooper!;
        looper.BeginOperation();
        try
        {
            var (response, error, sslError) = (default(HttpResponseMessage), default(WebResourceError), default(SslError));
            for (var redirects = 0; ; redirects++)
            {
                (response, error, sslError) = await Fetch(url);
                if (id != _navigation) return;
                if (response?.Headers.Location is not { } location || (int)response.StatusCode is < 300 or >= 400) break;
                var next = new System.Uri(new System.Uri(url), location).AbsoluteUri;
                if (redirects == 20) { (response, error) = (null, new WebResourceError(ClientError.RedirectLoop, "net::ERR_TOO_MANY_REDIRECTS")); break; }
                if (WebViewClient.ShouldOverrideUrlLoading(this, new WebResourceRequest(next, false))) return;
                url = next;
            }

            if (push)
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                _history.Add(url);
                _index = _history.Count - 1;
            }
            Url = url;
            var request = new WebResourceRequest(url, false);
            WebViewClient.OnPageStarted(this, url, null!);
            if (sslError != null)
            {
                DeviceState.Log($"web view: ssl error {sslError.PrimaryError} {url}");
                var handler = new SslErrorHandler();
                WebViewClient.OnReceivedSslError(this, handler, sslError);
                if (handler.Proceeded == null) return;
                if (id != _navigation) return;
            }
            DeviceState.Log(error != null ? $"web view: error {error.Description} ({(int)error.ErrorCode}) {url}"
                : $"web view: loaded {url}{(response == null ? "" : $" ({(int)response.StatusCode} {response.ReasonPhrase})")}");
            if (error != null) WebViewClient.OnReceivedError(this, request, error);
            else if (response != null && (int)response.StatusCode >= 400)
                WebViewClient.OnReceivedHttpError(this, request, new WebResourceResponse((int)response.StatusCode, response.ReasonPhrase ?? ""));
            if (id == _navigation) WebViewClient.OnPageFinished(this, url);
        }
        finally { looper.EndOperation(); }
    }

    /// <summary>One HTTP GET of the page, with the device's proxy, network state and the app's cookies; failures as Chromium names them.</summary>
    async Task<(HttpResponseMessage? Response, WebResourceError? Error, SslError? SslError)> Fetch(string url)
    {
        if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri)) return (null, new WebResourceError(ClientError.BadUrl, "net::ERR_INVALID_URL"), null);
        if (uri.Scheme == "about") return (null, null, null);
        if (uri.Scheme is not ("http" or "https")) return (null, new WebResourceError(ClientError.UnsupportedScheme, "net::ERR_UNKNOWN_URL_SCHEME"), null);
        if (!DeviceState.NetworkOn) return (null, new WebResourceError(ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED"), null);

        SslError? sslError = null;
        using var handler = new SocketsHttpHandler { AllowAutoRedirect = false, CookieContainer = CookieManager.Instance.Container, UseCookies = CookieManager.Instance.AcceptCookie };
        handler.SslOptions.RemoteCertificateValidationCallback = (_, certificate, chain, errors) =>
        {
            if (errors == SslPolicyErrors.None) return true;
            sslError = new SslError(PrimaryError(certificate as X509Certificate2, chain, errors), certificate is X509Certificate2 c ? new SslCertificate(c) : null!, url);
            return false;
        };
        using var client = new HttpClient(handler) { Timeout = DeviceState.RequestTimeout };
        client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
        client.DefaultRequestHeaders.TryAddWithoutValidation("X-Requested-With", DeviceState.PackageName);
        try
        {
            var response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
            return (response, null, null);
        }
        catch (HttpRequestException e) when (sslError != null) { _ = e; return (null, null, sslError); }
        catch (HttpRequestException e)
        {
            return (null, e.HttpRequestError switch
            {
                HttpRequestError.NameResolutionError => new WebResourceError(ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED"),
                HttpRequestError.ConnectionError when e.InnerException is SocketException { SocketErrorCode: SocketError.ConnectionRefused }
                    => new WebResourceError(ClientError.Connect, "net::ERR_CONNECTION_REFUSED"),
                HttpRequestError.ConnectionError => new WebResourceError(ClientError.Connect, "net::ERR_CONNECTION_FAILED"),
                HttpRequestError.ProxyTunnelError => new WebResourceError(ClientError.Connect, "net::ERR_TUNNEL_CONNECTION_FAILED"),
                HttpRequestError.SecureConnectionError => new WebResourceError(ClientError.FailedSslHandshake, "net::ERR_SSL_PROTOCOL_ERROR"),
                _ => new WebResourceError(ClientError.Unknown, "net::ERR_FAILED"),
            }, null);
        }
        catch (TaskCanceledException) { return (null, new WebResourceError(ClientError.Timeout, "net::ERR_TIMED_OUT"), null); }
    }

    /// <summary>The most severe error of the certificate, as Android's SslError.getPrimaryError.</summary>
    static SslErrorType PrimaryError(X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors errors)
    {
        var found = new List<SslErrorType>();
        if (certificate == null || errors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable)) found.Add(SslErrorType.Invalid);
        if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)) found.Add(SslErrorType.Idmismatch);
        foreach (var status in chain?.ChainStatus ?? [])
            found.Add(status.Status switch
            {
                X509ChainStatusFlags.NotTimeValid => certificate?.NotAfter < DateTime.Now ? SslErrorType.Expired : SslErrorType.Notyetvalid,
                X509ChainStatusFlags.UntrustedRoot or X509ChainStatusFlags.PartialChain => SslErrorType.Untrusted,
                _ => SslErrorType.Invalid,
            });
        return found.Count == 0 ? SslErrorType.Invalid : found.Max();
    }

    // What the page does (the device's commands):

    /// <summary>The user taps a link to the url: the client may take the navigation over; else the web view loads it.</summary>
    internal void Tap(string url)
    {
        url = Canonical(url);
        if (WebViewClient.ShouldOverrideUrlLoading(this, new WebResourceRequest(url, true))) DeviceState.Log($"web view: navigation to {url} taken over by the app");
        else LoadUrl(url);
    }

    /// <summary>The page calls interfaceName.method(args): the [JavascriptInterface] method exported under that name with as many parameters, on the bridge thread.</summary>
    internal void CallBridge(Looper bridgeThread, string interfaceName, string methodName, string?[] args)
    {
        var target = _interfaces.GetValueOrDefault(interfaceName);
        var method = target?.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
            && m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == methodName && m.GetParameters().Length == args.Length);
        if (method == null) { DeviceState.Log($"bridge: {interfaceName}.{methodName} with {args.Length} argument(s) is not a function"); return; }
        var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        bridgeThread.BeginOperation();
        bridgeThread.Post(() =>
        {
            try
            {
                var result = method.Invoke(target, values);
                DeviceState.Log(method.ReturnType == typeof(void) ? $"bridge: {methodName} returned"
                    : $"bridge: {methodName} returned {(result is bool b ? (b ? "true" : "false") : result ?? "null")}");
            }
            catch (TargetInvocationException e) { DeviceState.Log($"bridge: {methodName} threw {e.InnerException?.GetType().FullName}: {e.InnerException?.Message}"); }
            finally { bridgeThread.EndOperation(); }
        });
    }

    static object? Convert(string? text, Type type) =>
        text is null or "undefined" or "null" ? (type.IsValueType ? Activator.CreateInstance(type) : null)
        : type == typeof(string) ? text
        : type == typeof(bool) ? text == "true"
        : type == typeof(int) ? (int.TryParse(text, out var i) ? i : (int)(double.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0))
        : null;

    /// <summary>The page's file input: the chrome client shows a chooser; the page receives what the callback gets.</summary>
    internal void ShowFileChooser(string[] acceptTypes, bool multiple)
    {
        if (WebChromeClient?.OnShowFileChooser(this, new FileCallback(), new ChooserParams(acceptTypes, multiple)) != true)
            DeviceState.Log("web view: file chooser not shown");
    }

    sealed class FileCallback : Java.Lang.Object, IValueCallback
    {
        bool _answered;

        public void OnReceiveValue(Java.Lang.Object value)
        {
            if (_answered) throw new Java.Lang.IllegalStateException("Duplicate showFileChooser result");
            _answered = true;
            var files = value is Java.Lang.JavaArray array ? array.Items : value == null ? [] : [value];
            DeviceState.Log(files.Length == 0 ? "page received no files" : $"page received files: {string.Join(", ", files.Select(f => f?.ToString()))}");
        }
    }

    sealed class ChooserParams(string[] acceptTypes, bool multiple) : WebChromeClient.FileChooserParams
    {
        public override ChromeFileChooserMode Mode => multiple ? ChromeFileChooserMode.OpenMultiple : ChromeFileChooserMode.Open;
        public override string[] GetAcceptTypes() => acceptTypes;
    }

    /// <summary>The page links to a file to download: the download listener gets it.</summary>
    internal void StartDownload(string url, string? contentDisposition, string? mimeType)
    {
        if (DownloadListener == null) DeviceState.Log("web view: no download listener");
        else DownloadListener.OnDownloadStart(url, Settings.UserAgentString, contentDisposition!, mimeType!, -1);
    }

    /// <summary>The page asks for the location: the chrome client answers the prompt.</summary>
    internal void AskGeolocation(string origin)
    {
        if (!Settings.GeolocationEnabled) { DeviceState.Log($"geolocation {origin}: disabled in the web view"); return; }
        if (WebChromeClient == null) { DeviceState.Log($"geolocation {origin}: no prompt (no chrome client)"); return; }
        WebChromeClient.OnGeolocationPermissionsShowPrompt(origin, new GeolocationCallback());
    }

    sealed class GeolocationCallback : Java.Lang.Object, GeolocationPermissions.ICallback
    {
        public void Invoke(string origin, bool allow, bool retain) => DeviceState.Log($"geolocation {origin}: {(allow ? "allowed" : "denied")}{(retain ? ", remembered" : "")}");
    }
}
