/*
 * Posts a delivery report to a given URI through the injected HTTP service, either as a background
 * task or as a blocking call, and logs any exception it catches instead of rethrowing it.
 */
using Microsoft.Extensions.Logging;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities.HttpUtilities;

namespace Gartetro.Native.Services.Implementations;

public class PushNotificationService : IPushNotificationService
{
    private readonly ILogger<ApplicationLog> _logger;
    private readonly IHttpService _httpService;

    public PushNotificationService(ILogger<ApplicationLog> logger, IHttpService httpService)
    {
        _logger = logger;
        _httpService = httpService;
    }

    public void SendDeliveryReport(Uri uri, bool fireAndForget, HttpUtilityRequest request = null)
    {
        try
        {
            // When fireAndForget is true, the post runs on a thread-pool task that is never
            // awaited, so the method returns at once; otherwise PostAsJson is called directly and
            // the method waits for it.
            if (fireAndForget)
            {
                Task.Run(async () =>
                {
                    return await _httpService.PostAsJsonAsync<string>(uri, request);
                });
            }
            else
            {
                _httpService.PostAsJson<string>(uri, request);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send delivery report");
        }
    }
}
