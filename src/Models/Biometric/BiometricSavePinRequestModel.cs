/*
 * Save-PIN request: the user token from the base class plus the PIN code to store.
 */
namespace Gartetro.Native.Models.Biometric;

public class BiometricSavePinRequestModel : BiometricRequestModel
{
    public string? PinCode { get; set; }
}
