/*
 * Wraps Firebase Cloud Messaging and Google Play services for the Android app.
 * RegisterForPushNotifications initializes Firebase and fetches the current token.
 * GetPushTokenModelAsync fetches the token again and combines it with push settings and device
 * information from the app service into a PushTokenModel. Token retrieval and every public method
 * catch their own exceptions and return a fallback value instead.
 */
using Android.Gms.Common;
using Android.Gms.Extensions;
using Firebase;
using Firebase.Messaging;
using Microsoft.Extensions.Logging;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Application = Android.App.Application;

namespace Gartetro.Native.Platforms.Android.Notifications;

public class FcmService : IFcmService
{
	private readonly AppConfiguration _appConfiguration;
	private readonly ILogger<ApplicationLog> _logger;
	private readonly IAppService _appService;
	
	public FcmService(AppConfiguration appConfiguration, ILogger<ApplicationLog> logger, IAppService appService)
	{
		_appConfiguration = appConfiguration;
		_logger = logger;
		_appService = appService;
	}

	/// <summary>
	/// Returns null instead of throwing when the token cannot be fetched, so callers must handle a
	/// null token.
	/// </summary>
	private async Task<string> GetCurrentFirebaseTokenAsync()
	{
		try
		{
			var token = (await FirebaseMessaging.Instance!.GetToken())!.ToString();
			return token;
		}
		catch(Exception ex) {
			_logger.LogError(ex, "Failed to get current Firebase Token");
			return null;
		}
	}
	
	public async Task RegisterForPushNotifications(MainActivity activity)
	{
		try
		{
			_logger.LogDebug("Registering for Push Notifications on Firebase");
			// Firebase must be initialized with the activity before the token is requested.
			FirebaseApp.InitializeApp(activity);
			var token = await GetCurrentFirebaseTokenAsync();
			if(token == null) {
				_logger.LogError("Failed to get Firebase Token during registration");
				return;
			}

			_logger.LogTrace("New PushToken = {token}", token);

		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to register for Push Notifications on Firebase");
		}
	}

	public async Task<PushTokenModel> GetPushTokenModelAsync()
	{
		try
		{
			// The token may be null here if retrieval failed, because GetCurrentFirebaseTokenAsync
			// swallows its own errors.
			PushTokenModel payload = new(await GetCurrentFirebaseTokenAsync(),
				_appConfiguration.PushSettings.ProviderReference,
				_appConfiguration.PushSettings.PushProviderType, Platform.AppContext.PackageName,
				_appService.GartetroAppInfo.DeviceId,
				_appService.GartetroAppInfo.NotificationFeatures, _appService.GartetroAppInfo.PushTokenType,
				NativeAppOS.Android);

			return payload;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to create Push Token Model");
			// On any failure an empty model is returned rather than null.
			return new PushTokenModel();
		}
	}
	
	public bool IsPlayServicesAvailable(MainActivity activity) {
		bool result = false;
		try
		{
			int resultCode = GoogleApiAvailability.Instance!.IsGooglePlayServicesAvailable(activity);
			// Any code other than Success means unavailable, but only user-resolvable errors are
			// logged; non-resolvable codes return false silently.
			if (resultCode != ConnectionResult.Success) {
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode)) {
					Exception ex = new(GoogleApiAvailability.Instance.GetErrorString(resultCode));
					_logger.LogError(ex, "Google Api not Available");
				}
				result = false;
			}
			else {
				result = true;
			}
		}
		catch (System.Exception ex)
		{
			_logger.LogError(ex, "Play Services Available not available");
		}

		return result;
	}
}
