/*
 * Handles the broadcast the share chooser sends once a target is picked: it finds the stored task
 * source by the intent's key, completes it with true, removes it and signals a social share.
 */
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Utilities;
using Gartetro.Native.Platforms.Services.Implementations;

namespace Gartetro.Native.Platforms.Android.BroadcastReceivers;

[BroadcastReceiver(Exported = false, Enabled = true)]
public class ShareBroadcastReceiver : BroadcastReceiver
{
    private bool processed = false;

    public override void OnReceive(Context context, Intent intent)
    {
        // Handles at most one broadcast per receiver instance.
        if (processed)
            return;
        processed = true;

        var tcsKey = intent.GetStringExtra("tcs_key");
        
        var tcs = TaskCompletionSourceStore.Get(tcsKey);
        tcs.SetResult(true);
        TaskCompletionSourceStore.Remove(tcsKey);
        ServicesUtility.GetServiceProvider()?.GetRequiredService<INativeWebEventService>().SocialShared();
    }
}
