/*
 * Target operating systems, numbered implicitly; IOS is the zero default.
 */
namespace Gartetro.Native.Enums;

public enum NativeAppOS
{
    IOS,
    Android
}
