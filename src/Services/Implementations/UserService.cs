/*
 * Keeps the user's login state and push-notification consent as booleans in the platform
 * preferences store, and reads them through a fallback from current keys to older keys. Reading
 * checks the current key first and uses the obsolete key only when the current one is absent.
 * Logging in, logging out or changing consent removes the obsolete keys, so later reads depend
 * only on the current keys.
 */
using Microsoft.Maui.Storage;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public sealed class UserService : IUserService
{
    const string _keyUserIsLoggedIn = "USER_SETTINGS_UserIsLoggedIn";
    const string _keyUserIsLoggedIn_Obsolete = "IsUserLoggedIn";
    const string _keyUserAllowsPushNotifications = "USER_SETTINGS_UserAllowsPushNotifications";
    const string _keyUserAllowsPushNotifications_Obsolete = "AllowPushNotification";

    /// <summary>
    /// With neither key stored, IsLoggedIn is false while AllowsPushNotifications is true, so
    /// ShowPushNotifications is true only once a login has been registered.
    /// </summary>
    public bool IsLoggedIn => GetStoredValue(_keyUserIsLoggedIn, _keyUserIsLoggedIn_Obsolete, false);
    public bool AllowsPushNotifications => GetStoredValue(_keyUserAllowsPushNotifications, _keyUserAllowsPushNotifications_Obsolete, true);
    public bool ShowPushNotifications => IsLoggedIn && AllowsPushNotifications;

    /// <summary>
    /// If the current key exists, its value is returned even when the obsolete key is also stored.
    /// For example, with only "IsUserLoggedIn" set to true, IsLoggedIn reads true through the
    /// fallback.
    /// </summary>
    private static bool GetStoredValue(string key, string obsoleteKey, bool defaultValue)
    {
        if (Preferences.Default.ContainsKey(key))
        {
            return Preferences.Default.Get(key, defaultValue);
        }

        return Preferences.Default.Get<bool>(obsoleteKey, defaultValue);
    }

    public void RegisterLogin(bool allowPushNotifications)
    {
        Preferences.Default.Set(_keyUserIsLoggedIn, true);
        // The obsolete key is removed so it can no longer be read as a fallback if the current key
        // is removed later.
        Preferences.Default.Remove(_keyUserIsLoggedIn_Obsolete);
        ToggleAllowPushNotifications(allowPushNotifications);
    }

    public void RegisterLogOut()
    {
        // All four keys are removed, so both properties return to their defaults: not logged in,
        // and push allowed.
        Preferences.Default.Remove(_keyUserIsLoggedIn);
        Preferences.Default.Remove(_keyUserIsLoggedIn_Obsolete);
        Preferences.Default.Remove(_keyUserAllowsPushNotifications_Obsolete);
        Preferences.Default.Remove(_keyUserAllowsPushNotifications);
    }

    /// <summary>
    /// Opting out stores false, so push messages stay hidden until the user allows them again.
    /// </summary>
    public void ToggleAllowPushNotifications(bool allowPush)
    {
        Preferences.Default.Remove(_keyUserAllowsPushNotifications_Obsolete);
        if (!allowPush)
        {
            Preferences.Default.Set(_keyUserAllowsPushNotifications, false);
        }
        else
        {
            Preferences.Default.Set(_keyUserAllowsPushNotifications, true);
        }
    }
}
