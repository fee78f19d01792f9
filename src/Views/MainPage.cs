/*
 * Builds a launch screen in code: one absolute layout stacks a centered logo, a bottom-aligned
 * column of loading, error and version blocks, and a full-page web view. The view model's
 * IsLoading and HasError properties drive the visibility of each block through bindings, and a
 * converter combines both to decide when the web view shows. The constructor must create the
 * sub-layouts before SetBindings and CreatePageLayout run, because both read those fields. A
 * connectivity change triggers a reload only while the launch screen is showing and internet
 * access has just returned. Size changes are passed to the orientation service and re-center the
 * logo against uneven safe-area insets.
 */
using CommunityToolkit.Maui.Markup;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Networking;
using Gartetro.Native.Converters;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;
using Gartetro.Native.ViewModels;
using System.Collections.Generic;

namespace Gartetro.Native.Views;

public class MainPage : ContentPage
{
    // Dependecies
    private readonly GartetroWebView _gartetroWebView;
    private readonly IDeviceOrientationService _deviceOrientationService;
    private readonly GartetroViewViewModel _gartetroViewViewModel;
    private readonly AppConfiguration _appConfiguration;
    private readonly IApplicationEventService _applicationEventService;
    private readonly IAppVisualsService _appVisualsService;

    // Layouts
    private VerticalStackLayout _loadingStack;
    private VerticalStackLayout _errorStack;
    private VerticalStackLayout _versionStack;
    private Grid _logoLayout;

    // Loading
    private ActivityIndicator _activityIndicator;

    // Content
    private Label _poweredByLabel;
    private Label _versionLabel;

    // Error
    private Label _errorLabel;
    private Button _errorButton;

    // Reload when internet access returns
    private NetworkAccess _lastNetworkAccess;
    /// <summary>
    /// ConstrainedInternet counts as having internet. Unknown is in neither list, so a change from
    /// or to Unknown never triggers a reload.
    /// </summary>
    private static readonly List<NetworkAccess> _networkWithInternet = [NetworkAccess.Internet, NetworkAccess.ConstrainedInternet];
    private static readonly List<NetworkAccess> _networkWithoutInternet = [NetworkAccess.None, NetworkAccess.Local];

    public MainPage(GartetroWebView gartetroWebView, GartetroViewViewModel gartetroViewViewModel, IDeviceOrientationService deviceOrientationService, ILogger<ApplicationLog> logger, IApplicationEventService applicationEventService, IPushNotificationService pushNotificationService, AppConfiguration appConfiguration, IAppVisualsService appVisualsService)
    {
        _gartetroWebView = gartetroWebView;
        // Hidden from the start so the launch screen shows first. SetBindings later replaces this
        // value with the converter-driven binding.
        _gartetroWebView.IsVisible = false;
        _gartetroViewViewModel = gartetroViewViewModel;
        _deviceOrientationService = deviceOrientationService;
        _appConfiguration = appConfiguration;
        _applicationEventService = applicationEventService;
        _appVisualsService = appVisualsService;

        // Set before any binding is created so that path-only bindings such as "IsLoading" resolve
        // against the view model.
        BindingContext = _gartetroViewViewModel;

        // Order matters here. SetBindings and CreatePageLayout dereference the fields that these
        // Create methods assign, and CreateErrorLayout reads ReloadCommand, so the view model must
        // already be assigned.
        CreateLoadingLayout();
        CreateErrorLayout();
        CreateVersionLayout();
        CreateLogoGridLayout();
        SetBindings();

        Content = CreatePageLayout();
        Padding = new(0);
        Background = _appConfiguration.LaunchBackgroundColor;

        // Seeds the previous state so the first change event is compared against the real starting
        // access.
        _lastNetworkAccess = Connectivity.Current.NetworkAccess;
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
    }

    private void SetBindings()
    {
        var multiBinding = new MultiBinding()
        {
            Converter = new ShowWebViewConverter()
        };

        // The order of the child bindings fixes the order of the values passed to
        // ShowWebViewConverter: IsLoading first, then HasError.
        multiBinding.Bindings.Add(new Binding("IsLoading", BindingMode.OneWay));
        multiBinding.Bindings.Add(new Binding("HasError", BindingMode.OneWay));

        _gartetroWebView.SetBinding(IsVisibleProperty, multiBinding);
        _gartetroWebView.SetBinding(WebView.SourceProperty, nameof(GartetroViewViewModel.Source), BindingMode.OneWay);


        _loadingStack.SetBinding(IsVisibleProperty, new Binding("IsLoading", BindingMode.OneWay));
        _errorStack.SetBinding(IsVisibleProperty, new Binding("HasError", BindingMode.OneWay));
        _errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage", BindingMode.TwoWay));
        _errorLabel.SetBinding(IsVisibleProperty, new Binding("HasError", BindingMode.OneWay));
        _versionLabel.SetBinding(Label.TextProperty, new Binding("VersionNumber", BindingMode.OneWay));
    }

    private AbsoluteLayout CreatePageLayout()
    {
        // Children are drawn in order, so the web view, added last and sized to the whole page,
        // covers the logo and the bottom content whenever it is visible.
        AbsoluteLayout stack = new AbsoluteLayout
        {
            Children =
        {
            _logoLayout,
            CreateContentStackLayout(),
            _gartetroWebView.LayoutFlags(AbsoluteLayoutFlags.All).LayoutBounds(0, 0, 1, 1)
        }
        };

        return stack.LayoutFlags(AbsoluteLayoutFlags.All).LayoutBounds(0, 0, 1, 1);
    }

    private void CreateLogoGridLayout()
    {
        double iconSize = GetIconSize();
       
        Image logoImage = new()
        {
            Source = "SplashImage",
            IsVisible = true,
            Aspect = Aspect.AspectFit
        };

        // PositionProportional treats 0.5, 0.5 as the center of the page, while the width and
        // height stay absolute, for example 288 by 288 on Android.
        _logoLayout = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                logoImage.Center()
            }
        }.LayoutFlags(AbsoluteLayoutFlags.PositionProportional).LayoutBounds(0.5, 0.5, iconSize, iconSize);
    }

    private static double GetIconSize()
    {
        if (OperatingSystem.IsAndroid())
        {
            return 288;
        }
        else
        {
            return 240;
        }
    }

    private VerticalStackLayout CreateContentStackLayout()
    {
        VerticalStackLayout contentStack = new VerticalStackLayout
        {
            Children =
        {
            _loadingStack,
            _errorStack,
            _versionStack
        },
            VerticalOptions = LayoutOptions.End
        };

        // The box fills the whole page, and VerticalOptions.End pushes the three stacks to its
        // bottom edge.
        return contentStack.LayoutFlags(AbsoluteLayoutFlags.All).LayoutBounds(0.5, 1, 1, 1);
    }

    private void CreateLoadingLayout()
    {
        _activityIndicator = new ActivityIndicator()
        {
            IsRunning = true,
            Color = _appConfiguration.LaunchContentColor
        };

        _loadingStack = new VerticalStackLayout
        {
            Children = { _activityIndicator.Center() },
            Margin = new(0, 0, 0, 20),
            VerticalOptions = LayoutOptions.End
        };
    }

    private void CreateErrorLayout()
    {
        var backgroundColor = _appConfiguration.LaunchContentColor;
        // Picks whichever of black or white contrasts with the button background: a light launch
        // color gives black text.
        var textColor = ColorUtility.IsLightColor(backgroundColor) ? Colors.Black : Colors.White;

        // The label text uses the launch content color, the same color as the button background.
        _errorLabel = new Label()
        {
            Margin = new(0),
            Padding = new(0, 0, 0, 20),
            FontSize = 12,
            TextColor = backgroundColor
        };

        _errorButton = new Button()
        {
            Text = "Reload",
            BackgroundColor = backgroundColor,
            TextColor = textColor,
            Command = _gartetroViewViewModel.ReloadCommand
        };

        _errorStack = new VerticalStackLayout
        {
            Children =
            {
                _errorLabel.Center().Padding(new(0, 0, 0, 20)),
                _errorButton.Center()
            },
            Margin = new(0, 0, 0, 20),
            VerticalOptions = LayoutOptions.End
        };
    }

    private void CreateVersionLayout()
    {
        var textColor = _appConfiguration.LaunchContentColor;

        _poweredByLabel = new Label()
        {
            Margin = new(0, 5, 0, 0),
            Text = "Powered by gartetro",
            FontSize = 14,
            Opacity = 0.4,
            TextColor = textColor
        };

        _versionLabel = new Label()
        {
            Margin = new(0),
            FontSize = 12,
            Opacity = 0.4,
            TextColor = textColor
        };

        _versionStack = new VerticalStackLayout
        {
            Children =
            {
                _poweredByLabel.Center(),
                _versionLabel.Center()
            },
            VerticalOptions = LayoutOptions.End,
            Padding = new(0, 0, 0, 10)
        };
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // While the app is in the background or the web view already shows, the method only
        // records the new state. A later event then compares against the latest access rather than
        // a stale one.
        if (_applicationEventService.IsAppInBackground || _gartetroWebView.IsVisible)
        {
            _lastNetworkAccess = e.NetworkAccess;
            return;
        }

        // Reloads only on a transition from no internet to internet. For example, None to Internet
        // or Local to ConstrainedInternet reloads, but Internet to ConstrainedInternet does not.
        if (_networkWithoutInternet.Contains(_lastNetworkAccess) && _networkWithInternet.Contains(e.NetworkAccess))
        {
            _gartetroViewViewModel.Reload();
        }

        _lastNetworkAccess = e.NetworkAccess;
    }

    protected override bool OnBackButtonPressed()
    {
        // The back press goes to the web view's history first. Only when WebGoBack returns false
        // does the page fall back to the default back behavior.
        return _gartetroWebView.WebGoBack() || base.OnBackButtonPressed();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Forwards every new page size so the orientation service sees rotations and resizes.
        _deviceOrientationService.ViewSizeChange(width, height);
        CalculateAndSetLogoPosition();
    }

    private void CalculateAndSetLogoPosition()
    {
        var safeAreaInsets = _appVisualsService.GetSafeAreaInsets();
        double translationY = 0;
        // The logo moves by half the difference between the bottom and top insets. For example,
        // Bottom 34 and Top 47 give -13, so translationY becomes -6.5 and the logo shifts 6.5
        // units up.
        double height = safeAreaInsets.Bottom - safeAreaInsets.Top;
        if (height != 0)
        {
            translationY = height / 2;
        }

        // Assigns only when the value differs, so repeated size allocations with unchanged insets
        // leave the property untouched.
        if (_logoLayout.TranslationY != translationY)
        {
            _logoLayout.TranslationY = translationY;
        }
    }
}
