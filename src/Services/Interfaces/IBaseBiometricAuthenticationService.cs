/*
 * Platform-neutral biometric contract: an availability code, plus removing, saving and checking a
 * stored PIN per user token.
 */
namespace Gartetro.Native.Services.Interfaces;

public interface IBaseBiometricAuthenticationService
{
    int GetBiometricAvailabilityCode();
    bool RemoveAuthentication(string userToken);
    Task<bool> SaveAuthenticationAsync(string userToken, string pinCode);
    Task<bool> IsPinStoredAsync(string userToken);
}
