namespace Gartetro.Native.Services.Interfaces
{
    using Microsoft.Maui.Controls;
    using System;
    using Enums;

    /// <summary>
    /// Decides how web view navigations are handled, using domain and page rules.
    /// </summary>
    public interface IWebViewNavigationService
    {
        /// <summary>
        /// Takes the previous URL as well as the current one, so the rule can depend on where back
        /// would lead.
        /// </summary>
        bool IsBackNavigationAllowed(bool canGoBack, string currentUrl, string previousUrl);

        /// <summary>
        /// isUserAction is null when it is not known whether the user started the navigation.
        /// </summary>
        WebViewNavigationType GetNavigationType(string requestUrl, string currentUrl, bool? isUserAction);

        bool IsAllowedExternalDomain(string url);

        bool IsAllowedExternalDomain(Uri uri);

        /// <summary>
        /// Detects whether a new URL belongs to the app's root address used in the previous page.
        /// </summary>
        /// <param name="targetUri">The clicked URL.</param>
        /// <returns>True if in the same app root; otherwise, false.</returns>
        bool IsAppRootNavigation(Uri targetUri);

        bool IsHomePage(Uri uri);

        /// <summary>
        /// allowNonSecure decides the result for addresses that do not use HTTPS.
        /// </summary>
        bool IsHttpsRequest(string url, bool allowNonSecure);

        bool IsHttpsRequest(Uri uri, bool allowNonSecure);

        bool IsLoginPage(Uri uri);

        bool IsLogoutPage(string url);

        bool IsLogoutPage(Uri uri);

        /// <summary>
        /// Detects whether a new URL belongs to another domain or external page than the previous one.
        /// </summary>
        ///
        /// <param name="previousUri">Previous URL.</param>
        /// <param name="targetUri">Clicked URL.</param>
        ///
        /// <returns>True if other domain to leave; otherwise, false.</returns>
        bool IsNavigationAwayFromApp(Uri previousUri, Uri targetUri);

        /// <summary>
        /// Compares only the domains of the two addresses.
        /// </summary>
        bool IsNavigationDomainChange(Uri previousUri, Uri targetUri);

        /// <summary>
        /// Detects whether a new URL belongs to a known app address. Moving from external to known domain.
        /// </summary>
        ///
        /// <param name="previousUri">Previous URL.</param>
        /// <param name="targetUri">Clicked URL.</param>
        ///
        /// <returns>True if back home; otherwise, false.</returns>
        bool IsNavigationToApp(Uri previousUri, Uri targetUri);

        bool IsGartetroAppDomain(string url);

        bool IsGartetroAppDomain(Uri uri);

        bool IsGartetroDomain(string url);

        bool IsGartetroDomain(Uri uri);

        bool IsGartetroLoginDomain(Uri uri);

        /// <summary>
        /// endpointType narrows the check to one kind of media endpoint.
        /// </summary>
        bool IsGartetroMediaDomain(string url, string endpointType);

        bool IsGartetroMediaDomain(Uri uri);

        bool IsGartetroMediaDomain(Uri uri, string endpointType);

        /// <summary>
        /// Compares two web view sources by the address they point to.
        /// </summary>
        bool IsUriEqual(WebViewSource a, WebViewSource b);
    }
}
