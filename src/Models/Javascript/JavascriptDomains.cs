/*
 * Domain name constants; passed as the domain to JavascriptAttributes, they match
 * JavascriptMethodAttribute.DomainName ignoring case.
 */
namespace Gartetro.Native.Models.Javascript;

public static class JavascriptDomains
{
    public const string Basic = "basic";
    public const string Biometric = "biometric";
    public const string Browser = "browser";
    public const string File = "file";
    public const string Push = "push";
    public const string Scanner = "scanner";
    public const string Sharing = "sharing";
    public const string User = "user";
    public const string Visual = "visual";
}
