/*
 * Event arguments that report whether a downloaded file was saved.
 */
namespace Gartetro.Native.Models;

public class DownloadEventArgs : EventArgs
{
    public bool FileSaved;

    public DownloadEventArgs(bool fileSaved)
    {
        FileSaved = fileSaved;
    }
}
