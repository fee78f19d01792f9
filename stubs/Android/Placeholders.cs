// Stand-in for the Android.Media, Android.Telephony and Android.App.Roles namespaces (Android platform): the app names them (using directives) but none of their types.
namespace Android.Media
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    internal static class NamespacePlaceholder { }
}

namespace Android.Telephony
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    internal static class NamespacePlaceholder { }
}

namespace Android.App.Roles
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    internal static class NamespacePlaceholder { }
}
