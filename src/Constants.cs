namespace Gartetro.Native;

public static class Constants
{
    /// <summary>
    /// The page's object that the app calls back, e.g. NativeBridgeCallback.push.messageRecieved('...').
    /// </summary>
    public const string JavascriptCallbackMethodName = "NativeBridgeCallback";
}
