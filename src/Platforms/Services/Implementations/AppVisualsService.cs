using AndroidX.Core.View;
using Gartetro.Native.Models;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;

namespace Gartetro.Native.Platforms.Services.Implementations;

public class AppVisualsService : IAppVisualsService
{
    private readonly AppConfiguration _appConfiguration;

    public AppVisualsService(AppConfiguration appConfiguration)
    {
        _appConfiguration = appConfiguration;
    }

    public void SetStatusBarStyleToDefault()
    {
        SetStatusBarStyle(_appConfiguration.StatusBarBackgroundColor);
    }

    /// <summary>
    /// Colours the current activity's status bar; a light colour gets dark icons.
    /// </summary>
    public void SetStatusBarStyle(Color backgroundColor)
    {
        var window = Platform.CurrentActivity?.Window;
        if (window == null)
        {
            return;
        }

        window.SetStatusBarColor(global::Android.Graphics.Color.ParseColor(backgroundColor.ToArgbHex(true)));
        WindowCompat.GetInsetsController(window, window.DecorView).AppearanceLightStatusBars = ColorUtility.IsLightColor(backgroundColor);
    }

    /// <summary>
    /// The system bars' insets of the current window; none while no window is shown.
    /// </summary>
    public Thickness GetSafeAreaInsets()
    {
        var decorView = Platform.CurrentActivity?.Window?.DecorView;
        var insets = decorView == null ? null : ViewCompat.GetRootWindowInsets(decorView)?.GetInsets(WindowInsetsCompat.Type.SystemBars());

        return insets == null ? new Thickness(0) : new Thickness(insets.Left, insets.Top, insets.Right, insets.Bottom);
    }
}
