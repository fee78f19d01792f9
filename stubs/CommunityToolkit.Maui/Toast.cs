// Stand-in for CommunityToolkit.Maui.Alerts.Toast: the device shows the toast by writing it to its log.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast : IToast
{
    public string Text { get; private init; }

    public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
        new Toast { Text = message };

    public Task Show(CancellationToken token = default)
    {
        StandIn.DeviceState.Log($"toast: {Text}");
        return Task.CompletedTask;
    }
}
