using Android.Webkit;
using Gartetro.Native.Views;

namespace Gartetro.Native.Platforms.Android.WebViewExtensions;

/// <summary>
/// Passes downloads from the view to the GartetroWebView with a file name guessed from the URL,
/// content disposition and MIME type.
/// </summary>
public class GartetroWebViewDownloadListener : Java.Lang.Object, IDownloadListener
{
	private GartetroWebView _gartetroWebView;

	public GartetroWebViewDownloadListener(GartetroWebView gartetroWebView)
	{
		_gartetroWebView = gartetroWebView;
	}

	public void OnDownloadStart(string? url, string? userAgent, string? contentDisposition, string? mimetype, long contentLength)
	{
		string? suggestedFileName = URLUtil.GuessFileName(url, contentDisposition, mimetype);

		// Runs off the calling thread so the callback returns at once; faults in the task are not
		// observed.
		Task.Run(async () => await _gartetroWebView.DownloadRequested(url!, suggestedFileName!));
	}
}
