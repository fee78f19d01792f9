/*
 * Lookup answer for the app domain: a status with optional details, plus the current app URI and
 * base URI.
 */
using System;

namespace Gartetro.Native.Models.Api;

public class AppDomainLookupResponse
{
    public AppDomainLookupStatusResponse Status { get; set; }
    public string? StatusDetails { get; set; }
    public Uri CurrentAppUri { get; set; } = null!;
    public Uri BaseUri { get; set; } = null!;
}
