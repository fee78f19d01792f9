// Stand-in for Java.Net.URL and URLConnection (Java runtime of Xamarin.Android): a real HTTP GET through the device's network (HttpClient, honouring http_proxy); failures are Java IO exceptions, as on Android.
namespace Java.Net;

public class MalformedURLException(string message) : Java.IO.IOException(message);

public class URL(string spec) : Java.Lang.Object
{
    readonly System.Uri _uri = System.Uri.TryCreate(spec, System.UriKind.Absolute, out var uri) ? uri : throw new MalformedURLException("no protocol: " + spec);

    public URLConnection OpenConnection() => new(_uri);
    public override string ToString() => _uri.ToString();
}

public class URLConnection : Java.Lang.Object
{
    static readonly HttpClient _client = new();
    readonly System.Uri _uri;
    Stream _inputStream;

    internal URLConnection(System.Uri uri) => _uri = uri;

    /// <summary>Connects on first use and reads the response body; a failed request or an error status throws an IOException, as HttpURLConnection does.</summary>
    public Stream InputStream
    {
        get
        {
            if (_inputStream != null) return _inputStream;
            try
            {
                var response = _client.Send(new HttpRequestMessage(HttpMethod.Get, _uri));
                response.EnsureSuccessStatusCode();
                return _inputStream = response.Content.ReadAsStream();
            }
            catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
        }
    }
}
