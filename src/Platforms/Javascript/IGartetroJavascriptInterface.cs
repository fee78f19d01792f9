/*
 * Methods callable from the web page, grouped by name prefixes that match the JavascriptDomains
 * constants, plus handlers for application events. Most take or return strings, and methods named
 * Get or Status return a string result to the caller.
 */
using Gartetro.Native.Models;

namespace Gartetro.Native.Platforms.Javascript;

public interface IGartetroJavascriptInterface
{
    // Basic
    void Basic_AppIsReady(string model);
    /// <summary>
    /// Basic_GetAvailableMethods returns its list as a string, which the serializable attribute
    /// classes can supply.
    /// </summary>
    string Basic_GetAppInfo();
    string Basic_GetAvailableMethods();
    void Basic_ReadyForWebClientConfiguration();
    void Basic_Reload();

    //Biometric
    string Biometric_ClearPin(string jsonRequest);
    string Biometric_GetPin(string jsonRequest);
    string Biometric_GetStatus(string jsonRequest);
    string Biometric_SavePin(string jsonRequest);

    // Browser
    void Browser_OpenLink(string text);

    // Events
    void OnAppPause(object sender, EventArgs args);
    /// <summary>
    /// These handlers match the OnAppPause, OnAppResume, OnPushMessageRecieved and
    /// OnPushTokenRefreshed events of IApplicationEventService, so they can subscribe directly.
    /// </summary>
    void OnAppResume(object sender, EventArgs args);
    void OnPushMessageRecieved(object sender, PushNotificationMessageModel message);
    void OnPushTokenRefreshed(object sender, string token);

    // Push
    string Push_GetToken(MainActivity activity);
    /// <summary>
    /// Push_GetToken takes MainActivity, as IFcmService registration does.
    /// </summary>
    void Push_SendLocalPush(string data);
    void Push_SetBadge(int badgeCount);
    void Push_TogglePush(bool enabled);

    // Scanner
    void Scanner_ScanBarcode(string formats);

    // Sharing
    void Sharing_ShareOnFacebook(string model);

    // User
    bool User_GetLoginStatus();
    /// <summary>
    /// Login takes a flag for allowing push; logout takes none.
    /// </summary>
    void User_IsLoggedIn(bool allowPush);
    void User_IsLoggedOut();

    // Visual
    void Visual_ChangeStatusBar(string model);
}
