// Stand-in for ZXing.Net.Maui.Controls.CameraBarcodeReaderView: the device's camera (StandIn.DeviceState.CameraSees) stands in for the preview and decoder.
namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View
{
    public static readonly BindableProperty IsDetectingProperty = BindableProperty.Create(
        nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true,
        propertyChanged: (bindable, _, value) => ((CameraBarcodeReaderView)bindable).Listen((bool)value));

    private bool _listening;

    /// <summary>
    /// Listens to the device camera from construction on, before any handler or page; the real view
    /// reads the camera only once its platform handler is connected.
    /// </summary>
    public CameraBarcodeReaderView() => Listen(true);

    public BarcodeReaderOptions Options { get; set; } = new();

    public bool IsDetecting
    {
        get => (bool)GetValue(IsDetectingProperty);
        set => SetValue(IsDetectingProperty, value);
    }

    /// <summary>Raised on the camera's thread (here, the device's), as the real reader raises it off the main thread.</summary>
    public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

    private void Listen(bool on)
    {
        if (on == _listening) return;
        _listening = on;
        if (on) StandIn.DeviceState.CameraSees += OnCameraSees;
        else StandIn.DeviceState.CameraSees -= OnCameraSees;
    }

    private void OnCameraSees(string formatName, string text)
    {
        var name = Enum.GetNames<BarcodeFormat>().FirstOrDefault(n => string.Equals(n, formatName, StringComparison.OrdinalIgnoreCase));
        var format = name is null ? default : Enum.Parse<BarcodeFormat>(name);
        if (format == default || (Options.Formats & format) == 0)
        {
            StandIn.DeviceState.Log($"camera: {formatName} not among the reader's formats");
            return;
        }
        BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs([new BarcodeResult { Value = text }]));
    }
}
