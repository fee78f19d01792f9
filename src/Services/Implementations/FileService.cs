/*
 * Provides file helpers: several OpenExternalFile overloads that fill unspecified arguments with
 * null and pass a FileServiceDownloadTask to the task-based overload, and a variant that first
 * reads only a URL's response headers to fill in the file name, size and content type. It also
 * opens resources embedded in this assembly and formats byte counts for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities.HttpUtilities;

namespace Gartetro.Native.Services.Implementations;

public class FileService : IFileService
{
    public List<string> HttpQueue { get; } = new();

    private readonly IHttpService _httpService;
    private readonly ILogger<ApplicationLog> _logger;

    private readonly Assembly _assembly;

    public FileService(IHttpService httpService, ILogger<ApplicationLog> logger)
    {
        _httpService = httpService;
        _logger = logger;
        _assembly = typeof(FileService).GetTypeInfo().Assembly;
    }

    private static readonly string[] _whitelistExtensions = new string[] {
        "zip",
        "tiff",
        "pdf",
        "pptx",
        "wav",
        "jpg",
        "gif",
        "docx",
        "xlsx",
        "mov",
        "mp4",
        "jpeg",
        "png",
        "mp3",
        "doc",
        "xls",
        "ppt",
        "dotx",
        "webm",
    };

    public void OpenExternalFile(FileServiceDownloadTask task)
    {
    }

    public void OpenExternalFile(string url, string? contentType, long? size)
    {
        OpenExternalFile(url, null, null, contentType, size);
    }

    public void OpenExternalFile(string url, string? fileName, string? contentType, long? size)
    {
        OpenExternalFile(url, fileName, null, contentType, size);
    }

    public void OpenExternalFile(string url, Dictionary<string, string>? cookies, string? contentType, long? size)
    {
        OpenExternalFile(url, null, cookies, contentType, size);
    }

    public void OpenExternalFile(string url, string? fileName, Dictionary<string, string>? cookies, string? contentType, long? size)
    {
        OpenExternalFile(new FileServiceDownloadTask
        {
            Url = url,
            FileName = fileName,
            ContentType = contentType,
            Size = size,
            Cookies = cookies
        });
    }

    /// <summary>
    /// Builds the task from response headers rather than the body; when no cookies are given, they
    /// are taken from GetCookiesForUrl and sent with the header request.
    /// </summary>
    public async Task OpenExternalFileWithoutPrefetch(string url, Dictionary<string, string>? cookies)
    {
        var task = new FileServiceDownloadTask { Url = url, Cookies = cookies };

        if (cookies == null || cookies.Keys == null || cookies.Keys.Count == 0)
        {
            task.Cookies = GetCookiesForUrl(url);
        }

        var headers = await _httpService.GetHeadersAsync(
            uri: new Uri(url),
            request: new HttpUtilityRequest { Cookies = task.Cookies });
        var headersDisposition = _httpService.GetContentDisposition(headers);

        if (headersDisposition != null)
        {
            // The file name is set only when a Content-Disposition header is present; otherwise it
            // stays null.
            task.FileName = headersDisposition.FileName;
        }

        task.Size = _httpService.GetContentLength(headers);
        // A response without a content type is treated as generic binary data.
        task.ContentType = _httpService.GetContentType(headers) ?? "application/octet-stream";

        OpenExternalFile(task);
    }

    public Dictionary<string, string>? GetCookiesForUrl(string url)
    {
        return null;
    }

    /// <summary>
    /// path must be the full manifest resource name in this assembly; GetManifestResourceStream
    /// returns null when no such resource exists, and the caller owns and must dispose the returned
    /// stream.
    /// </summary>
    public Stream? GetResourceStream(string path)
    {
        return _assembly.GetManifestResourceStream(path);
    }

    /// <summary>
    /// Picks the largest 1024-based unit the absolute value reaches via floor(log base 1024),
    /// rounds to one decimal and reapplies the sign: 1536 gives place 1 and "1.5 KB", 1023 stays
    /// "1023 B", and -2048 gives "-2 KB".
    /// </summary>
    public string BytesToString(long byteCount)
    {
        string[] suf = { " B", " KB", " MB", " GB", " TB", " PB", " EB" };
        // Zero is handled first because Math.Log(0) is negative infinity, which cannot be
        // converted to a unit index.
        if (byteCount == 0)
            return "0" + suf[0];
        long bytes = Math.Abs(byteCount);
        int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
        double num = Math.Round(bytes / Math.Pow(1024, place), 1);
        // ToString uses the current culture, so the decimal separator may be a comma.
        return (Math.Sign(byteCount) * num).ToString() + suf[place];
    }
}
