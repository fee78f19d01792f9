// Stand-in for Google Play services (Xamarin.GooglePlayServices.Tasks, .Basement, .Base): the Task of an asynchronous answer, awaiting it, and the Play services check.
namespace Android.Gms.Tasks
{
    /// <summary>An answer of Play services that arrives later: a result or an exception.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) => Inner = inner;
        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>Awaiting a Play services task gives its result, or throws its exception.</summary>
        public static System.Runtime.CompilerServices.TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Inner.GetAwaiter();
    }
}

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
    }

    /// <summary>Play services on the device: the stand-in device has them (it delivers Firebase messages).</summary>
    public sealed class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode is ConnectionResult.ServiceMissing
            or ConnectionResult.ServiceVersionUpdateRequired or ConnectionResult.ServiceDisabled or ConnectionResult.ServiceInvalid;

        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS",
            ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            ConnectionResult.ServiceVersionUpdateRequired => "SERVICE_VERSION_UPDATE_REQUIRED",
            ConnectionResult.ServiceDisabled => "SERVICE_DISABLED",
            ConnectionResult.ServiceInvalid => "SERVICE_INVALID",
            _ => "UNKNOWN_ERROR_CODE(" + errorCode + ")",
        };
    }
}
