// Stand-in for the Java runtime types of Xamarin.Android (Java.Lang, Java.Lang.Annotation, Java.Interop, Java.IO, Android.Runtime) that the app uses.
namespace Java.Lang
{
    /// <summary>The root of the Java types; an array of them passes as one object (a Java array) as on Android.</summary>
    public class Object
    {
        public static implicit operator Object(Object[] items) => items == null ? null : new JavaArray(items);
    }

    /// <summary>A Java array passed where one object is expected.</summary>
    public sealed class JavaArray(Object[] items) : Object
    {
        public Object[] Items { get; } = items;
        public override string ToString() => string.Join(", ", Items.Select(i => i?.ToString()));
    }

    public sealed class Class : Object
    {
        public Type Type { get; private init; }
        public string Name => Type.FullName;
        public static Class FromType(Type type) => new() { Type = type };
        public override string ToString() => "class " + Name;
    }

    public interface ICharSequence { }

    public sealed class String(string value) : Object
    {
        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException(string message) : RuntimeException(message);

    public class SecurityException : RuntimeException;

    public class IllegalArgumentException(string message) : RuntimeException(message);
}

namespace Java.Lang.Annotation
{
    public interface IAnnotation
    {
        Java.Lang.Class AnnotationType();
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under a name (the page calls it by this name).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Java.IO
{
    /// <summary>A real file of the device.</summary>
    public class File : Java.Lang.Object
    {
        static readonly List<string> _deleteOnExit = [];
        readonly string _path;

        public File(string path) => _path = System.IO.Path.GetFullPath(path);

        public string AbsolutePath => _path;
        public string Name => System.IO.Path.GetFileName(_path);
        public long Length() => System.IO.File.Exists(_path) ? new FileInfo(_path).Length : 0;
        public bool Mkdirs() { if (Directory.Exists(_path)) return false; Directory.CreateDirectory(_path); return true; }

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var folder = directory?.AbsolutePath ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(folder);
            string path;
            do path = System.IO.Path.Combine(folder, prefix + Random.Shared.NextInt64(long.MaxValue) + (suffix ?? ".tmp"));
            while (System.IO.File.Exists(path));
            System.IO.File.WriteAllBytes(path, []);
            return new File(path);
        }

        /// <summary>Deleted when the app's process ends (the device relaunches the app or exits).</summary>
        public void DeleteOnExit()
        {
            lock (_deleteOnExit)
            {
                if (_deleteOnExit.Count == 0)
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => DeleteScheduled();
                _deleteOnExit.Add(_path);
            }
        }

        internal static void DeleteScheduled()
        {
            lock (_deleteOnExit)
            {
                foreach (var path in _deleteOnExit)
                    try { System.IO.File.Delete(path); } catch (System.IO.IOException) { }
                _deleteOnExit.Clear();
            }
        }

        public override string ToString() => _path;
    }

    public class IOException(string message) : Java.Lang.Exception(message);
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}
