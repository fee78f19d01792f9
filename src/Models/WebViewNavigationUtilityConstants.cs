namespace Gartetro.Native.Models;

/// <summary>
/// Fixed lists of domains, local address prefixes, the external-link query pair and the allowed URL
/// schemes.
/// </summary>
public static class WebViewNavigationUtilityConstants
{
	public static readonly string[] _gartetroDomains = [ "gartetrodev.example", "gartetrotest.example", "gartetroapp.example" ];
	public static readonly string[] _gartetroLoginDomains = [ "login.gartetrodev.example", "login.gartetrotest.example", "login.uat.gartetrotest.example", "login.gartetroapp.example" ];
	public static readonly string[] _mediaDomains = [ "blob.core.windows.net", "media.gartetroapp.example", "media.gartetrotest.example", "media.gartetrodev.example" ];
	/// <summary>
	/// The first entry ends in a dot, so it can only match as a prefix of an address.
	/// </summary>
	public static readonly string[] _localIps = [ "192.168.", "127.0.0.1" ];
	public static readonly string ExternalLinkQueryParamName = "external";
	public static readonly string ExternalLinkQueryParamValue = "true";
    /// <summary>
    /// Scheme names are lowercase and have no trailing colon.
    /// </summary>
    public static readonly string[] AllowedSchemes = ["http", "https", "ftp", "ftps"];
}
