/*
 * Status bar styling, default or by background colour, plus safe area insets.
 */
namespace Gartetro.Native.Services.Interfaces;

public interface IAppVisualsService
{
    void SetStatusBarStyleToDefault();
    void SetStatusBarStyle(Color backgroundColor);
    public Thickness GetSafeAreaInsets();
}
