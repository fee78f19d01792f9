using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Gartetro.Native.Models;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.ViewModels;

/// <summary>
/// The state of the main screen: the web view's source, the splash while content loads, the error
/// with its Reload, the version label and what is shown over the web view.
/// </summary>
public class GartetroViewViewModel : INotifyPropertyChanged
{
    private WebViewSource _source;
    private bool _isLoading = true;
    private bool _hasError;
    private string? _errorMessage;
    private Action? _hideMedia;

    public GartetroViewViewModel(IAppService appService, AppConfiguration appConfiguration, IApplicationEventService applicationEventService)
    {
        _source = appService.GetCurrentAppUri(appConfiguration)!;
        VersionNumber = $"{AppInfo.VersionString} ({AppInfo.BuildString})";
        ReloadCommand = new Command(Reload);

        // An app-domain page stays on the splash until it calls basic_appIsReady.
        applicationEventService.OnAppReady += (s, e) => SetContentLoaded(0);
        applicationEventService.OnReloadWebView += (s, e) => MainThread.BeginInvokeOnMainThread(Reload);
        applicationEventService.OnAppOpenedFromUrl += (s, uri) => MainThread.BeginInvokeOnMainThread(() =>
        {
            SetError();
            SetLoading(true);
            Source = uri;
        });
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public WebViewSource Source
    {
        get => _source;
        set => SetProperty(ref _source, value);
    }

    /// <summary>
    /// True while the splash and spinner cover the web view.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    public string VersionNumber { get; }

    public ICommand ReloadCommand { get; }

    /// <summary>
    /// True while a page such as the barcode scanner is shown over the web view.
    /// </summary>
    public bool IsMedia => _hideMedia != null;

    /// <summary>
    /// Clears the error and loads the current source again behind the splash.
    /// </summary>
    public void Reload()
    {
        SetError();
        SetLoading(true);
        // A new source object makes the web view load even when the URL is unchanged.
        Source = new UrlWebViewSource { Url = ((UrlWebViewSource)Source).Url };
    }

    /// <summary>
    /// No description clears the error; otherwise the error screen shows it with Reload.
    /// </summary>
    public void SetError(string? description = null, string? failingUrl = null, int? errorCode = null)
    {
        ErrorMessage = description;
        HasError = description != null;
        if (HasError)
        {
            IsLoading = false;
        }
    }

    public bool IsErrorSet() => HasError;

    public void SetLoading(bool isLoading) => IsLoading = isLoading;

    /// <summary>
    /// The splash covers the web view until the content counts as loaded.
    /// </summary>
    public void SetContentAsUnloaded(bool deactivateHistoryButton = false) => IsLoading = true;

    /// <summary>
    /// Shows the web view after the delay, unless an error came first.
    /// </summary>
    public async void SetContentLoaded(int delay)
    {
        await Task.Delay(delay);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!HasError)
            {
                IsLoading = false;
            }
        });
    }

    /// <summary>
    /// The rule of ShowWebViewConverter: the web view shows when it is neither loading nor failed.
    /// </summary>
    public bool IsWebViewVisible() => !IsLoading && !HasError;

    /// <summary>
    /// Marks a page as shown over the web view, with the action that closes it; null clears it.
    /// </summary>
    public void ShowMedia(Action? hideMedia) => _hideMedia = hideMedia;

    /// <summary>
    /// Closes what is shown over the web view; false when nothing was shown.
    /// </summary>
    public bool HideMedia()
    {
        var hideMedia = _hideMedia;
        _hideMedia = null;
        hideMedia?.Invoke();
        return hideMedia != null;
    }

    private void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
