// Stand-in for Android.App.DownloadManager (Android platform): the system's download service, fetching a URL with the request's headers into the device's shared Downloads folder.
using StandIn;

namespace Android.App;

public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1 }

/// <summary>The system's download service (Context.DownloadService).</summary>
public class DownloadManager : Java.Lang.Object
{
    static readonly HttpClient _client = new(new HttpClientHandler { UseCookies = false });
    static long _lastId;

    /// <summary>Queues the download and returns its id; the file is fetched in the background.</summary>
    public long Enqueue(Request request)
    {
        var url = request.Uri.ToString();
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new Java.Lang.IllegalArgumentException("Can only download HTTP/HTTPS URIs: " + url);
        var headers = request.Headers.ToList();
        var id = Interlocked.Increment(ref _lastId);
        var folder = Android.OS.Environment.GetExternalStoragePublicDirectory(request.DirType).AbsolutePath;
        string path;
        lock (_client)
        {
            path = UniquePath(Path.Combine(folder, request.SubPath ?? Path.GetFileName(new System.Uri(url).AbsolutePath)));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Create(path).Dispose(); // reserves the name, as the download service does
        }
        DeviceState.Log($"download {id}: {url} -> {path} title=\"{request.Title}\" headers=[{string.Join(", ", headers.Select(h => h.Key + ": " + h.Value))}] visibility={request.Visibility}");
        // The device is not idle while a download runs.
        var looper = AndroidSystem.MainLooper;
        looper?.BeginOperation();
        Task.Run(async () =>
        {
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var (name, value) in headers) message.Headers.TryAddWithoutValidation(name, value);
                using var response = await _client.SendAsync(message);
                response.EnsureSuccessStatusCode();
                await using (var file = File.Create(path)) await response.Content.CopyToAsync(file);
                // Completion is only logged in this stub, which sends no ACTION_DOWNLOAD_COMPLETE
                // broadcast and shows no notification whatever the visibility; Android's service
                // broadcasts on completion and shows a notification for visible downloads.
                DeviceState.Log($"download {id} complete: {path} ({new FileInfo(path).Length} bytes)");
            }
            catch (Exception e)
            {
                File.Delete(path);
                DeviceState.Log($"download {id} failed: {e.Message}");
            }
            finally { looper?.EndOperation(); }
        });
        return id;
    }

    /// <summary>As the download service does, an existing name gets "-1", "-2", … before its extension.</summary>
    static string UniquePath(string path)
    {
        var (folder, name, ext) = (Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path), Path.GetExtension(path));
        for (var i = 1; File.Exists(path); i++) path = Path.Combine(folder, $"{name}-{i}{ext}");
        return path;
    }

    public class Request(Android.Net.Uri uri) : Java.Lang.Object
    {
        internal Android.Net.Uri Uri { get; } = uri;
        internal string Title { get; private set; }
        internal List<KeyValuePair<string, string>> Headers { get; } = [];
        internal DownloadVisibility Visibility { get; private set; } = DownloadVisibility.Visible;
        internal string DirType { get; private set; } = Android.OS.Environment.DirectoryDownloads;
        internal string SubPath { get; private set; }

        public Request SetTitle(string title) { Title = title; return this; }
        public Request AddRequestHeader(string header, string value) { Headers.Add(new(header, value)); return this; }
        /// <summary>
        /// This stub ignores the call, whereas Android marks the finished file for the media
        /// scanner.
        /// </summary>
        public void AllowScanningByMediaScanner() { }
        public Request SetNotificationVisibility(DownloadVisibility visibility) { Visibility = visibility; return this; }
        public Request SetDestinationInExternalPublicDir(string dirType, string subPath) { DirType = dirType; SubPath = subPath; return this; }
    }
}
