// Stand-in for CommunityToolkit.Maui.Core's IToast and ToastDuration.
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration { Short, Long }

public interface IToast
{
    string Text { get; }
    ToastDuration Duration { get; }
    double TextSize { get; }
    Task Show(CancellationToken token = default);
}
