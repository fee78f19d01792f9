/*
 * Connects the web view's browser prompts to the GartetroWebView: file picking goes to its file
 * input, and location requests follow its GeolocationEnabled flag.
 */
using Android.Webkit;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Views;
using WebView = Android.Webkit.WebView;

namespace Gartetro.Native.Platforms.Android.WebViewExtensions;

/// <summary>
/// Hands the page's file input to the GartetroWebView and answers its geolocation prompts.
/// </summary>
public class GartetroWebChromeClient : WebChromeClient
{
	private readonly GartetroWebView _gartetroWebView;

	public GartetroWebChromeClient(GartetroWebView gartetroWebView, INativeWebEventService nativeWebEventService)
	{
		_gartetroWebView = gartetroWebView;
	}

	public override bool OnShowFileChooser(WebView? webView, IValueCallback? filePathCallback, FileChooserParams? fileChooserParams)
	{
		// Returning true tells the web view that the chooser is handled, so filePathCallback must
		// be answered later. Multiple selection follows the page's input, and no accept types
		// gives an empty list.
		_gartetroWebView.OpenFileInput(null, filePathCallback, fileChooserParams!.Mode == ChromeFileChooserMode.OpenMultiple, fileChooserParams.GetAcceptTypes() ?? []);
		return true;
	}

	public override void OnGeolocationPermissionsShowPrompt(string? origin, GeolocationPermissions.ICallback? callback)
	{
		// The final false means the answer is not remembered, so the origin is asked again next
		// time.
		callback?.Invoke(origin, _gartetroWebView.GeolocationEnabled, false);
	}
}
