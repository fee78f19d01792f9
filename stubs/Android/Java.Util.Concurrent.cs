// Stand-in for Java.Util.Concurrent (Java runtime of Xamarin.Android): executors, the threads that system callbacks run on.
namespace Java.Util.Concurrent;

public interface IExecutor { }

public interface IExecutorService : IExecutor
{
    void Shutdown();
}

public static class Executors
{
    public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

    sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
    {
        public void Shutdown() { }
    }
}
