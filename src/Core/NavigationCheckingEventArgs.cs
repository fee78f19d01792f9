/*
 * Carries a settable flag saying whether a navigation is allowed; it starts false.
 */
namespace Gartetro.Native.Core;

public class NavigationCheckingEventArgs : EventArgs
{
    public bool NavigationIsAllowed { get; set; }
}
