/*
 * Push token kinds, numbered implicitly: iOS, iOS debug, Android, Web.
 */
namespace Gartetro.Native.Enums;

public enum PushTokenType
{
    IOS,
    IOSDebug,
    Android,
    Web
}
