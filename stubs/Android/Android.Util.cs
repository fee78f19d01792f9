// Stand-in for Android.Util.Log (Android platform): the system log (logcat), written to the device log.
using StandIn;

namespace Android.Util;

public static class Log
{
    public static int Debug(string tag, string msg) => Write('D', tag, msg);
    public static int Error(string tag, string msg) => Write('E', tag, msg);

    static int Write(char priority, string tag, string msg)
    {
        var line = $"{priority}/{tag}: {msg}";
        DeviceState.Log(line);
        return line.Length;
    }
}
