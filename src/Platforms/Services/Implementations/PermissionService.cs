/*
 * Checks and requests Android runtime permissions on behalf of an activity, using AndroidX compat
 * helpers. The request methods first filter out already-granted permissions and then hand the rest
 * to the system with the caller's request code, which identifies the request when results come
 * back to the activity.
 */
using Android;
using Android.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Gartetro.Native.Services.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Gartetro.Native.Platforms.Services.Implementations;

public class PermissionService : IPermissionService
{
    public void AskForPermission(Activity activity, string permission, int permissionCode)
    {
        // Returning early means no system request is made when the permission is already granted.
        if (HasPermission(activity, permission))
            return;

        var permissions = new[] { permission };

        var showRational = ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission);

        ActivityCompat.RequestPermissions(activity!, permissions, permissionCode);
    }
    public void AskForPermissions(Activity activity, IEnumerable<string> permissions, int permissionCode)
    {
        // Only ungranted permissions are collected, so the request covers just those; if every one
        // is granted, nothing is requested.
        var missing = new List<string>();

        foreach (var permission in permissions)
            if (!HasPermission(activity, permission))
                missing.Add(permission);

        if (missing.Any())
        {
            var showRational = missing.Any(x => ActivityCompat.ShouldShowRequestPermissionRationale(activity, x));

            ActivityCompat.RequestPermissions(activity, missing.ToArray(), permissionCode);
        }
    }

    public bool HasPermission(Activity activity, string permission)
    {
        // The check runs against the application context, and any status other than Granted yields
        // false.
        var permissionStatus = ContextCompat.CheckSelfPermission(activity.ApplicationContext!, permission);

        return permissionStatus == global::Android.Content.PM.Permission.Granted;
    }
    public bool HasPermissions(Activity activity, params string[] permissions)
    {
        // Returns false at the first ungranted permission; an empty array returns true.
        foreach (string permission in permissions)
        {
            var permissionStatus = ContextCompat.CheckSelfPermission(activity.ApplicationContext!, permission);
            if (permissionStatus != global::Android.Content.PM.Permission.Granted)
            {
                return false;
            }
        }
        return true;
    }
}
