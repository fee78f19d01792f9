/*
 * Kinds of web view client error, numbered from one: general, HTTP, SSL.
 */
namespace Gartetro.Native.Enums;

public enum AdvancedWebViewClientErrorType
{
    GeneralError = 1,
    HttpError = 2,
    SSLError = 3
}
