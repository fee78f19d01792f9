/*
 * Holds a response's body as bytes, together with its content headers.
 */
using System.Net.Http.Headers;

namespace Gartetro.Native.Utilities.HttpUtilities;

public class HttpUtilityResponse
{
    public byte[] ContentAsBytes { get; set; } = null!;
    public HttpContentHeaders ContentHeaders { get; set; } = null!;
}
