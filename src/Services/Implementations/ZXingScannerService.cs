using System;
using System.Collections.Generic;
using System.Linq;
using ZXing.Net.Maui;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.ViewModels;

namespace Gartetro.Native.Services.Implementations;

/// <summary>
/// Servicio que proporciona la implementación de ZXing.Net.MAUI
/// </summary>
public class ZXingScannerService : IZXingScannerService
{
    private readonly GartetroViewViewModel _gartetroViewViewModel;

    public ZXingScannerService(GartetroViewViewModel gartetroViewViewModel)
    {
        _gartetroViewViewModel = gartetroViewViewModel;
    }
    /// <summary>
    /// Mapeo de strings a BarcodeFormat de ZXing
    /// </summary>
    private static readonly Dictionary<string, BarcodeFormat> _barcodeFormatStrings = new()
    {
        { "code_128_reader", BarcodeFormat.Code128 },
        { "ean_reader", BarcodeFormat.Ean13 },
        { "ean_8_reader", BarcodeFormat.Ean8 },
        { "code_39_reader", BarcodeFormat.Code39 },
        { "code_39_vin_reader", BarcodeFormat.Code39 },
        { "codabar_reader", BarcodeFormat.Codabar },
        { "upc_reader", BarcodeFormat.UpcA },
        { "upc_e_reader", BarcodeFormat.UpcE },
        { "code_93_reader", BarcodeFormat.Code93 }
    };

    /// <summary>
    /// Crea una página de escáner de código de barras configurada
    /// </summary>
    public BarcodeScannerPage CreateBarcodeScanner(IEnumerable<string>? formats = null)
    {
        // Starts as the empty flag set, so any recognized format is added with OR, and zero later
        // means nothing was recognized.
        var barcodeFormats = default(BarcodeFormat);

        // Si se especifican formatos, convertirlos
        if (formats != null && formats.Any())
        {
            foreach (var format in formats)
            {
                // Si es un string de formato interno (ej: "code_128_reader"), convertirlo
                if (format.Contains("_reader"))
                {
                    if (_barcodeFormatStrings.ContainsKey(format))
                    {
                        // OR makes repeats harmless: "code_39_reader" and "code_39_vin_reader"
                        // both add the same Code39 flag.
                        barcodeFormats |= _barcodeFormatStrings.GetValueOrDefault(format);
                    }
                }
                // Si es un nombre de formato de ZXing directo
                else if (Enum.TryParse<BarcodeFormat>(format, out var zxingFormat))
                {
                    barcodeFormats |= zxingFormat;
                }
            }
        }

        // Si no se especificaron formatos, usar todos los disponibles
        if (barcodeFormats == default(BarcodeFormat))
        {
            // Also reached when every given name was unrecognized, so the scanner never gets an
            // empty format set; the result is the union of all nine mapped values.
            barcodeFormats = _barcodeFormatStrings.Values.Aggregate((current, options) => current | options);
        }

        return new BarcodeScannerPage(barcodeFormats, _gartetroViewViewModel);
    }
}
