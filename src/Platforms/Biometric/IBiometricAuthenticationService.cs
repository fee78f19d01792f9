/*
 * Extends the base biometric contract with a titled authentication prompt per user token and
 * retrieval of stored authentication, which may be null.
 */
using Gartetro.Native.Models.Biometric;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Platforms.Biometric;

public interface IBiometricAuthenticationService : IBaseBiometricAuthenticationService
{
    Task<BiometricAuthenticatorResult> AuthenticateAsync(string userToken, string promptTitle);
    Task<string?> GetAuthenticationAsync(string userToken);
}
