// Stand-in for the Resource class that Android's build generates from the app's resources (src/Platforms/Android/Resources); compiled into the app, not into this library.
namespace Gartetro.Native;

public partial class Resource
{
    public partial class Color
    {
        public const int colorPrimary = 0x7F010000;
    }

    public partial class Drawable
    {
        public const int notification_icon = 0x7F020000;
    }
}
