/*
 * Handles incoming push messages on Android and turns each one into either a local notification or
 * an in-app event. Android creates the service itself, so its collaborators are taken from the
 * app's service provider. Each message is first converted into a platform-neutral
 * PushNotificationMessageModel. Nothing is processed while the user has push notifications turned
 * off. A message that is not shown as a local notification is raised through the application event
 * service, which also updates the badge. Any delivery report callback is sent last. New tokens are
 * passed to the same event service.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Platforms.Notifications;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;

namespace Gartetro.Native.Platforms.Android.Notifications;

/// <summary>
/// Receives push messages and new tokens; dependencies come from the app's service provider, since Android creates
/// the service itself.
/// </summary>
[Service(DirectBootAware = true, Exported = false)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class FcmMessagingService : FirebaseMessagingService
{
	private readonly IPushNotificationService _pushNotificationService;
	private readonly IApplicationEventService _applicationEventService;
	private readonly ILocalNotificationService _localNotificationService;
	private readonly IUserService _userService;
	private readonly ILogger<ApplicationLog> _logger;

	// GetServiceProvider is null-forgiven, so the app's provider must already be built before
	// Android instantiates this service; GetRequiredService throws if any of these registrations
	// is missing.
	public FcmMessagingService()
	{
		IServiceProvider serviceProvider = ServicesUtility.GetServiceProvider()!;

		_applicationEventService = serviceProvider.GetRequiredService<IApplicationEventService>();
		_pushNotificationService = serviceProvider.GetRequiredService<IPushNotificationService>();
		_localNotificationService = serviceProvider.GetRequiredService<ILocalNotificationService>();
		_userService = serviceProvider.GetRequiredService<IUserService>();

		_logger = serviceProvider.GetRequiredService<ILogger<ApplicationLog>>()!;
	}

	public override void OnMessageReceived(RemoteMessage message)
	{
		_logger.LogDebug("FcmMessagingService: OnMessageReceived ... Start");

		// When the user has disabled push notifications the whole message is dropped, including
		// its delivery report.
		if (_userService.ShowPushNotifications)
		{
			try
			{
				// we create an own model and join everything together that we can handle it the same on all platforms
				PushNotificationMessageModel notification = PushMessageConverter.Convert(message);
				bool localPushSent = false;

				// A local notification is only raised for a visible message not already shown, and
				// only if the app is not in the foreground or the message asks to be shown even
				// when the app is open.
				if (notification.DataOnly == false && notification.HasBeenShown == false)
				{
					if (IsApplicationInTheBackground() || notification.ShowOnOpenApp)
					{
						LocalPushNotificationMessageModel localPushNotification = new(notification.Id, notification.Title, notification.Body)
						{
							Badge = notification.Badge,
							Payload = notification.Payload
						};

						_logger.LogDebug("FcmMessagingService: OnMessageReceived ... SendLocalPush");
						_localNotificationService.SendLocalPush(localPushNotification);
						localPushSent = true;
					}
				}

				// Messages that did not become a local notification, such as data-only ones or
				// ones arriving while the app is open, go to in-app listeners instead; the badge
				// is only updated on this path.
				if (localPushSent == false)
				{
					_logger.LogDebug("FcmMessagingService: OnMessageReceived ... Invoke PushMessageRecieved Event");
					_applicationEventService.PushMessageRecieved(notification);

					if (notification.Badge.HasValue)
					{
						_logger.LogDebug("FcmMessagingService: OnMessageReceived ... Set Badge = {badgeValue}",
							notification.Badge!.Value);
						_localNotificationService.SetBadge(notification.Badge!.Value);
					}
				}

				if (notification.DeliveryReportCallback is not null)
				{
					// The report is fire-and-forget while the app is in the foreground and waited
					// for in the background.
					var fireAndForget = !IsApplicationInTheBackground();
					
					_logger.LogDebug("FcmMessagingService: OnMessageReceived ... SendDeliveryReport with FireAndForget = {fireAndForget}", fireAndForget);
					_pushNotificationService.SendDeliveryReport(notification.DeliveryReportCallback, fireAndForget);
				}
			}
			catch (System.Exception ex)
			{
				_logger.LogError(ex, "Failed to process incoming push notification intent");
			}
		}
	}

	// Any importance other than Foreground counts as background, so a visible but not focused
	// process is treated as background here.
	private static bool IsApplicationInTheBackground()
	{
		ActivityManager.RunningAppProcessInfo appProcessInfo = new();
		ActivityManager.GetMyMemoryState(appProcessInfo);

		return appProcessInfo.Importance != Importance.Foreground;
	}

	public override void OnNewToken(string token) => _applicationEventService.PushTokenRefreshed(token);

	public override void OnDeletedMessages()
	{
		_logger.LogDebug("FcmMessagingService: OnDeletedMessages ... Called");
		base.OnDeletedMessages();
	}
}
