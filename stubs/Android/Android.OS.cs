// Stand-in for Android.OS (Android platform): Bundle, IParcelable and the public storage folders.
using StandIn;

namespace Android.OS;

/// <summary>Something that can travel inside an intent or bundle.</summary>
public interface IParcelable { }

public class BaseBundle : Java.Lang.Object
{
    protected readonly Dictionary<string, object> _values = [];

    internal void Put(string key, object value) => _values[key] = value;
    internal object GetValue(string key) => _values.GetValueOrDefault(key);
    public bool ContainsKey(string key) => _values.ContainsKey(key);
    public ICollection<string> KeySet() => _values.Keys;
    public void PutString(string key, string value) => _values[key] = value;
    public string GetString(string key) => _values.GetValueOrDefault(key) as string;

    public override string ToString() => "{" + string.Join(", ", _values.Select(kv => kv.Key + "=" + Text(kv.Value))) + "}";

    /// <summary>A value on one line, as Java prints it.</summary>
    static string Text(object value) => value switch
    {
        string s => s.Replace("\r", "\\r").Replace("\n", "\\n"),
        bool b => b ? "true" : "false",
        System.Collections.IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Text)) + "]",
        _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
    };
}

public sealed class Bundle : BaseBundle, IParcelable
{
    public Bundle() { }
    public Bundle(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }

    /// <summary>The value as a Java object (strings and numbers boxed as Java does).</summary>
    public Java.Lang.Object Get(string key) => _values.GetValueOrDefault(key) switch
    {
        null => null,
        Java.Lang.Object o => o,
        IParcelable[] a => a.Cast<Java.Lang.Object>().ToArray(),
        var v => new Java.Lang.String(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)),
    };

    public IParcelable[] GetParcelableArray(string key) => _values.GetValueOrDefault(key) as IParcelable[];

    public Java.Lang.Object[] GetParcelableArray(string key, Java.Lang.Class clazz) =>
        GetParcelableArray(key)?.Where(clazz.Type.IsInstanceOfType).Cast<Java.Lang.Object>().ToArray();
}

/// <summary>The device's shared storage folders (inside the device's folder).</summary>
public static class Environment
{
    public static string DirectoryDownloads => "Download";

    public static Java.IO.File GetExternalStoragePublicDirectory(string type)
    {
        var folder = new Java.IO.File(Path.Combine(DeviceState.Folder, "storage", type));
        folder.Mkdirs();
        return folder;
    }
}
