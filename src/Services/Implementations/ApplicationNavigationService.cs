/*
 * Tracks the pages a web view requests and loads and, in multibranded apps, learns or forgets
 * which brand's app URI is current by watching the login flow. While the saved URI is still
 * pristine, OnPageRequested saves the origin of the brand URI found in a login callback, or of an
 * identity server login page. OnPageLoaded clears the saved URI and resets the badge when a login
 * page outside the callback path loads. PreviousUri records the last loaded URI, and a requested
 * one when asked.
 */
using System;
using Gartetro.Native.Models;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public sealed class ApplicationNavigationService : IApplicationNavigationService
{
    private readonly AppConfiguration _appConfiguration;
    private readonly IWebViewNavigationService _webViewNavigationService;
    private readonly IHttpService _httpService;
    private readonly IAppService _appService;
    private readonly ILocalNotificationService _localNotificationService;

    /// <summary>
    /// Set on every OnPageLoaded, and by OnPageRequested only when saveAsPreviousUri is true.
    /// </summary>
    public Uri? PreviousUri { get; set; }

    public ApplicationNavigationService(AppConfiguration appConfigurationSettings
        , IWebViewNavigationService webViewNavigationService
        , IHttpService httpService
        , IAppService appService
        , ILocalNotificationService localNotificationService)
    {
        _appConfiguration = appConfigurationSettings;
        _webViewNavigationService = webViewNavigationService;
        _httpService = httpService;
        _appService = appService;
        _localNotificationService = localNotificationService;
    }

    public void OnPageRequested(string requestedUrl, bool saveAsPreviousUri = false)
    {
        OnPageRequested(_httpService.ConvertToUri(requestedUrl), saveAsPreviousUri);
    }

    public void OnPageRequested(Uri requestedUri, bool saveAsPreviousUri = false)
    {
        // Brand detection runs only in multibranded apps whose current app URI is still pristine;
        // otherwise only the PreviousUri handling below applies.
        if (_appConfiguration.IsMultibrandedApp && _appConfiguration.IsCurrentAppUriPristine)
        {
            if (requestedUri.Host == _appConfiguration.LoginUri.Host)
            {
                var requestedPath = requestedUri.AbsolutePath.ToLower();
                // Paths are compared lowercased, so callback detection ignores case and matches
                // any path that begins with the callback path.
                var pathToMatch = _appConfiguration.LoginCallbackUri.AbsolutePath.ToLower();

                if (_webViewNavigationService.IsGartetroLoginDomain(requestedUri) && requestedPath.StartsWith(pathToMatch))
                {
                    string query = requestedUri.Query;
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        // The brand URI is read from the query parameter named by
                        // LoginCallbackUriParam; requests without that parameter change nothing.
                        string queryToSearchFor = _appConfiguration.LoginCallbackUriParam;
                        var queryValues = HttpService.ParseQueryString(query);
                        if (queryValues.ContainsKey(queryToSearchFor))
                        {
                            var currentAppUri = _httpService.ConvertToUri(queryValues[queryToSearchFor]);
                            if (currentAppUri != null)
                            {
                                currentAppUri = new Uri(currentAppUri.Scheme + "://" + currentAppUri.Host);
                                _appService.SaveCurrentAppUri(currentAppUri);
                            }
                        }
                    }
                }
            }
            else
            {
                // Requests to other hosts count only when they are on a Gartetro login domain and
                // the path is exactly /login/idserver in any case; their own origin is then saved.
                var requestedPath = requestedUri.AbsolutePath.ToLower();
                if (_webViewNavigationService.IsGartetroLoginDomain(requestedUri) && requestedPath == "/login/idserver")
                {
                    var currentAppUri = new Uri(requestedUri.Scheme + "://" + requestedUri.Host);
                    _appService.SaveCurrentAppUri(currentAppUri);
                }
            }
        }

        if (saveAsPreviousUri)
        {
            PreviousUri = requestedUri;
        }
    }

    public void OnPageLoaded(string loadedUrl)
    {
        OnPageLoaded(_httpService.ConvertToUri(loadedUrl));
    }

    public void OnPageLoaded(Uri loadedUri)
    {
        // Set before any branching, so it reflects every loaded page.
        PreviousUri = loadedUri;

        if (_appConfiguration.IsMultibrandedApp)
        {
            // Once a brand URI has been saved, loading a login-host page outside the callback path
            // is treated as leaving the brand: the saved URI is cleared and the badge set to 0.
            if (!_appConfiguration.IsCurrentAppUriPristine)
            {
                if (_appConfiguration.LoginUri.Host == loadedUri.Host)
                {
                    var loadedPath = loadedUri.AbsolutePath.ToLower();
                    var pathToMatch = _appConfiguration.LoginCallbackUri.AbsolutePath.ToLower();
                    if (!loadedPath.StartsWith(pathToMatch))
                    {
                        _appService.SaveCurrentAppUri(null);
                        _localNotificationService.SetBadge(0);
                    }
                }
            }
            else
            {
                // While no brand has been chosen, every page load resets the badge to 0.
                _localNotificationService.SetBadge(0);
            }
        }
    }
}
