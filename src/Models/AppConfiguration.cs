/*
 * Settings object bound from an IConfiguration section by Parse, which then reads three colours
 * from hex strings. It also derives the login callback URI from the login URI. The constructor
 * fills a fixed list of external login domains and the redirect query parameter name.
 * IsCurrentAppUriPristine compares hosts only.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Graphics;
using Gartetro.Native.Utilities;

namespace Gartetro.Native.Models;

public class AppConfiguration
{
    private Uri _loginUri;
    private Uri _loginCallbackUri;

    public Uri? ApiUri { get; set; }
    public Guid NativeAppSettingsToken { get; set; }
    public Uri BaseUri { get; set; } = null!;
    #nullable disable
    public Uri CurrentAppUri { get; set; }
    #nullable restore 
    /// <summary>
    /// Only the Host parts are compared, so a different scheme, port or path still counts as
    /// pristine. Both URIs must be set before this is read.
    /// </summary>
    public bool IsCurrentAppUriPristine => CurrentAppUri.Host == BaseUri.Host;
    #nullable disable
    public Uri LoginUri
    {
        get => _loginUri;
        set
        {
            _loginUri = value;
            _loginCallbackUri = new Uri(_loginUri, "/connect/authorize/callback");
        }
    }
    #nullable restore
    public Uri LoginCallbackUri => _loginCallbackUri;
    
    public string LoginCallbackUriParam { get; }

    public bool IsNonStoreApp { get; set; }
    public bool IsMultibrandedApp { get; set; }
    public Color LaunchBackgroundColor { get; set; }
    public Color LaunchContentColor { get; set; }
    public Color StatusBarBackgroundColor { get; set; }

    public PushSettings? PushSettings { get; set; }
    /// <summary>
    /// Fixed at false in this code.
    /// </summary>
    public static bool IsDevelopmentApp => false;

    public List<string> ValidExternalDomains { get; }

    /// <summary>
    /// Each colour is read as a raw string and converted, with white, black and white as the
    /// fallbacks for background, content and status bar.
    /// </summary>
    public static AppConfiguration Parse(IConfigurationSection section)
    {
        var config = section.Get<AppConfiguration>()!;
        config.LaunchBackgroundColor = ColorUtility.GetColorFromHex(section.GetValue<string>("LaunchBackgroundColor"), Colors.White);
        config.LaunchContentColor = ColorUtility.GetColorFromHex(section.GetValue<string>("LaunchContentColor"), Colors.Black);
        config.StatusBarBackgroundColor = ColorUtility.GetColorFromHex(section.GetValue<string>("StatusBarBackgroundColor"), Colors.White);
        return config;
    }

    /// <summary>
    /// The domain list and the parameter name are set here because neither has a setter.
    /// </summary>
    public AppConfiguration()
    {
        ValidExternalDomains =
        [
            "login.onmicrosoft.com",
            "login.microsoftonline.com",
            "passwordreset.microsoftonline.com",
            "sts.customer-a.example",
            "sts.customer-b.example",
            "sso.customer-c.example",
            "adfs.customer-d.example",
            "sts.customer-c.example",
            "adfs.customer-e.example",
            "sso.customer-f.example",
        ];
        LoginCallbackUriParam = "redirect_uri";
    }
}
