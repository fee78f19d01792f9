using System.Net;

namespace Gartetro.Native.Utilities.HttpUtilities;

/// <summary>
/// The name/value pairs of a query string without its '?'. Names ignore case, and a repeated name
/// keeps its last value.
/// </summary>
public class HttpValueCollection : Dictionary<string, string>
{
    public HttpValueCollection(string query, bool isEncoded) : base(StringComparer.OrdinalIgnoreCase)
    {
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Name and value are split on the first '=', so a value may itself contain '='.
            var separator = pair.IndexOf('=');
            var name = separator < 0 ? pair : pair[..separator];
            var value = separator < 0 ? string.Empty : pair[(separator + 1)..];

            this[isEncoded ? WebUtility.UrlDecode(name) : name] = isEncoded ? WebUtility.UrlDecode(value) : value;
        }
    }
}
