/*
 * Tracks web view navigation: page loads and requests each have string and Uri overloads, and a
 * request can be stored as PreviousUri.
 */
namespace Gartetro.Native.Services.Interfaces;

public interface IApplicationNavigationService
{
    public Uri PreviousUri { get; set; }

    void OnPageLoaded(string loadedUrl);
    void OnPageLoaded(Uri loadedUri);
    void OnPageRequested(string requestedUrl, bool saveAsPreviousUri = false);
    void OnPageRequested(Uri requestedUri, bool saveAsPreviousUri = false);
}
