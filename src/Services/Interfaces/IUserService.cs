/*
 * Exposes login state and push-notification preferences, with calls that register login and logout
 * and toggle whether push is allowed.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System.Net.Http;

    public interface IUserService
    {
        bool AllowsPushNotifications { get; }

        bool IsLoggedIn { get; }

        bool ShowPushNotifications { get; }

        void RegisterLogin(bool allowPush);

        void RegisterLogOut();

        void ToggleAllowPushNotifications(bool allowPush);
    }
}
