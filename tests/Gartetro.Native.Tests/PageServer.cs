/*
 * Runs a loopback HTTP/1.1 server as a process-wide singleton and points HttpClient's default
 * proxy at it, so requests sent through that proxy arrive here whatever their host. The accept
 * loop hands each connection to its own task. That task reads one request, records it in Requests,
 * answers from Pages by exact URL or with 404, and closes the connection. Tests fill Pages and
 * read Requests while server tasks use them, hence the concurrent collections.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Gartetro.Native.Tests;

/// <summary>
/// The pages' web server, on loopback only: the device's proxy, so every request of the app (any
/// host) reaches it. Unknown URLs answer 404; every request is recorded.
/// </summary>
public sealed class PageServer
{
    public record Response(int Status, string Body, string ContentType = "text/html", string Headers = "");
    public record Request(string Method, string Url, string Headers, string Body);

    /// <summary>
    /// Port 0 lets the OS pick a free port; Start reads the real one from LocalEndpoint after
    /// listening begins.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public ConcurrentDictionary<string, Response> Pages { get; } = new();
    public ConcurrentQueue<Request> Requests { get; } = new();

    public static PageServer Instance { get; } = Start();

    private static PageServer Start()
    {
        var server = new PageServer();
        server._listener.Start();
        // The port is only known once the listener has started, so the proxy is set after Start.
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)server._listener.LocalEndpoint).Port}");
        // Fire-and-forget, so Start returns while connections keep being accepted for the life of
        // the process.
        _ = Task.Run(server.AcceptAsync);
        return server;
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            // Each client gets its own task, so a slow request does not hold up further accepts.
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        // Disposing the client closes the connection, which matches the "Connection: close" header
        // sent back.
        using var _ = client;
        var stream = client.GetStream();
        // The body is read through this same buffered reader, not the stream. ASCII maps each byte
        // to one char, so Content-Length bytes equal the chars ReadBlock must read.
        var reader = new StreamReader(stream, Encoding.ASCII);
        var requestLine = (reader.ReadLine() ?? "").Split(' ');
        var headers = new StringBuilder();
        var length = 0;
        for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
        {
            headers.AppendLine(line);
            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
            {
                // "Content-Length:" is 15 characters, so "Content-Length: 42" yields 42.
                length = int.Parse(line[15..].Trim());
            }
        }

        var body = new char[length];
        reader.ReadBlock(body, 0, length);
        var url = requestLine.Length > 1 ? requestLine[1] : "";
        Requests.Enqueue(new Request(requestLine[0], url, headers.ToString(), new string(body)));

        var response = Pages.TryGetValue(url, out var page) ? page : new Response(404, "not found");
        var content = Encoding.UTF8.GetBytes(response.Body);
        // For 404 the reason phrase comes out as "Not Found". Content-Length counts UTF-8 bytes,
        // not chars. Extra Headers are appended verbatim, so each must end in "\r\n".
        var head = $"HTTP/1.1 {response.Status} {new HttpResponseMessage((HttpStatusCode)response.Status).ReasonPhrase}\r\nContent-Type: {response.ContentType}\r\nContent-Length: {content.Length}\r\n"
            + response.Headers
            + "Connection: close\r\n\r\n";
        stream.Write(Encoding.ASCII.GetBytes(head));
        stream.Write(content);
    }
}
