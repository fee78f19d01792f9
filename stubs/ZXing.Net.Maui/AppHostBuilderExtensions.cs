// Stand-in for ZXing.Net.Maui.Controls' UseBarcodeReader.
namespace ZXing.Net.Maui.Controls;

public static class AppHostBuilderExtensions
{
    // The real call registers the camera view's platform handlers; the stand-in view reads the device's camera itself and needs no setup.
    public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}
