// Stand-in for Android.Views, Android.Widget and Android.Graphics (Android platform): views, the activity's window (status bar) and colours.
using StandIn;

namespace Android.Views
{
    public enum LayerType { Hardware = 2 }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Android.Content.Context context) { }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool SaveEnabled { get; set; }
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { }
        }
    }

    /// <summary>The activity's window: its decor view (the root of the screen) and the status bar colour.</summary>
    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new();

        public void SetStatusBarColor(Android.Graphics.Color color)
        {
            DeviceState.StatusBarColor = color.ToString();
            DeviceState.Log($"status bar colour: {color}");
        }
    }
}

namespace Android.Widget
{
    public class RelativeLayout : Android.Views.ViewGroup
    {
        public new class LayoutParams(int width, int height) : Android.Views.ViewGroup.LayoutParams(width, height);
    }
}

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public readonly struct Color(int r, int g, int b, int a)
    {
        public byte R { get; } = (byte)r;
        public byte G { get; } = (byte)g;
        public byte B { get; } = (byte)b;
        public byte A { get; } = (byte)a;
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        /// <summary>#RRGGBB or #AARRGGBB, as Android's Color.parseColor.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString is not { Length: 7 or 9 } || colorString[0] != '#'
                || !uint.TryParse(colorString[1..], System.Globalization.NumberStyles.HexNumber, null, out var v))
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            if (colorString.Length == 7) v |= 0xFF000000;
            return new Color((int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
        }

        public static implicit operator int(Color color) => color.ToArgb();
        public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Bitmap : Java.Lang.Object { }

    public class Paint : Java.Lang.Object { }
}
