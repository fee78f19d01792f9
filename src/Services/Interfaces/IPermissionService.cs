/*
 * Android contract for checking and requesting runtime permissions against an Activity. Requests
 * carry a permission code, and the plural check takes any number of names.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System.Collections.Generic;
    using Android.App;

    public interface IPermissionService
    {
        void AskForPermission(Activity activity, string permission, int permissionCode);

        void AskForPermissions(Activity activity, IEnumerable<string> permissions, int permissionCode);

        bool HasPermission(Activity activity, string permission);

        bool HasPermissions(Activity activity, params string[] permissions);
    }
}
