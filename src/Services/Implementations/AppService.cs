/*
 * Supplies app and device metadata and keeps small pieces of app state in MAUI Preferences: a
 * generated device ID, last-seen web app versions per key, and the current app base URI. The
 * constructor gathers a GartetroAppInfo snapshot once and calls GetOrCreateDeviceID, so the device
 * ID is created and persisted on first run. CompareVersion compares dotted version strings segment
 * by segment, and CompareWithAppVersion uses it against the installed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Services.Implementations;

public class AppService : IAppService
{
    private readonly ILogger<ApplicationLog> _logger;
    private readonly GartetroAppInfo _appInfo;

    public AppService(ILogger<ApplicationLog> logger)
    {
        _logger = logger;

        // Built once at construction, so every value is a snapshot taken when the service is
        // created.
        _appInfo = new GartetroAppInfo
        {
            AppVersion = AppInfo.VersionString,
            AppBuild = AppInfo.BuildString,
            AppIdentifier = AppInfo.PackageName,
            OsName = DeviceInfo.Platform.ToString(),
            OsVersion = DeviceInfo.Version,
            DeviceName = DeviceInfo.Name,
            DeviceModel = DeviceInfo.Model,
            DeviceId = GetOrCreateDeviceID(),
            DeviceManufacturer = DeviceInfo.Manufacturer,
            GartetroNativeVersion = AppInfo.Version,
            NotificationFeatures = NotificationFeatures.DefaultPushNotification
                                   | NotificationFeatures.DataNotification
                                   | NotificationFeatures.VisibleDataNotification
                                   | NotificationFeatures.DeliveryReports,
            PushTokenType = PushTokenType.Android
        };
    }

    public GartetroAppInfo GartetroAppInfo => _appInfo;

    /// <summary>
    /// Returns the ID stored under CACHE_DeviceId; a missing, empty or whitespace-only value is
    /// replaced with a new one and saved, so later calls and later runs return the same ID.
    /// </summary>
    public string GetOrCreateDeviceID()
    {
        var deviceId = Preferences.Default.Get<string?>("CACHE_DeviceId", null);

        if (string.IsNullOrWhiteSpace(deviceId))
        {
            var platformString = "NATIVE";
            if (DeviceInfo.Platform == DevicePlatform.Android)
                platformString = "ANDROID";
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
                platformString = "IOS";

            // The ID is the platform prefix followed by a GUID's 32 lowercase hex digits with the
            // dashes removed, for example "ANDROID" plus 32 hex characters on Android; platforms
            // other than Android and iOS get "NATIVE".
            deviceId = platformString + Guid.NewGuid().ToString().Replace("-", "").ToLower();
            Preferences.Default.Set("CACHE_DeviceId", deviceId);
        }

        return deviceId;
    }

    /// <summary>
    /// Each postfix gets its own key, CACHE_AppVersion_ plus the postfix, with null mapping to
    /// DEFAULT; when nothing has been saved under that key the result is "0.0.1".
    /// </summary>
    public string GetLastAppVersion(string? keyPostfix = null)
    {
        if (keyPostfix == null)
        {
            keyPostfix = "DEFAULT";
        }

        return Preferences.Default.Get("CACHE_AppVersion_" + keyPostfix, "0.0.1");
    }

    public void SaveAppVersion(string appVersion, string? keyPostfix = null)
    {
        if (keyPostfix == null)
        {
            keyPostfix = "DEFAULT";
        }

        var key = "CACHE_AppVersion_" + keyPostfix;
        try
        {
            // A blank version deletes the key instead of storing it, so a following
            // GetLastAppVersion call falls back to "0.0.1"; non-blank values are stored trimmed.
            if (!string.IsNullOrWhiteSpace(appVersion))
            {
                Preferences.Default.Set(key, appVersion.Trim());
            }
            else
            {
                Preferences.Default.Remove(key);
            }
        }
        catch (Exception ex)
        {
            // Preference failures are logged and not rethrown, so the caller continues without the
            // version being stored.
            _logger.LogError(exception: ex, "failed to add or remove WebApp Version in preferences");
        }
    }

    /// <summary>
    /// Lookup order is the CACHE_CurrentAppUri preference, then the AccountUriKey preference, then
    /// config.CurrentAppUri when neither key holds a value.
    /// </summary>
    public static Uri GetCurrentAppUriStatic(AppConfiguration config)
    {
        string? appUriString = Preferences.Default.Get<string?>("CACHE_CurrentAppUri", null)
                        ?? Preferences.Default.Get<string?>("AccountUriKey", null);

        return appUriString == null
            ? config.CurrentAppUri
            : new Uri(appUriString);
    }

    public Uri GetCurrentAppUri(AppConfiguration config)
    {
        return GetCurrentAppUriStatic(config);
    }

    public void SaveCurrentAppUri(Uri? uri)
    {
        // AccountUriKey is removed on every save so it can no longer be read as the fallback;
        // saving null therefore clears both keys, and later reads return config.CurrentAppUri.
        Preferences.Default.Remove("AccountUriKey");
        if (uri == null)
        {
            Preferences.Default.Remove("CACHE_CurrentAppUri");
        }
        else
        {
            Preferences.Default.Set("CACHE_CurrentAppUri", uri.ToString());
        }
    }

    /// <summary>
    /// Combines AppInfo.Version, a System.Version, with AppInfo.VersionString and the package name.
    /// </summary>
    public string PartialUserAgent => $"gartetro_web_client/{AppInfo.Version} (GartetroApp/{AppInfo.VersionString}; {AppInfo.PackageName})";

    /// <summary>
    /// Ahead means the given version is newer than the installed AppVersion; Behind means it is
    /// older.
    /// </summary>
    public AppVersionCompareState CompareWithAppVersion(string version)
    {
        return CompareVersion(version, GartetroAppInfo.AppVersion);
    }

    /// <summary>
    /// Compares dot-separated segments as integers from left to right and returns at the first
    /// difference: Behind when versionToCompareTo has the larger segment, Ahead when inputVersion
    /// does.
    /// </summary>
    public AppVersionCompareState CompareVersion(string inputVersion, string versionToCompareTo)
    {
        var versionToCompareToParts = versionToCompareTo.Split('.');
        var inputVersionParts = inputVersion.Split('.');

        // Loops over the longer of the two segment lists; missing segments count as 0, so "1.2"
        // and "1.2.0" compare as Same.
        var count = new List<int>() { versionToCompareToParts.Length, inputVersionParts.Length }.Max();

        for (int index = 0; index < count; index++)
        {
            var currentValue = versionToCompareToParts.Length > index ? versionToCompareToParts[index] : "0";
            var inputValue = inputVersionParts.Length > index ? inputVersionParts[index] : "0";

            // A segment that does not parse as an int, such as "beta", becomes 0 because TryParse
            // sets the out value to 0 on failure.
            int.TryParse(currentValue, out var currentValueInt);
            int.TryParse(inputValue, out var inputValueInt);

            // Example: inputVersion "1.2" against versionToCompareTo "1.10" gives 10 > 2 at the
            // second segment and returns Behind, because segments compare as numbers, not as text.
            if (currentValueInt > inputValueInt)
            {
                return AppVersionCompareState.Behind;
            }

            if (currentValueInt < inputValueInt)
            {
                return AppVersionCompareState.Ahead;
            }
        }

        return AppVersionCompareState.Same;
    }
}
