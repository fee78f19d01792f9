/*
 * Factory contract for a barcode scanner page; the format list is optional and nullable.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System.Collections.Generic;
    using Gartetro.Native.Services.Implementations;

    public interface IZXingScannerService
    {
        BarcodeScannerPage CreateBarcodeScanner(IEnumerable<string>? formats = default);
    }
}
