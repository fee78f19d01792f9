/*
 * Asynchronous lookups of app version and app domain; either result may be null.
 */
using Gartetro.Native.Models.Api;

namespace Gartetro.Native.Services.Interfaces;

public interface IApiService
{
    Task<AppVersionLookupResponse?> GetAppVersionAsync();
    Task<AppDomainLookupResponse?> GetAppDomainAsync();
}
