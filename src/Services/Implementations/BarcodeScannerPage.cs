using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Gartetro.Native.ViewModels;

namespace Gartetro.Native.Services.Implementations;

/// <summary>
/// A camera barcode reader shown over the app. The first code closes it with OnScanResult; back
/// closes it with OnCancelled.
/// </summary>
public class BarcodeScannerPage : ContentPage
{
    private readonly GartetroViewViewModel _gartetroViewViewModel;
    private readonly CameraBarcodeReaderView _barcodeReaderView;

    public event EventHandler? OnCancelled;
    public event EventHandler<BarcodeResult[]>? OnScanResult;

    public BarcodeScannerPage(BarcodeFormat formats, GartetroViewViewModel gartetroViewViewModel)
    {
        _gartetroViewViewModel = gartetroViewViewModel;
        _barcodeReaderView = new CameraBarcodeReaderView
        {
            Options = new BarcodeReaderOptions { Formats = formats, AutoRotate = true, Multiple = false }
        };
        _barcodeReaderView.BarcodesDetected += OnBarcodesDetected;
        Content = _barcodeReaderView;
    }

    public void Show()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Application.Current!.Windows[0].Page!.Navigation.PushModalAsync(this);
            _gartetroViewViewModel.ShowMedia(() =>
            {
                Close();
                OnCancelled?.Invoke(this, EventArgs.Empty);
            });
        });
    }

    /// <summary>
    /// Back goes to the main page, whose web view closes what is shown over it.
    /// </summary>
    protected override bool OnBackButtonPressed() => Application.Current!.Windows[0].Page!.SendBackButtonPressed();

    private void OnBarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        _barcodeReaderView.IsDetecting = false;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _gartetroViewViewModel.ShowMedia(null);
            Close();
            OnScanResult?.Invoke(this, e.Results);
        });
    }

    private void Close()
    {
        _barcodeReaderView.IsDetecting = false;
        Navigation.PopModalAsync();
    }
}
