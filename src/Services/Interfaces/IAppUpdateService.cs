/*
 * One asynchronous operation that updates the app.
 */
namespace Gartetro.Native.Services.Interfaces;

public interface IAppUpdateService
{
    Task UpdateAppAsync();
}
