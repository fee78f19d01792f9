/*
 * App identity contract: compares version strings into AppVersionCompareState, saves and reads the
 * last app version under an optional key postfix, stores the current app URI, and gets or creates
 * a device ID.
 */
using Gartetro.Native.Enums;
using Gartetro.Native.Models;

namespace Gartetro.Native.Services.Interfaces;

public interface IAppService
{
    string PartialUserAgent { get; }
    GartetroAppInfo GartetroAppInfo { get; }

    AppVersionCompareState CompareVersion(string inputVersion, string versionToCompareTo);

    AppVersionCompareState CompareWithAppVersion(string version);

    Uri? GetCurrentAppUri(AppConfiguration config);

    string? GetLastAppVersion(string? keyPostfix = null);

    string GetOrCreateDeviceID();

    void SaveAppVersion(string appVersion, string? keyPostfix = null);

    void SaveCurrentAppUri(Uri uri);
}
