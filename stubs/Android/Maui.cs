// Stand-in for the Android-only parts of MAUI (Microsoft.Maui.Core on Android): MauiApplication, MauiAppCompatActivity, Platform.AppContext/CurrentActivity and the web view handler.
#nullable enable
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using StandIn;

namespace Microsoft.Maui
{
    /// <summary>The app's Android application: at start it installs MAUI's Android services, builds the MauiApp and resolves the app.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        public IServiceProvider Services { get; protected set; } = null!;
        public IApplication Application { get; protected set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            IPlatformApplication.Current = this;
            AndroidEssentials.Install();
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    /// <summary>The app's activity: it creates the app's window and gives the window's web views their Android web view; back goes to the window first.</summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        IWindow? _window;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var platformApplication = IPlatformApplication.Current!;
            var context = new MauiContext(platformApplication.Services);
            _window = platformApplication.Application.CreateWindow(new ActivationState(context));
            AndroidSystem.Window = _window;
            foreach (var webView in VisualTree.Descendants(_window).OfType<Microsoft.Maui.Controls.WebView>())
            {
                var handler = new StandInWebViewHandler();
                handler.SetMauiContext(context);
                webView.Handler = handler;
            }
            _window.Created();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _window?.Resumed();
            _window?.Activated();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _window?.Deactivated();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _window?.Stopped();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _window?.Destroying();
        }

        public override void OnBackPressed()
        {
            if (_window?.BackButtonClicked() != true) base.OnBackPressed();
        }
    }

    /// <summary>MAUI's web view handler on Android: the platform view is Android's WebView; Source loads, Reload/GoBack/EvaluateJavaScriptAsync go to it.</summary>
    internal sealed class StandInWebViewHandler : ViewHandler<IWebView, Android.Webkit.WebView>
    {
        static readonly PropertyMapper<IWebView, StandInWebViewHandler> _mapper = new()
        {
            [nameof(IWebView.Source)] = (handler, view) =>
            {
                if (view.Source is Microsoft.Maui.Controls.UrlWebViewSource { Url: { Length: > 0 } url }) handler.PlatformView.LoadUrl(url);
            },
        };

        static readonly CommandMapper<IWebView, StandInWebViewHandler> _commands = new()
        {
            [nameof(IWebView.Reload)] = (handler, _, _) => handler.PlatformView.Reload(),
            [nameof(IWebView.GoBack)] = (handler, _, _) => handler.PlatformView.GoBack(),
            [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, _, request) =>
            {
                if (request is EvaluateJavaScriptAsyncRequest evaluate)
                    handler.PlatformView.EvaluateJavascript(evaluate.Script, new ResultCallback(evaluate));
            },
        };

        public StandInWebViewHandler() : base(_mapper, _commands) { }

        protected override Android.Webkit.WebView CreatePlatformView() => new(AndroidSystem.Activity!);

        sealed class ResultCallback(EvaluateJavaScriptAsyncRequest request) : Java.Lang.Object, Android.Webkit.IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value) => request.TrySetResult(value?.ToString()!);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>Platform's Android members: the app's context and the activity in front.</summary>
    public static class PlatformExtensions
    {
        extension(Platform)
        {
            public static Android.Content.Context AppContext => AndroidSystem.Application!;
            public static Android.App.Activity? CurrentActivity => AndroidSystem.Activity is { IsFinishing: false } activity ? activity : null;
        }
    }
}

namespace StandIn
{
    /// <summary>Walks a window's visual tree (pages, layouts, views), the modal pages included.</summary>
    internal static class VisualTree
    {
        public static IEnumerable<Microsoft.Maui.Controls.Element> Descendants(object root) =>
            root is Microsoft.Maui.IVisualTreeElement element
                ? element.GetVisualChildren().OfType<Microsoft.Maui.Controls.Element>().SelectMany(child => new[] { child }.Concat(Descendants(child)))
                : [];
    }
}
