// Stand-in for ZXing.Net.Maui's reader options, detection results and their event args.
namespace ZXing.Net.Maui;

public class BarcodeReaderOptions
{
    public BarcodeFormat Formats { get; set; }
    public bool AutoRotate { get; set; }
    public bool Multiple { get; set; }
}

public class BarcodeResult
{
    public string Value { get; init; }
}

public class BarcodeDetectionEventArgs(BarcodeResult[] results) : EventArgs
{
    public BarcodeResult[] Results { get; } = results;
}
