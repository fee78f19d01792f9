/*
 * Gives the app one window, whose page is the MainPage that dependency injection supplies.
 */
using Gartetro.Native.Views;

namespace Gartetro.Native;

public class App : Application
{
    private readonly MainPage _mainPage;

    public App(MainPage mainPage)
    {
        _mainPage = mainPage;
    }

    protected override Window CreateWindow(IActivationState? activationState) => new Window(_mainPage);
}
