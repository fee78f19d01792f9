// Stand-in for AndroidX.Core (Android support library): permissions and colours (ContextCompat, ActivityCompat), FileProvider, window insets and the status bar icons.
using Android.App;
using Android.Content;
using Android.Content.PM;
using StandIn;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted only when the user granted it on the device.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) => AndroidSystem.CheckSelfPermission(permission);

        /// <summary>The colour resource of the app (its colors.xml among the package files) as ARGB.</summary>
        public static int GetColor(Context context, int id)
        {
            var name = AndroidSystem.AppAssembly?.GetTypes().Where(t => t.Name == "Color" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields()).FirstOrDefault(f => f.IsLiteral && Equals(f.GetRawConstantValue(), id))?.Name;
            var file = new[] { "colors.xml", Path.Combine("Resources", "values", "colors.xml") }
                .Select(f => Path.Combine(DeviceState.PackageFilesFolder, f)).FirstOrDefault(File.Exists);
            var value = name == null || file == null ? null
                : System.Xml.Linq.XDocument.Load(file).Root?.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
            return value == null ? throw new Java.Lang.RuntimeException($"Resources$NotFoundException: Resource ID #0x{id:x}") : Android.Graphics.Color.ParseColor(value.Trim());
        }
    }

    public static class FileProvider
    {
        /// <summary>content://authority/name for a file of the app (the system then serves the file behind it).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var uri = Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString(file.Name)}");
            AndroidSystem.ProvidedFiles[uri.ToString()] = file.AbsolutePath;
            return uri;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the permission dialog (logged); the answer comes with the device's `permission` command.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => AndroidSystem.RequestPermissions(activity, permissions, requestCode);

        /// <summary>True once the user has denied the permission.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => AndroidSystem.ShouldShowRationale(permission);
    }
}

namespace AndroidX.Core.Graphics
{
    public sealed class Insets(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public int Left { get; } = left;
        public int Top { get; } = top;
        public int Right { get; } = right;
        public int Bottom { get; } = bottom;
        public override string ToString() => $"Insets{{left={Left}, top={Top}, right={Right}, bottom={Bottom}}}";
    }
}

namespace AndroidX.Core.View
{
    using AndroidX.Core.Graphics;

    public interface IOnApplyWindowInsetsListener
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
    }

    /// <summary>The insets of the window: the system bars and the keyboard (IME).</summary>
    public sealed class WindowInsetsCompat : Java.Lang.Object
    {
        readonly Insets _systemBars;
        readonly Insets _ime;

        internal WindowInsetsCompat(Insets systemBars, Insets ime) { _systemBars = systemBars; _ime = ime; }

        /// <summary>The device's current insets.</summary>
        internal static WindowInsetsCompat Current
        {
            get
            {
                var bars = DeviceState.SystemBars;
                return new(new Insets(bars.Left, bars.Top, bars.Right, bars.Bottom), new Insets(0, 0, 0, DeviceState.KeyboardInset));
            }
        }

        /// <summary>The union of the insets of the given types.</summary>
        public Insets GetInsets(int typeMask)
        {
            var parts = new[] { (Type.SystemBars(), _systemBars), (Type.Ime(), _ime) }.Where(p => (typeMask & p.Item1) != 0).Select(p => p.Item2).ToList();
            return new(parts.Max(i => (int?)i.Left) ?? 0, parts.Max(i => (int?)i.Top) ?? 0, parts.Max(i => (int?)i.Right) ?? 0, parts.Max(i => (int?)i.Bottom) ?? 0);
        }

        public bool IsVisible(int typeMask) =>
            ((typeMask & Type.Ime()) == 0 || _ime.Bottom > 0) && ((typeMask & Type.SystemBars()) == 0 || _systemBars.Top + _systemBars.Bottom > 0);

        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
            public static int SystemBars() => StatusBars() | NavigationBars();
            public static int Ime() => 8;
        }
    }

    public static class ViewCompat
    {
        public static void SetOnApplyWindowInsetsListener(Android.Views.View view, IOnApplyWindowInsetsListener listener)
        {
            if (listener == null) AndroidSystem.InsetsListeners.Remove(view);
            else AndroidSystem.InsetsListeners[view] = listener;
        }

        /// <summary>The window's insets while the view is in the shown activity's window, else null.</summary>
        public static WindowInsetsCompat GetRootWindowInsets(Android.Views.View view) =>
            AndroidSystem.Activity is { } activity && (view == activity.Window.DecorView || AndroidSystem.WebViews.Contains(view)) ? WindowInsetsCompat.Current : null;
    }

    public static class WindowCompat
    {
        public static WindowInsetsControllerCompat GetInsetsController(Android.Views.Window window, Android.Views.View view) => new();
    }

    public sealed class WindowInsetsControllerCompat : Java.Lang.Object
    {
        /// <summary>Dark status bar icons (for a light status bar) when true.</summary>
        public bool AppearanceLightStatusBars
        {
            get => DeviceState.LightStatusBarIcons == true;
            set { DeviceState.LightStatusBarIcons = value; DeviceState.Log($"status bar icons: {(value ? "dark" : "light")}"); }
        }
    }
}
