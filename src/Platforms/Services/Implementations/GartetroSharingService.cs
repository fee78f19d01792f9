/*
 * Shares text through the Android chooser and reports whether a target was picked. RequestAsync
 * checks that text or a URI is present. PlatformRequestAsync then stores a task source under a new
 * key, starts the chooser for a result and awaits that source. ShareBroadcastReceiver completes it
 * with true when a target is chosen, or OnActivityResult completes it with false when the chooser
 * returns. Each of them removes the entry. Only the latest share's key is held in _chooserTcsKey.
 */
using Android.App;
using Android.Content;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Gartetro.Native.Platforms.Android.BroadcastReceivers;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Services.Interfaces;
using Gartetro.Native.NativeLogger;

using AndroidPlatform = Microsoft.Maui.ApplicationModel.Platform;

namespace Gartetro.Native.Platforms.Services.Implementations;

public class GartetroSharingService : IGartetroSharingService
{
    /// <summary>
    /// Marks the chooser's activity result, so OnActivityResult ignores results meant for other
    /// requests.
    /// </summary>
    private static readonly int REQUEST_CODE_SHARE_CHOOSER = 51427;
    private readonly ILogger<ApplicationLog> _logger;
    private string? _chooserTcsKey;
    
    public GartetroSharingService(ILogger<ApplicationLog> logger, INativeWebEventService nativeWebEventService)
    {
        _logger = logger;
        // Chooser results reach this service only through this subscription.
        nativeWebEventService.OnActivityResult += OnActivityResult;
    }

    /// <summary>
    /// The chooser answers when it closes. A share whose target was not picked by then ends with
    /// false; a picked target's receiver has already completed and removed its source.
    /// </summary>
    private void OnActivityResult(object? sender, ActivityResultRequests activityResultRequests)
    {
        if (activityResultRequests.RequestCode == REQUEST_CODE_SHARE_CHOOSER && _chooserTcsKey != null)
        {
            // Get can return null once the entry is gone, and TrySetResult does not throw if the
            // source is already complete.
            TaskCompletionSourceStore.Get(_chooserTcsKey)?.TrySetResult(false);
            TaskCompletionSourceStore.Remove(_chooserTcsKey);
        }
    }

    public async Task<bool> RequestAsync(ShareTextRequest request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        // Whitespace-only values pass this check but are dropped from the shared text below.
        if (string.IsNullOrEmpty(request.Text) && string.IsNullOrEmpty(request.Uri))
        {
            throw new ArgumentException(
                $"Both the {nameof(request.Text)} and {nameof(request.Uri)} are invalid. Make sure to include at least one of them in the request.");
        }

        return await PlatformRequestAsync(request);
    }

    /// <summary>
    /// The returned task completes with true when the share receiver sets the stored source, or
    /// with false when the chooser closes without a target.
    /// </summary>
    private async Task<bool> PlatformRequestAsync(ShareTextRequest request)
    {
        var textList = new List<string>();
        var tcs = new TaskCompletionSource<bool>();
        var tcsKey = TaskCompletionSourceStore.Add(tcs);
        // A later share overwrites this key, so a chooser result then ends only the latest share.
        _chooserTcsKey = tcsKey;

        if (!string.IsNullOrWhiteSpace(request.Text))
        {
            textList.Add(request.Text);
        }

        if (!string.IsNullOrWhiteSpace(request.Uri))
        {
            textList.Add(request.Uri);
        }

        try
        {
            var broadcastIntent = new Intent(AndroidPlatform.AppContext, typeof(ShareBroadcastReceiver));
            broadcastIntent.PutExtra("tcs_key", tcsKey);
            // Every share uses request code 0, so UpdateCurrent gives the existing pending
            // broadcast this share's key as its extra.
            var pendingIntent = PendingIntent.GetBroadcast(AndroidPlatform.AppContext, 0, broadcastIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType(GartetroFileMimeTypes.TextPlain);
            // Text and URI go on separate lines: text "Hi" with URI "x" becomes "Hi", a newline,
            // then "x".
            sendIntent.PutExtra(Intent.ExtraText, string.Join(Environment.NewLine, textList));

            if (!string.IsNullOrWhiteSpace(request.Subject))
            {
                sendIntent.PutExtra(Intent.ExtraSubject, request.Subject);
            }

            var chooserIntent = Intent.CreateChooser(sendIntent, request.Title ?? string.Empty, pendingIntent.IntentSender);
            // Starting the chooser for a result makes its close reach OnActivityResult with this
            // request code.
            AndroidPlatform.CurrentActivity.StartActivityForResult(chooserIntent, REQUEST_CODE_SHARE_CHOOSER);
        }
        catch (Exception e)
        {
            // On failure the entry is dropped and the exception rethrown, so the caller never
            // awaits a source that nothing will complete.
            TaskCompletionSourceStore.Remove(tcsKey);
            _logger.LogError(e, "{message}", e.Message);
            throw;
        }

        return await tcs.Task;
    }

    internal static class GartetroFileMimeTypes
    {
        internal const string All = "*/*";
        internal const string ImageAll = "image/*";
        internal const string ImagePng = "image/png";
        internal const string ImageJpg = "image/jpeg";
        internal const string VideoAll = "video/*";
        internal const string EmailMessage = "message/rfc822";
        internal const string Pdf = "application/pdf";
        internal const string TextPlain = "text/plain";
        internal const string OctetStream = "application/octet-stream";
    }
}
