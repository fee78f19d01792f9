/*
 * Holds a file name and a disposition type, the parts of a Content-Disposition header.
 */
namespace Gartetro.Native.Utilities.HttpUtilities;

public class HttpUtilityContentDisposition
{
    public string? FileName { get; set; }
    public string? DispositionType { get; set; }
}
