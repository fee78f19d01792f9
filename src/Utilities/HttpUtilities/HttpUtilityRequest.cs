namespace Gartetro.Native.Utilities.HttpUtilities;

public class HttpUtilityRequest
{
    public Dictionary<string, string>? Headers { get; set; }
    public Dictionary<string, string>? Cookies { get; set; }
    /// <summary>
    /// Supplies the client to send with, instead of a new one.
    /// </summary>
    public Func<HttpClient>? ClientGetter { get; set; }
}
