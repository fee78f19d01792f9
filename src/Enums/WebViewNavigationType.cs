/*
 * Whether navigation stays in the web view or goes external, numbered from one.
 */
namespace Gartetro.Native.Enums;

public enum WebViewNavigationType
{
    Stay = 1,
    External = 2
}
