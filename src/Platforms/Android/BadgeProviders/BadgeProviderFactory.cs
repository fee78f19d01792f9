/*
 * Sets the number on the app's launcher icon. The factory hands out a BadgeProvider bound to its
 * context. SetBadge then broadcasts a BADGE_COUNT_UPDATE intent that names the package and its
 * launch activity class, which launchers listening for that action can act on.
 */
using Android.Content;
using Microsoft.Extensions.Logging;
using Gartetro.Native.NativeLogger;

namespace Gartetro.Native.Platforms.Android.BadgeProviders;

public class BadgeProviderFactory
{
    private readonly Context _context;

    public BadgeProviderFactory(Context context, ILogger<ApplicationLog> logger)
    {
        _context = context;
    }

    public BadgeProvider GetBadgeProvider() => new BadgeProvider(_context);
}

/// <summary>
/// Sets the launcher badge with the launchers' badge broadcast.
/// </summary>
public class BadgeProvider(Context context)
{
    public void SetBadge(int count)
    {
        // The launch activity's class name is sent with the count; a package without a launch
        // intent sends a null class name.
        var launchIntent = context.PackageManager!.GetLaunchIntentForPackage(context.PackageName!);
        var intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
        intent.PutExtra("badge_count", count);
        intent.PutExtra("badge_count_package_name", context.PackageName);
        intent.PutExtra("badge_count_class_name", launchIntent?.Component?.ClassName);
        context.SendBroadcast(intent);
    }
}
