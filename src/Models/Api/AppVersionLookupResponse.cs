/*
 * Version lookup answer: an optional version and download link, with flags for a direct download
 * link and a required update.
 */
using System;

namespace Gartetro.Native.Models.Api;

public class AppVersionLookupResponse
{
    public string? Version { get; set; }
    public Uri? DownloadUrl { get; set; }
    public bool IsDirectDownloadUrl { get; set; }
    public bool IsRequiredUpdate { get; set; }
}
