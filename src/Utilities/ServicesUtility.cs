namespace Gartetro.Native.Utilities;

public static class ServicesUtility
{
    /// <summary>
    /// The app's services, for the classes that Android creates itself (services, receivers).
    /// Null before the application has started.
    /// </summary>
    public static IServiceProvider? GetServiceProvider() => IPlatformApplication.Current?.Services;
}
