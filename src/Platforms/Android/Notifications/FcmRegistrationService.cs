/*
 * Receives Firebase token refreshes and forwards the new token to the application event service.
 * Dependencies come from the app's service provider in the constructor, and errors during the
 * refresh are logged rather than thrown.
 */
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;

namespace Gartetro.Native.Platforms.Android.Notifications;

[Service(Exported = true)]
[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
public class FcmRegistrationService : FirebaseMessagingService
{
	private readonly IApplicationEventService _applicationEventService;
	private readonly ILogger<ApplicationLog> _logger;
	
	public FcmRegistrationService() {
		IServiceProvider serviceProvider = ServicesUtility.GetServiceProvider()!;
		_applicationEventService = serviceProvider.GetRequiredService<IApplicationEventService>();
		_logger = serviceProvider.GetRequiredService<ILogger<ApplicationLog>>()!;
	}
	

	// Called when a new token is generated.
	public override void OnNewToken(string? token)
	{
		try
		{
			// The token passed in by Firebase is forwarded when present; the GetToken task is only
			// used for the trace log and as a fallback when the parameter is null.
			global::Android.Gms.Tasks.Task task = FirebaseMessaging.Instance.GetToken();
			_logger.LogTrace("Refreshed token: {token}", task);
			_applicationEventService.PushTokenRefreshed(token ?? task.ToString()!);
		}
		catch (System.Exception ex)
		{
			_logger.LogError(ex, "Refresh Token via google Firebase intent failed.");
		}
	}
}
