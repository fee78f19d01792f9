/*
 * Async contract for sharing a text request, returning a boolean result.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Gartetro.Native.Services.Interfaces
{
    public interface IGartetroSharingService
    {
        Task<bool> RequestAsync(ShareTextRequest request);
    }
}
