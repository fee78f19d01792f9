// Stand-in for Android.Content.ContentResolver and AsyncQueryHandler, and the Android.Database namespace (Android platform): access to content providers (no member is used yet).
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object;

    /// <summary>Runs content provider queries on a worker thread and reports them back.</summary>
    public abstract class AsyncQueryHandler : Java.Lang.Object
    {
        public AsyncQueryHandler(ContentResolver cr) { }
    }
}

namespace Android.Database
{
    /// <summary>Placeholder: the app names this namespace (using directive) but none of its types.</summary>
    internal static class NamespacePlaceholder { }
}
