// Stand-in for ZXing.Net.Maui's BarcodeFormat: one bit per format.
namespace ZXing.Net.Maui;

[Flags]
public enum BarcodeFormat
{
    Codabar = 1 << 1,
    Code39 = 1 << 2,
    Code93 = 1 << 3,
    Code128 = 1 << 4,
    Ean8 = 1 << 6,
    Ean13 = 1 << 7,
    QrCode = 1 << 11,
    UpcA = 1 << 14,
    UpcE = 1 << 15,
}
