/*
 * Status values of an app domain lookup, numbered implicitly so OK is zero.
 */
namespace Gartetro.Native.Models.Api;

public enum AppDomainLookupStatusResponse
{
    OK,
    NEW,
    GONE,
    INVALID
}
