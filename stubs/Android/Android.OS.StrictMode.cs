// Stand-in for Android.OS.StrictMode (Android platform): the thread's policy of what the app may do on it (this runtime does not police network access).
namespace Android.OS;

public static class StrictMode
{
    public static void SetThreadPolicy(ThreadPolicy policy) { }

    public sealed class ThreadPolicy : Java.Lang.Object
    {
        ThreadPolicy() { }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder PermitNetwork() => this;
            public ThreadPolicy Build() => new();
        }
    }
}
