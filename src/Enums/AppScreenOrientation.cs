/*
 * Allowed screen orientations, numbered from one, so zero names no member.
 */
namespace Gartetro.Native.Enums;

public enum AppScreenOrientation
{
    Undefined = 1,
    All = 2,
    Portrait = 3,
    Landscape = 4,
}
