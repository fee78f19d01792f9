// Stand-in for Java.Net.URL and URLConnection (Java runtime of Xamarin.Android): a real HTTP GET through the device's network (HttpClient, honouring http_proxy).
namespace Java.Net;

public class URL(string spec) : Java.Lang.Object
{
    readonly System.Uri _uri = new(spec);

    public URLConnection OpenConnection() => new(_uri);
    public override string ToString() => _uri.ToString();
}

public class URLConnection : Java.Lang.Object
{
    static readonly HttpClient _client = new();
    readonly System.Uri _uri;
    Stream _inputStream;

    internal URLConnection(System.Uri uri) => _uri = uri;

    /// <summary>Connects on first use and reads the response body; an error status throws, as HttpURLConnection does.</summary>
    public Stream InputStream
    {
        get
        {
            if (_inputStream != null) return _inputStream;
            var response = _client.Send(new HttpRequestMessage(HttpMethod.Get, _uri));
            response.EnsureSuccessStatusCode();
            return _inputStream = response.Content.ReadAsStream();
        }
    }
}
