/*
 * Keyboard state: whether it is visible and its height.
 */
namespace Gartetro.Native.Models;

public class KeyboardShownModel
{
    public bool IsKeyboardVisible { get; set; }
    public double KeyboardHeight { get; set; }
}
