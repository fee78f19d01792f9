// Stand-in for Android.App.ActivityManager (Android platform): the app process's importance, foreground while the device shows the app's activity (resumed).
using StandIn;

namespace Android.App;

public enum Importance { Foreground = 100, Cached = 400 }

public class ActivityManager : Java.Lang.Object
{
    public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
        outState.Importance = DeviceState.IsForeground ? Importance.Foreground : Importance.Cached;

    public class RunningAppProcessInfo : Java.Lang.Object
    {
        public Importance Importance { get; set; }
    }
}
