// Stand-in for Android.OS.StrictMode (Android platform): the thread's policy of what the app may do on it (this runtime does not police network access).
namespace Android.OS;

public static class StrictMode
{
    [ThreadStatic] static ThreadPolicy _threadPolicy;

    public static void SetThreadPolicy(ThreadPolicy policy) => _threadPolicy = policy;
    internal static ThreadPolicy CurrentThreadPolicy => _threadPolicy;

    public sealed class ThreadPolicy : Java.Lang.Object
    {
        ThreadPolicy(bool permitNetwork) => PermitsNetwork = permitNetwork;
        internal bool PermitsNetwork { get; }

        public sealed class Builder : Java.Lang.Object
        {
            bool _permitNetwork;

            public Builder PermitNetwork() { _permitNetwork = true; return this; }
            public ThreadPolicy Build() => new(_permitNetwork);
        }
    }
}
