/*
 * Classifies URIs for an in-app web view: login, logout and home pages, app hosts, media hosts and
 * allowed external hosts, and from these decides whether back navigation is permitted and whether
 * a request stays in the view or opens externally. String overloads convert through the HTTP
 * service, and every check treats a null URI as false. Host checks combine three fixed lists of
 * domains, the configured current and base app hosts, and a list of configured external domains.
 * GetNavigationType and IsBackNavigationAllowed are the entry points that combine the other
 * checks.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public class WebViewNavigationService : IWebViewNavigationService
{
    private readonly AppConfiguration _appConfiguration;
    private readonly ILogger<ApplicationLog> _logger;
    private readonly IHttpService _httpService;
    private readonly IAppService _appService;

    public WebViewNavigationService(AppConfiguration appConfiguration, ILogger<ApplicationLog> logger, IHttpService httpService, IAppService appService)
    {
        _appConfiguration = appConfiguration;
        _logger = logger;
        _httpService = httpService;
        _appService = appService;
    }

    /// <summary>
    /// A fragment containing "#/login" only counts on an app host, while any host in the
    /// login-domain list counts as a login page whatever its path or fragment is.
    /// </summary>
    public bool IsLoginPage(Uri uri)
    {
        return (uri.Fragment.ToLower().Contains("#/login") && IsGartetroAppDomain(uri))
            || IsGartetroLoginDomain(uri);
    }

    public bool IsLogoutPage(string url)
    {
        // A URL that cannot be converted gives null here and is reported as not being a logout
        // page.
        var uri = _httpService.ConvertToUri(url);
        return uri != null && IsLogoutPage(uri);
    }

    public bool IsLogoutPage(Uri uri)
    {
        return IsGartetroLoginDomain(uri)
            && uri.AbsolutePath.StartsWith("/account/logout");
    }

    /// <summary>
    /// A start page needs a path ending in "/startpage" and an empty fragment or one ending in
    /// "#/". A sub page needs only a fragment ending in "#/" or containing "#/?", so
    /// "/orders#/?tab=1" on an app host counts as home whatever its path is.
    /// </summary>
    public bool IsHomePage(Uri uri)
    {
        var isAppDomain = IsGartetroAppDomain(uri);
        var path = uri.AbsolutePath.ToLower();
        var fragment = uri.Fragment.ToLower();

        bool startPage = isAppDomain
            && path.EndsWith("/startpage")
            && (string.IsNullOrWhiteSpace(fragment) || fragment.EndsWith("#/"));

        bool subPage = isAppDomain
            && (fragment.EndsWith("#/") || fragment.Contains("#/?"));

        return startPage || subPage;
    }

    public bool IsGartetroLoginDomain(Uri uri)
    {
        if (uri != null)
        {
            try
            {
                // The host has to equal a listed login domain exactly, so subdomains of those
                // entries do not match.
                foreach (var validDomain in WebViewNavigationUtilityConstants._gartetroLoginDomains)
                {
                    if (uri.Host == validDomain)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if URI was a Gartetro Login Domain ... Input '{url}'", uri.ToString());
            }
        }

        return false;
    }

    public bool IsGartetroDomain(string url)
    {
        return IsGartetroDomain(_httpService.ConvertToUri(url));
    }
    public bool IsGartetroDomain(Uri uri)
    {
        if (uri != null)
        {
            try
            {
                // Only the last two labels of the host are compared, so "a.b.c" is checked as
                // "b.c". A host with two labels or fewer, such as "b.c" itself, is never matched.
                var uriParts = uri.Host.Split('.');
                if (uriParts.Length > 2)
                {
                    var host = string.Join(".", [uriParts[^2], uriParts[^1]]);
                    foreach (var validDomain in WebViewNavigationUtilityConstants._gartetroDomains)
                    {
                        if (host == validDomain)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if URI was a Gartetro Domain ... Input '{url}'", uri.ToString());
            }
        }

        return false;
    }

    public bool IsGartetroAppDomain(string url)
    {
        return IsGartetroAppDomain(_httpService.ConvertToUri(url));
    }
    public bool IsGartetroAppDomain(Uri uri)
    {
        if (uri == null)
        {
            return false;
        }

        try
        {
            // In a development build, a host that starts with any listed local IP prefix counts as
            // an app host before any other rule is applied.
            if (AppConfiguration.IsDevelopmentApp)
            {
                foreach (var localIp in WebViewNavigationUtilityConstants._localIps)
                {
                    if (uri.Host.StartsWith(localIp))
                    {
                        return true;
                    }
                }
            }

            // In a multibranded app the base host is excluded, even when it is a Gartetro domain.
            if (_appConfiguration.IsMultibrandedApp && _appConfiguration.BaseUri.Host == uri.Host)
            {
                return false;
            }

            if (IsGartetroDomain(uri))
            {
                // Being a Gartetro domain is not enough on its own: the host must also equal the
                // current app host exactly.
                return _appConfiguration.CurrentAppUri.Host == uri.Host;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check if URI was a Gartetro App Domain ... Input '{url}'", uri.ToString());
        }

        return false;
    }

    public bool IsHttpsRequest(string url, bool allowNonSecure)
    {
        return IsHttpsRequest(_httpService.ConvertToUri(url), allowNonSecure);
    }
    public bool IsHttpsRequest(Uri uri, bool allowNonSecure)
    {
        if (uri == null)
        {
            return false;
        }

        // Https passes on its own, http passes only when allowNonSecure is true, and every other
        // scheme such as "ftp" is rejected.
        if (uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (allowNonSecure)
        {
            return uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public bool IsAllowedExternalDomain(string url)
    {
        return IsAllowedExternalDomain(_httpService.ConvertToUri(url));
    }

    public bool IsAllowedExternalDomain(Uri uri)
    {
        if (uri != null)
        {
            try
            {
                // The first configured domain that matches the host or one of its parent domains
                // ends the search with true.
                foreach (var domain in _appConfiguration.ValidExternalDomains)
                {
                    if (IsHostOrSubdomainOf(uri.Host, domain))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if URI was a valid external domain ... Input '{url}'", uri.ToString());
            }
        }

        return false;
    }

    /// <summary>
    /// A domain with a leading dot matches only as a suffix, so ".b.c" matches "a.b.c" but not
    /// "b.c". Without the dot, "b.c" matches "b.c" and "a.b.c", and the "." prefix in the suffix
    /// test keeps "ab.c" from matching.
    /// </summary>
    private static bool IsHostOrSubdomainOf(string host, string domain)
    {
        if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(domain))
        {
            return false;
        }

        if (domain.StartsWith('.'))
        {
            return host.EndsWith(domain, StringComparison.OrdinalIgnoreCase);
        }

        return host.Equals(domain, StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
    }

    public bool IsGartetroMediaDomain(string url, string endpointType)
    {
        return IsGartetroMediaDomain(_httpService.ConvertToUri(url), endpointType);
    }
    public bool IsGartetroMediaDomain(Uri uri)
    {
        if (uri != null)
        {
            try
            {
                foreach (var domain in WebViewNavigationUtilityConstants._mediaDomains)
                {
                    if (IsHostOrSubdomainOf(uri.Host, domain))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "failed to gartetro media domain");
            }
        }

        return false;
    }
    /// <summary>
    /// Only the "download" endpoint type is recognised, compared case-insensitively, and it needs a
    /// path beginning with "/download/"; any other type returns false.
    /// </summary>
    public bool IsGartetroMediaDomain(Uri uri, string endpointType)
    {
        if (!IsGartetroMediaDomain(uri) || string.IsNullOrWhiteSpace(endpointType))
        {
            return false;
        }

        return endpointType.ToLower() switch
        {
            "download" => uri.AbsolutePath.StartsWith("/download/", StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    public bool IsUriEqual(WebViewSource a, WebViewSource b)
    {
        if (a is UrlWebViewSource urlA && b is UrlWebViewSource urlB)
        {
            // Both URLs are parsed before the comparison. Two sources are equal when their hosts
            // match exactly and their path and query match ignoring case; scheme, port and
            // fragment are not compared.
            var uriA = new Uri(urlA.Url);
            var uriB = new Uri(urlB.Url);

            if (a != null && b != null)
            {
                return uriA.Host == uriB.Host
                    && uriA.PathAndQuery.Equals(uriB.PathAndQuery, StringComparison.OrdinalIgnoreCase);
            }
        }

        return false;
    }

    public bool IsNavigationDomainChange(Uri previousUri, Uri targetUri)
    {
        if (previousUri != null && targetUri != null)
        {
            try
            {
                // Only the hosts are compared, so a change of path, scheme or port on the same
                // host is not a domain change.
                return previousUri.Host != targetUri.Host;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if IsNavigationDomainChange ... Inputs previousUri = '{prevUri}', targetUri = '{targetUri}'", previousUri.ToString(), targetUri.ToString());
            }
        }

        return false;
    }

    public bool IsNavigationToApp(Uri previousUri, Uri targetUri)
    {
        // True only when the navigation crosses from a non-app host onto an app host;
        // IsNavigationAwayFromApp below is the reverse case.
        return previousUri != null
            && targetUri != null
            // previous page is NOT a Gartetro Response page
            && !IsGartetroAppDomain(previousUri)
            // target page is Gartetro Response page
            && IsGartetroAppDomain(targetUri);
    }

    public bool IsNavigationAwayFromApp(Uri previousUri, Uri targetUri)
    {
        return previousUri != null
            && targetUri != null
            // previous page is a Gartetro Response page
            && IsGartetroAppDomain(previousUri)
            // target page is NOT a Gartetro Response page
            && !IsGartetroAppDomain(targetUri);
    }

    public bool IsAppRootNavigation(Uri targetUri)
    {
        // A root navigation is an app-host URI whose absolute path is empty or "/".
        var targetUriAbsolutePath = targetUri.AbsolutePath;
        return IsGartetroAppDomain(targetUri)
            && (targetUriAbsolutePath == "" || targetUriAbsolutePath == "/");
    }

    public bool IsBackNavigationAllowed(bool canGoBack, string currentUrl, string previousUrl)
    {
        if (!canGoBack)
        {
            return false;
        }

        // When the current URL cannot be parsed there is nothing to classify, so the web view's
        // own canGoBack value decides.
        var currentUri = _httpService.ConvertToUri(currentUrl);

        if (currentUri == null)
        {
            return true;
        }

        // Home and login pages are ends of the history: going back from them is refused even if
        // the view has earlier entries.
        if (IsHomePage(currentUri) || IsLoginPage(currentUri))
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(previousUrl))
        {
            return false;
        }

        var previousUri = _httpService.ConvertToUri(previousUrl);

        if (previousUri == null)
        {
            return false;
        }

        // Going back is refused only when the previous page is a login page on a different host.
        // For example, leaving a page on the app host for a login-domain page gives false, while
        // any previous page on the same host gives true.
        return !(previousUri.Host != currentUri.Host && IsLoginPage(previousUri));
    }

    public WebViewNavigationType GetNavigationType(string requestUrl, string currentUrl, bool? isUserAction)
    {
        // The checks run in order and the first one that matches decides: an unparsable URL, a
        // scheme outside the allowed list, or the external-link query parameter send the request
        // outside the view, and the remaining rules decide between staying and going external.
        var targetUri = _httpService.ConvertToUri(requestUrl);

        if (targetUri == null)
        {
            // unable to get target uri, open externally
            return WebViewNavigationType.External;
        }

        var scheme = targetUri.Scheme;
        if (!WebViewNavigationUtilityConstants.AllowedSchemes.Contains(scheme))
        {
            // unsupported scheme, open externally
            return WebViewNavigationType.External;
        }

        if (!string.IsNullOrWhiteSpace(targetUri.Query))
        {
            var queryParams = targetUri.ParseQueryString();
            foreach (var key in queryParams.AllKeys)
            {
                // The parameter name and its value are both compared ignoring case, and any one
                // matching value among repeated parameters is enough to open the link externally.
                if (key != null && key.Equals(WebViewNavigationUtilityConstants.ExternalLinkQueryParamName, StringComparison.OrdinalIgnoreCase))
                {
                    var queryValues = queryParams.GetValues(key);
                    if (queryValues != null)
                    {
                        if (queryValues.Any(x => x.Equals(WebViewNavigationUtilityConstants.ExternalLinkQueryParamValue, StringComparison.OrdinalIgnoreCase)))
                        {
                            // open externally
                            return WebViewNavigationType.External;
                        }
                    }
                }
            }
        }

        // A null isUserAction is handled like a user action, so only an explicit false keeps the
        // navigation in the view at this step.
        if (isUserAction.HasValue && !isUserAction.Value)
        {
            // not a user initiated action, stick around
            return WebViewNavigationType.Stay;
        }

        // The host comes from the app service rather than from CurrentAppUri, and without a host
        // every remaining request stays in the view.
        var appDomain = _appService.GetCurrentAppUri(_appConfiguration).Host;
        if (string.IsNullOrWhiteSpace(appDomain))
        {
            return WebViewNavigationType.Stay;
        }

        // don't navigate externally within the app domains
        var currentHost = _httpService.ConvertToUri(currentUrl)?.Host;
        // A current URL that cannot be parsed gives a null host, which does not match any parsed
        // target host, so the request falls through to the domain checks.
        if (currentHost == targetUri.Host)
        {
            return WebViewNavigationType.Stay;
        }

        // The app host and its subdomains, Gartetro domains and configured external domains all
        // stay in the app. Any other host opens externally.
        if (targetUri.Host == null
            || IsHostOrSubdomainOf(targetUri.Host, appDomain)
            || IsGartetroDomain(targetUri)
            || IsAllowedExternalDomain(targetUri))
        {
            return WebViewNavigationType.Stay;
        }

        return WebViewNavigationType.External;
    }
}
