/*
 * Connects the Android WebView's navigation and error callbacks to the app's view model and
 * navigation services. Page start and finish drive the loading state and a history stack of URLs
 * on the GartetroWebView. Load, HTTP and SSL errors go through OnPageError, which retries the
 * current source up to three times before showing an error. ShouldOverrideUrlLoading decides which
 * links stay in the view and which are handed to other apps. Most callbacks fall back to the base
 * WebViewClient when no GartetroWebView is attached.
 */
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;
using Microsoft.Extensions.Logging;
using Gartetro.Native.Enums;
using Gartetro.Native.Models;
using Gartetro.Native.NativeLogger;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.Utilities;
using Gartetro.Native.ViewModels;
using Gartetro.Native.Views;
using System.Text.Json;
using Application = Android.App.Application;
using WebView = Android.Webkit.WebView;

namespace Gartetro.Native.Platforms.Android.WebViewExtensions;

public class GartetroWebViewClient : WebViewClient
{
	private readonly GartetroWebView _gartetroWebView;
	private readonly GartetroViewViewModel _gartetroViewModel;
	private readonly IApplicationNavigationService _applicationNavigationService;
	private readonly IWebViewNavigationService _webViewNavigationService;
	private readonly ILogger<ApplicationLog> _logger;
	private readonly IHttpService _httpService;
	/// <summary>
	/// Shared between general and HTTP errors on the current source; it is reset to zero only when
	/// an error is finally shown.
	/// </summary>
	private int _errorRetryCount;

	public GartetroWebViewClient(GartetroWebView gartetroWebView, GartetroViewViewModel gartetroViewModel,
		IApplicationNavigationService applicationNavigationService, IWebViewNavigationService webViewNavigationService,
		ILogger<ApplicationLog> logger, IHttpService httpService)
	{
		_gartetroWebView = gartetroWebView;
		_gartetroViewModel = gartetroViewModel;
		_applicationNavigationService = applicationNavigationService;
		_webViewNavigationService = webViewNavigationService;
		_logger = logger;
		_httpService = httpService;
	}

	// For page navigation inside the webview
	public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
	{
		// While an error is displayed, page starts are passed to the base class and do not change
		// the loading state.
		if (_gartetroViewModel.HasError == false)
		{
			Uri uri = _httpService.ConvertToUri(url);
			// The previous URI is read before OnPageRequested so the boundary checks below compare
			// the old page with the new one.
			Uri? oldUri = _applicationNavigationService.PreviousUri;

			_applicationNavigationService.OnPageRequested(uri, saveAsPreviousUri: false);

			bool navigatingToApp = _webViewNavigationService.IsNavigationToApp(oldUri, uri);
			bool navigatingAwayFromApp = _webViewNavigationService.IsNavigationAwayFromApp(oldUri, uri);
			bool navigatingToAppRootPage = _webViewNavigationService.IsAppRootNavigation(uri);
			bool isGartetroMediaDomain = _webViewNavigationService.IsGartetroMediaDomain(uri);

			_gartetroViewModel.SetError(null, null);
			_gartetroViewModel.SetLoading(true);

			// Content is reset to unloaded when entering the app, returning to its root page, or
			// leaving it for anything other than the media domain; moving between ordinary pages
			// keeps the current content.
			if ((navigatingToApp || (navigatingAwayFromApp && !isGartetroMediaDomain)) || navigatingToAppRootPage)
			{
				_gartetroViewModel.SetContentAsUnloaded(deactivateHistoryButton: false);
			}
		}
		else
		{
			base.OnPageStarted(view, url, favicon);
		}
	}

	public override void OnPageFinished(WebView? view, string? url)
	{
		if (_gartetroViewModel.HasError == false)
		{
			if (_gartetroWebView is not null)
			{
				_applicationNavigationService.OnPageLoaded(url);

				bool isAppLoad = _webViewNavigationService.IsGartetroAppDomain(url);

				if (_gartetroViewModel.IsErrorSet() == false &&
				    isAppLoad == false) // if progress has not yet been finalized, finish it. sometime OnPageFinished will be triggered before OnProgressChanged post 100 %
				{
					// Logout pages get a longer 3000 ms delay before content is marked loaded; all
					// other non-app pages wait 500 ms.
					int delay = _webViewNavigationService.IsLogoutPage(url) ? 3000 : 500;
					_gartetroViewModel.SetContentLoaded(delay);
				}
				else if (_gartetroViewModel.IsLoading && isAppLoad) // Sometimes the user breaks the url to another domain 
				{
					_gartetroViewModel.SetContentAsUnloaded(deactivateHistoryButton: false);
				}

				// An empty stack only takes URLs containing a fragment marker; after that, each
				// URL is pushed unless it equals the top entry, so reloading the same page adds no
				// duplicate.
				if (_gartetroWebView.NavigationStack.IsEmpty)
				{
					if (url!.Contains('#'))
					{
						_gartetroWebView.NavigationStack.Push(url);
					}
				}
				else
				{
					if (_gartetroWebView.NavigationStack.TryPeek(out var lastUrl) && lastUrl != url)
					{
						_gartetroWebView.NavigationStack.Push(url);
					}
				}
			}
			else
			{
				base.OnPageFinished(view, url);
			}
		}
	}

	public override void OnReceivedError(WebView? view, IWebResourceRequest request, WebResourceError? error)
	{
		if (_gartetroWebView is not null)
		{
			OnPageError(AdvancedWebViewClientErrorType.GeneralError, (int)error!.ErrorCode, error.Description!,
				request.Url.ToString()!, error);
		}
		else
		{
			base.OnReceivedError(view, request, error);
		}
	}

	public override void OnReceivedHttpError(WebView? view, IWebResourceRequest? request,
		WebResourceResponse? errorResponse)
	{
		if (_gartetroWebView is not null)
		{
			OnPageError(AdvancedWebViewClientErrorType.HttpError, errorResponse!.StatusCode,
				errorResponse.ReasonPhrase!, request!.Url.ToString()!, errorResponse);
		}
		else
		{
			base.OnReceivedHttpError(view, request, errorResponse);
		}
	}

	public override void OnReceivedSslError(WebView? view, SslErrorHandler? handler, SslError? error)
	{
		if (_gartetroWebView is not null)
		{
			OnPageError(AdvancedWebViewClientErrorType.SSLError, (int)error!.PrimaryError, error.PrimaryError.ToString(),
				error.Url, error);
		}
		else
		{
			base.OnReceivedSslError(view, handler, error);
		}
	}

	public void OnPageError(AdvancedWebViewClientErrorType errorType, int errorCode, string description,
		string failingUrl, object errorObject)
	{
		switch (errorType)
		{
			case AdvancedWebViewClientErrorType.GeneralError:
				// Cache-miss errors are ignored entirely: they are neither logged nor retried.
				if (!description.Equals("net::ERR_CACHE_MISS", StringComparison.OrdinalIgnoreCase))
				{
					TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);

					// Retries apply only when the failing URL is the view's current source; for
					// sub-resources only a lost internet connection shows an error.
					if (failingUrl == (_gartetroWebView.Source as UrlWebViewSource)?.Url)
					{
						// With the counter starting at 0, three failures trigger reloads (counter
						// 1, 2, 3) and the fourth shows the error and resets the counter.
						if (_errorRetryCount >= 3)
						{
							_errorRetryCount = 0;
							_gartetroViewModel.SetError(description, failingUrl);
						}
						else
						{
							_errorRetryCount++;
							_gartetroWebView.Reload();
						}
					}
					else if (description.Equals("net::ERR_INTERNET_DISCONNECTED", StringComparison.OrdinalIgnoreCase))
					{
						_gartetroViewModel.SetError(description, failingUrl, errorCode);
					}
				}
				break;

			case AdvancedWebViewClientErrorType.HttpError:
				// HTTP errors on sub-resources are neither logged nor retried; for the main source
				// the same three-retry rule applies, but the reload goes through the view model.
				if (failingUrl == (_gartetroWebView.Source as UrlWebViewSource)?.Url)
				{
					TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);
					
					if (_errorRetryCount >= 3)
					{
						_errorRetryCount = 0;
						_gartetroViewModel.SetError(description, failingUrl, errorCode);
					}
					else
					{
						_errorRetryCount++;
						_gartetroViewModel.Reload();
					}
				}
				break;

			case AdvancedWebViewClientErrorType.SSLError:
				// SSL errors are never retried and show a generic message at once; the certificate
				// details are only logged.
				_gartetroViewModel.SetError("Something went wrong: a network security error occurred", failingUrl);
				TrackErrorOnPageError(errorType, errorCode, description, failingUrl, errorObject);
				try
				{
					SslError? sslError = (SslError?)errorObject;
					
					var errorMessage = $"(Url:{failingUrl})";
					if (sslError.Certificate != null)
					{
						errorMessage = $",(IssuedBy:{sslError.Certificate.IssuedBy}),(IssuedTo:{sslError.Certificate.IssuedTo}),(ValidBefore:{sslError.Certificate?.ValidNotBeforeDate}),(ValidAfter:{sslError.Certificate?.ValidNotAfterDate})";
					}

					_logger.LogError(new Exception($"{sslError.PrimaryError} {errorMessage}"), "SSl Error");
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "failed to track the SSL error");
				}

				break;
		}
	}

	private void TrackErrorOnPageError(AdvancedWebViewClientErrorType errorType, int errorCode, string description,
		string failingUrl, object errorObject)
	{
		Dictionary<string, string> messageData = new()
		{
			{ "errorType", errorType.ToString() },
			{ "errorCode", errorCode.ToString() },
			{ "description", description },
			{ "failingUrl", failingUrl }
		};

		try
		{
			// Serializing the platform error object may throw, so it is optional and the rest of
			// the log entry is still written without it.
			string errorObjectJson = JsonSerializer.Serialize(errorObject); // try to parse to string
			messageData.Add("errorObject", errorObjectJson);
		}
		catch
		{
			//ignore
		}

		_logger.LogError(new Exception(description), "{json}", JsonSerializer.Serialize(messageData));
	}

	/// <summary>
	/// this method is used to catch navigation from outside to interior, and from interior to exterior
	/// </summary>
	public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
	{
		if (_gartetroWebView is not null)
		{
			var url = request!.Url.ToString();
			var navigationType =
				_webViewNavigationService.GetNavigationType(request.Url.ToString()!, view.Url, request.HasGesture);
			var isOverridingUrlLoading = false;
			// Only Stay and External are handled; any other navigation type also returns false, so
			// the WebView loads the URL itself.
			switch (navigationType)
			{
				case WebViewNavigationType.Stay:
					isOverridingUrlLoading = false;
					break;
				case WebViewNavigationType.External:
					isOverridingUrlLoading = true;
					Uri uri = _httpService.ConvertToUri(url);
					try
					{
						// Web links open in an external activity with NewTask and ClearTop, which
						// allows starting from the application context when no activity is
						// current.
						if (uri.Scheme == "http" || uri.Scheme == "https")
						{
							global::Android.Content.Intent intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()));
							intent.SetFlags(global::Android.Content.ActivityFlags.NewTask | global::Android.Content.ActivityFlags.ClearTop);
							(Platform.CurrentActivity ?? Application.Context).StartActivity(intent);
						}
						else
						{
							// Other schemes go through the MAUI launcher, which is not awaited, so
							// its failures are not caught here.
							Microsoft.Maui.ApplicationModel.Launcher.TryOpenAsync(uri);
						}
					}
					catch (global::Android.Content.ActivityNotFoundException ex)
					{
						_logger.LogError(ex, "{url}", url);
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Could not open Link");
					}
					break;
			}
			return isOverridingUrlLoading;
		}
		else if (request!.Url != null)
		{
			// Without an attached GartetroWebView, telephone, SMS, mail and WhatsApp links are
			// mapped to dial or send intents, and the WhatsApp intent is restricted to that app's
			// package.
			string? scheme = request.Url?.Scheme;
			if (scheme != null)
			{
				global::Android.Content.Intent? intent = null;
				if (scheme.Equals("tel"))
				{
					intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionDial, request.Url)!;
				}
				else if (scheme.Equals("sms"))
				{
					intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionSendto, request.Url)!;
				}
				else if (scheme.Equals("mailto"))
				{
					intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionSendto, request.Url)!;
				}
				else if (scheme.Equals("whatsapp"))
				{
					intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionSendto, request.Url)!;
					intent.SetPackage("com.whatsapp");
				}
				else if (!Models.WebViewNavigationUtilityConstants.AllowedSchemes.Contains(scheme))
				{
					//try to open website in browser
					Uri uri = _httpService.ConvertToUri(request.Url.ToString());
					try
					{
						Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(uri);
					}
					catch (global::Android.Content.ActivityNotFoundException)
					{
						// No Application found
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Could not open Uri");
					}

					// Schemes outside the allowed list are always reported as handled, even when
					// no app could open them.
					return true;
				}


				if (intent != null)
				{
					try
					{
						Platform.CurrentActivity?.StartActivity(intent);
						return true;
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Could not start activity from Intent");
					}
				}
			}
		}

		// Reached when no intent was started or the scheme is missing or allowed: the URL is
		// loaded into the view directly, and true is returned so the WebView does not load it a
		// second time.
		if (request!.Url != null)
		{
			view!.LoadUrl(request.Url.ToString()!);
		}

		return true;
	}
}
