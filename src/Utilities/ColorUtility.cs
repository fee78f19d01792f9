namespace Gartetro.Native.Utilities;

public static class ColorUtility
{
    /// <summary>
    /// Parses "#RGB", "#RRGGBB" or "#AARRGGBB"; a missing or invalid value gives the fallback.
    /// </summary>
    public static Color GetColorFromHex(string? hex, Color fallback)
    {
        return !string.IsNullOrWhiteSpace(hex) && Color.TryParse(hex, out var color) ? color : fallback;
    }

    /// <summary>
    /// A colour counts as light when its perceived brightness is above one half.
    /// </summary>
    public static bool IsLightColor(Color color)
    {
        return (0.299 * color.Red) + (0.587 * color.Green) + (0.114 * color.Blue) > 0.5;
    }
}
