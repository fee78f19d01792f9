/*
 * Contract for opening external files and related helpers. OpenExternalFile accepts either a
 * prepared download task or a URL with optional file name, cookies, content type and size. It sits
 * beside per-URL cookie lookup, resource streams and byte-count formatting.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Gartetro.Native.Models;

    public interface IFileService
    {
        void OpenExternalFile(FileServiceDownloadTask task);

        /// <summary>
        /// Size is nullable, so a file of unknown length can still be opened.
        /// </summary>
        void OpenExternalFile(string url, string contentType, long? size);

        void OpenExternalFile(string url, string fileName, string contentType, long? size);

        void OpenExternalFile(string url, Dictionary<string, string> cookies, string contentType, long? size);

        void OpenExternalFile(string url, string fileName, Dictionary<string, string> cookies, string contentType, long? size);

        Task OpenExternalFileWithoutPrefetch(string url, Dictionary<string, string> cookies);

        Dictionary<string, string> GetCookiesForUrl(string url);

        Stream GetResourceStream(string path);

        string BytesToString(long byteCount);
    }
}
