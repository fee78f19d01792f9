/*
 * Watches the window insets for the on-screen keyboard and raises OnKeyboardStateChanged only when
 * its visibility or height differs from the last values it reported.
 */
using AndroidX.Core.View;
using Gartetro.Native.Models;
using View = Android.Views.View;

namespace Gartetro.Native.Listeners;

/// <summary>
/// Reports the keyboard's visibility and its height above the system bar whenever they change.
/// </summary>
public class SafeAreaInsetsListener : Java.Lang.Object, IOnApplyWindowInsetsListener
{
    /// <summary>
    /// Both start as hidden and zero, so a first callback with the keyboard hidden raises nothing.
    /// </summary>
    private bool _isKeyboardVisible;
    private double _keyboardHeight;

    public event EventHandler<KeyboardShownModel>? OnKeyboardStateChanged;

    public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
    {
        var isKeyboardVisible = insets.IsVisible(WindowInsetsCompat.Type.Ime());
        // The height leaves out the system bar beneath the keyboard: an IME bottom inset of 900
        // over a 48 bar gives 852, and Max keeps the result from going below 0.
        double keyboardHeight = isKeyboardVisible
            ? Math.Max(0, insets.GetInsets(WindowInsetsCompat.Type.Ime()).Bottom - insets.GetInsets(WindowInsetsCompat.Type.SystemBars()).Bottom)
            : 0;

        if (isKeyboardVisible != _isKeyboardVisible || keyboardHeight != _keyboardHeight)
        {
            _isKeyboardVisible = isKeyboardVisible;
            _keyboardHeight = keyboardHeight;
            OnKeyboardStateChanged?.Invoke(this, new KeyboardShownModel { IsKeyboardVisible = isKeyboardVisible, KeyboardHeight = keyboardHeight });
        }

        // The insets are handed back unchanged rather than consumed.
        return insets;
    }
}
