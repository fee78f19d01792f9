namespace Gartetro.Native.NativeLogger;

/// <summary>
/// The category of the app's logger, ILogger&lt;ApplicationLog&gt;.
/// </summary>
public class ApplicationLog
{
}
