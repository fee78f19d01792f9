/*
 * Light or dark style for launch content; Light is the zero default.
 */
namespace Gartetro.Native.Enums;

public enum LaunchContentStyle
{
    Light = 0,
    Dark = 1
}
