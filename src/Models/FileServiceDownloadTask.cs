/*
 * Describes a file download: URL, name, content type, optional size, and cookies to send.
 */
namespace Gartetro.Native.Models;

public class FileServiceDownloadTask
{
    #nullable disable
    public string Url { get; set; }
    public string FileName { get; set; }
    public string ContentType { get; set; }
    public long? Size { get; set; }
    #nullable restore
    public Dictionary<string, string> Cookies { get; set; }
    public FileServiceDownloadTask()
    {
        // Cookies starts empty, so callers can add entries without a null check.
        Cookies = new Dictionary<string, string>();
    }
}
