namespace Gartetro.Native.Platforms.Services.Implementations;

/// <summary>
/// Maps a fresh GUID key to a pending share's source. Whoever completes an entry (the receiver,
/// or the sharing service when the chooser closes) removes it.
/// </summary>
public static class TaskCompletionSourceStore
{
    private static readonly Dictionary<string, TaskCompletionSource<bool>> _store = new();

    public static string Add(TaskCompletionSource<bool> tcs)
    {
        var key = Guid.NewGuid().ToString();
        _store[key] = tcs;
        return key;
    }

    public static TaskCompletionSource<bool> Get(string key)
    {
        // Returns null for an unknown key instead of throwing.
        return _store.TryGetValue(key, out var tcs) ? tcs : null;
    }

    public static void Remove(string key)
    {
        _store.Remove(key);
    }
}
