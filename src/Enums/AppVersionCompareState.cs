/*
 * Result of comparing two versions, numbered from one; IAppService comparisons return it.
 */
namespace Gartetro.Native.Enums;

public enum AppVersionCompareState
{
    Same = 1,
    Ahead = 2,
    Behind = 3
}
