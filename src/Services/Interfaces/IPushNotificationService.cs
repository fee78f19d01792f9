/*
 * Contract for sending a push delivery report to a URI, optionally fire-and-forget.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System;
    using Gartetro.Native.Utilities.HttpUtilities;

    public interface IPushNotificationService
    {
        void SendDeliveryReport(Uri uri, bool fireAndForget, HttpUtilityRequest request = null);
    }
}
