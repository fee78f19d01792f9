/*
 * Biometric request from the page that carries an optional user token.
 */
namespace Gartetro.Native.Models.Biometric;

using System.Text.Json.Serialization;
using Gartetro.Native.Models.Javascript;

/// <summary>
/// Base class for the save-PIN request.
/// </summary>
public class BiometricRequestModel : JsonModel
{
    public string? UserToken { get; set; }
}
