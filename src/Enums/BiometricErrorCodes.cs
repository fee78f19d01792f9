/*
 * Fixed error code strings for biometric failures: changed biometrics, unavailable, save failed,
 * unknown error and failed authentication. As constants, their values are compiled into callers.
 */
namespace Gartetro.Native.Enums;

public static class BiometricErrorCodes
{
    public const string BiometricChanged = "BIOMETRIC_CHANGED";
    public const string BiometricNotAvailable = "BIOMETRIC_NOT_AVAILABLE";
    public const string BiometricSaveFailed = "BIOMETRIC_SAVE_FAILED";
    public const string BiometricUnknownError = "BIOMETRIC_UNKNOWN_ERROR";
    public const string BiometricAuthenticationFailed = "BIOMETRIC_AUTHENTICATION_FAILED";
}
