// Stand-in for CommunityToolkit.Maui.Core's IToast and ToastDuration.
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration { Short }

public interface IToast
{
    Task Show(CancellationToken token = default);
}
