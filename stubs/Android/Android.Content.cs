// Stand-in for Android.Content (Android platform): contexts, intents, broadcast receivers and the small data holders around them.
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.OS;
using StandIn;

namespace Android.Content;

/// <summary>The app's window to the system: package, managers, activities, broadcasts, folders.</summary>
public abstract class Context : Java.Lang.Object
{
    public const string LocationService = "location";
    public const string DownloadService = "download";
    public const string NotificationService = "notification";
    public const string BiometricService = "biometric";

    public virtual string PackageName => DeviceState.PackageName;
    public virtual Context ApplicationContext => Android.App.Application.Context;
    public virtual PackageManager PackageManager => PackageManager.Instance;
    public virtual Java.Lang.Object GetSystemService(string name) => AndroidSystem.GetSystemService(name);
    public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(this, intent, null);
    public virtual void SendBroadcast(Intent intent) => AndroidSystem.SendBroadcast(this, intent);
    public virtual Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external", "files", type ?? ""));

    static Java.IO.File Folder(string name)
    {
        var file = new Java.IO.File(Path.Combine(DeviceState.Folder, name));
        Directory.CreateDirectory(file.AbsolutePath);
        return file;
    }
}

/// <summary>
/// Android's ContextWrapper wraps a base context and forwards calls to it; this one takes no base,
/// so every member falls back to Context's answers from the device state.
/// </summary>
public class ContextWrapper : Context
{
    public ContextWrapper() { }
}

[Flags]
public enum ActivityFlags
{
    GrantReadUriPermission = 0x1,
    GrantWriteUriPermission = 0x2,
    SingleTop = 0x20000000,
    NewTask = 0x10000000,
    ClearTop = 0x4000000,
}

/// <summary>A message to the system: what to do (action), on what (data, type), for whom (component, package), with extras.</summary>
public class Intent : Java.Lang.Object, IParcelable
{
    public const string ActionMain = "android.intent.action.MAIN";
    public const string ActionView = "android.intent.action.VIEW";
    public const string ActionSend = "android.intent.action.SEND";
    public const string ActionSendto = "android.intent.action.SENDTO";
    public const string ActionDial = "android.intent.action.DIAL";
    public const string ActionGetContent = "android.intent.action.GET_CONTENT";
    public const string ActionChooser = "android.intent.action.CHOOSER";
    public const string CategoryLauncher = "android.intent.category.LAUNCHER";
    public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
    public const string CategoryOpenable = "android.intent.category.OPENABLE";
    public const string ExtraIntent = "android.intent.extra.INTENT";
    public const string ExtraTitle = "android.intent.extra.TITLE";
    public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
    public const string ExtraText = "android.intent.extra.TEXT";
    public const string ExtraSubject = "android.intent.extra.SUBJECT";
    public const string ExtraStream = "android.intent.extra.STREAM";
    public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
    public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
    public const string ExtraChosenComponent = "android.intent.extra.CHOSEN_COMPONENT";
    public const string ExtraChosenComponentIntentSender = "android.intent.extra.CHOSEN_COMPONENT_INTENT_SENDER";

    readonly List<string> _categories = [];

    public Intent() { }
    public Intent(string action) => Action = action;
    public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;
    public Intent(Context context, Type type) => Component = new ComponentName(context.PackageName, type);
    public Intent(Intent other)
    {
        Action = other.Action; Data = other.Data; Type = other.Type; Package = other.Package; Component = other.Component;
        Flags = other.Flags; ClipData = other.ClipData; _categories.AddRange(other._categories);
        if (other.Extras != null) Extras = new Bundle(other.Extras);
    }

    public string Action { get; set; }
    public Android.Net.Uri Data { get; set; }
    public string DataString => Data?.ToString();
    public string Type { get; set; }
    public string Package { get; private set; }
    public ComponentName Component { get; set; }
    public ActivityFlags Flags { get; set; }
    public ClipData ClipData { get; set; }
    public ICollection<string> Categories => _categories;
    public Bundle Extras { get; private set; }

    public Intent SetAction(string action) { Action = action; return this; }
    /// <summary>
    /// On Android, SetData clears the type and SetType clears the data; in this stub each setter
    /// leaves the other value as it was.
    /// </summary>
    public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
    public Intent SetType(string type) { Type = type; return this; }
    public Intent SetPackage(string package) { Package = package; return this; }
    public Intent SetComponent(ComponentName component) { Component = component; return this; }
    /// <summary>
    /// Android keeps the selector and resolves the intent through it; this stub drops it.
    /// </summary>
    public void SetSelector(Intent selector) { }
    public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    public Intent AddCategory(string category) { if (!_categories.Contains(category)) _categories.Add(category); return this; }

    Intent Put(string name, object value) { (Extras ??= new Bundle()).Put(name, value); return this; }
    public Intent PutExtra(string name, string value) => Put(name, value);
    public Intent PutExtra(string name, int value) => Put(name, value);
    public Intent PutExtra(string name, long value) => Put(name, value);
    public Intent PutExtra(string name, bool value) => Put(name, value);
    public Intent PutExtra(string name, string[] value) => Put(name, value);
    public Intent PutExtra(string name, IParcelable value) => Put(name, value);
    public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
    public Intent PutExtras(Bundle extras) { foreach (var key in extras.KeySet()) Put(key, extras.GetValue(key)); return this; }
    public string GetStringExtra(string name) => Extras?.GetString(name);
    public T GetParcelableExtra<T>(string name) where T : class => Extras?.GetValue(name) as T;

    /// <summary>The component the system would start for this intent on the device, or null.</summary>
    public ComponentName ResolveActivity(PackageManager packageManager) => packageManager.ResolveActivity(this, 0)?.ActivityInfo.ComponentName;

    public static Intent CreateChooser(Intent target, string title) => CreateChooser(target, title, null);

    public static Intent CreateChooser(Intent target, string title, IntentSender sender)
    {
        var chooser = new Intent(ActionChooser).PutExtra(ExtraIntent, target);
        if (title != null) chooser.PutExtra(ExtraTitle, title);
        if (sender != null) chooser.PutExtra(ExtraChosenComponentIntentSender, sender);
        return chooser;
    }

    public override string ToString()
    {
        var text = new StringBuilder("Intent {");
        void Part(string name, object value) { if (value != null) text.Append(' ').Append(name).Append('=').Append(value); }
        Part("act", Action);
        Part("cat", _categories.Count > 0 ? "[" + string.Join(",", _categories) + "]" : null);
        Part("dat", Data);
        Part("typ", Type);
        Part("flg", Flags != 0 ? "0x" + ((int)Flags).ToString("x") : null);
        Part("pkg", Package);
        Part("cmp", Component?.FlattenToShortString());
        Part("clip", ClipData);
        // Android prints only "(has extras)" at this point; this stub writes out the bundle's keys
        // and values.
        Part("extras", Extras);
        return text.Append(" }").ToString();
    }
}

public sealed class ComponentName : Java.Lang.Object, IParcelable
{
    public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
    internal ComponentName(string package, Type type) : this(package, type.FullName) => Type = type;

    public string PackageName { get; }
    public string ClassName { get; }
    /// <summary>The app's class behind the component, when it is one of the app's.</summary>
    internal Type Type { get; }
    /// <summary>
    /// Android shortens a class name that starts with the package name to ".Name" after the slash;
    /// this stub always writes the full class name.
    /// </summary>
    public string FlattenToShortString() => PackageName + "/" + ClassName;
    public override string ToString() => "ComponentInfo{" + FlattenToShortString() + "}";
}

/// <summary>Several items (uris) that an activity hands back.</summary>
public sealed class ClipData : Java.Lang.Object
{
    readonly List<Item> _items = [];

    /// <summary>
    /// The label and MIME types are dropped, while Android keeps them as the clip's description.
    /// </summary>
    public ClipData(string label, string[] mimeTypes, Item item) => _items.Add(item);
    public int ItemCount => _items.Count;
    public Item GetItemAt(int index) => _items[index];
    public void AddItem(Item item) => _items.Add(item);
    public override string ToString() => "{" + string.Join(", ", _items.Select(i => i.Uri)) + "}";

    public sealed class Item(Android.Net.Uri uri) : Java.Lang.Object
    {
        public Android.Net.Uri Uri { get; } = uri;
    }
}

/// <summary>Lets another app send the pending intent it holds.</summary>
public sealed class IntentSender : Java.Lang.Object, IParcelable
{
    internal IntentSender(PendingIntent pendingIntent) => PendingIntent = pendingIntent;
    internal PendingIntent PendingIntent { get; }
    public override string ToString() => "IntentSender{" + PendingIntent + "}";
}

public class ActivityNotFoundException(string message) : Java.Lang.RuntimeException(message);

/// <summary>Receives broadcasts; the system creates it for each broadcast it delivers.</summary>
public abstract class BroadcastReceiver : Java.Lang.Object
{
    public abstract void OnReceive(Context context, Intent intent);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class BroadcastReceiverAttribute : Attribute
{
    public bool Enabled { get; set; }
    public bool Exported { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute(string[] actions) : Attribute
{
    public string[] Actions { get; } = actions;
}

public interface IDialogInterface { }

public interface IDialogInterfaceOnClickListener
{
    void OnClick(IDialogInterface dialog, int which);
}
