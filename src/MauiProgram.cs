using CommunityToolkit.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZXing.Net.Maui.Controls;
using Gartetro.Native.Models;
using Gartetro.Native.Platforms.Android.Notifications;
using Gartetro.Native.Platforms.Biometric;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Platforms.Javascript;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Platforms.Services.Implementations;
using Gartetro.Native.Services.Implementations;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.ViewModels;
using Gartetro.Native.Views;

namespace Gartetro.Native;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseBarcodeReader();

        // The settings ship as the package file appsettings.json.
        using var settingsStream = FileSystem.OpenAppPackageFileAsync("appsettings.json").GetAwaiter().GetResult();
        var configuration = new ConfigurationBuilder().AddJsonStream(settingsStream).Build();
        var appConfiguration = AppConfiguration.Parse(configuration.GetSection(nameof(AppConfiguration)));
        // The brand stored at login is the current app from the next launch on.
        appConfiguration.CurrentAppUri = AppService.GetCurrentAppUriStatic(appConfiguration);

        builder.Services.AddSingleton(appConfiguration);
        builder.Services.AddSingleton<IAppService, AppService>();
        builder.Services.AddSingleton<IApplicationEventService, ApplicationEventService>();
        builder.Services.AddSingleton<IApplicationNavigationService, ApplicationNavigationService>();
        builder.Services.AddSingleton<IWebViewNavigationService, WebViewNavigationService>();
        builder.Services.AddSingleton<IHttpService, HttpService>();
        builder.Services.AddSingleton<IUserService, UserService>();
        builder.Services.AddSingleton<IPushNotificationService, PushNotificationService>();
        builder.Services.AddSingleton<IZXingScannerService, ZXingScannerService>();
        builder.Services.AddSingleton<ILocalNotificationService, LocalNotificationService>();
        builder.Services.AddSingleton<IBiometricAuthenticationService, BiometricAuthenticationService>();
        builder.Services.AddSingleton<IPermissionService, PermissionService>();
        builder.Services.AddSingleton<IFcmService, FcmService>();
        builder.Services.AddSingleton<INativeWebEventService, NativeWebEventService>();
        builder.Services.AddSingleton<IGartetroSharingService, GartetroSharingService>();
        builder.Services.AddSingleton<IAppVisualsService, AppVisualsService>();
        builder.Services.AddSingleton<IDeviceOrientationService, DeviceOrientationService>();
        builder.Services.AddSingleton<GartetroViewViewModel>();
        builder.Services.AddSingleton<JavascriptInterface>();
        builder.Services.AddSingleton<GartetroWebView>();
        builder.Services.AddSingleton<MainPage>();

#if DEBUG
        builder.Logging.AddDebug();
#endif

        return builder.Build();
    }
}
