/*
 * Passes Android platform callbacks and JavaScript calls on to subscribers as events. Permission
 * results, activity results, back navigation, media close and social share are each raised as an
 * event with its arguments. JavaScript calls are built as source text that calls a method on the
 * configured callback object, and that text goes to OnInvokeJavascript handlers. With no
 * subscriber, every raise does nothing, and CanGoBack returns the default of its args.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using System.Text.Encodings.Web;
using Gartetro.Native.Core;
using Gartetro.Native.Models.Javascript;
using Gartetro.Native.Platforms.Events;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Platforms.Events
{
    /// <summary>
    /// Carries the arguments of a permission-request callback to OnRequestPermissionsResult
    /// subscribers.
    /// </summary>
    public class PermissionRequests
    {
        public int RequestCode { get; set; }
        public string[] Permissions { get; set; }
        public Permission[] GrantResults { get; set; }

        public PermissionRequests(int requestCode, string[] permissions, Permission[] grantResults)
        {
            RequestCode = requestCode;
            Permissions = permissions;
            GrantResults = grantResults;
        }
    }

    /// <summary>
    /// Carries the arguments of an activity-result callback. Intent can be null when it comes from
    /// ActivityResult.
    /// </summary>
    public class ActivityResultRequests
    {
        public Result ResultCode { get; set; }
        public Intent Intent { get; set; }
        public int RequestCode { get; set; }

        public ActivityResultRequests(int requestCode, Result resultCode, Intent intent)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Intent = intent;
        }
    }

    public class NativeWebEventService : INativeWebEventService
    {

        public event EventHandler<PermissionRequests>? OnRequestPermissionsResult;
        public event EventHandler<ActivityResultRequests>? OnActivityResult;
        public event EventHandler<string>? OnInvokeJavascript;
        public event EventHandler OnSocialShared;

        public event EventHandler<NavigationCheckingEventArgs>? BackNavigationChecking;
        public event EventHandler? BackNavigationRequested;
        public event EventHandler? CloseMedia;

        public void RequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            OnRequestPermissionsResult?
                .Invoke(this, new PermissionRequests(requestCode, permissions, grantResults));
        }

        /// <summary>
        /// All handlers receive the same args instance, so the last one to set NavigationIsAllowed
        /// decides the answer.
        /// </summary>
        public bool CanGoBack()
        {
            NavigationCheckingEventArgs args = new NavigationCheckingEventArgs();

            BackNavigationChecking?
                .Invoke(this, args);

            return args.NavigationIsAllowed;
        }

        public void GoBack()
        {
            BackNavigationRequested?
                .Invoke(this, EventArgs.Empty);
        }

        public void ActivityResult(int requestCode, Result resultCode, Intent? intent)
        {
            OnActivityResult?
                .Invoke(this, new ActivityResultRequests(requestCode, resultCode, intent));
        }

        public void InvokeJavascript(string javascript)
        {
            OnInvokeJavascript?
               .Invoke(this, javascript);
        }

        public void InvokeJavascriptMethod(string method)
        {
            // For method "close" this emits "<callback name>.close();" with no arguments.
            InvokeJavascript(Constants.JavascriptCallbackMethodName + "." + method + "();");
        }

        public void InvokeJavascriptMethodWithStringValue(string method, string value)
        {
            // A null value becomes an empty string. Encoding escapes quotes and other special
            // characters, so the text cannot end the single-quoted literal early.
            InvokeJavascriptMethodWithLiteral(method, JavaScriptEncoder.Default.Encode(value ?? string.Empty));
        }

        private void InvokeJavascriptMethodWithLiteral(string method, string literal)
        {
            // The literal is wrapped in single quotes without further escaping, so callers must
            // pass text that is already encoded.
            InvokeJavascript($"{Constants.JavascriptCallbackMethodName}.{method}('{literal}');");
        }

        public void InvokeJavascriptMethodWithValue(string method, JsonModel jsonValue)
        {
            // The JSON text is passed as a quoted string argument. The JavaScript method therefore
            // receives a string, not an object.
            string jsonValueString = jsonValue.ToJsonForJavascriptString();
            InvokeJavascriptMethodWithLiteral(method, jsonValueString);
        }

        public void InvokeJavascriptMethodWithJsonValue(string method, object value)
        {
            // Strings go through the JavaScript encoder instead of JSON serialization and arrive
            // as a plain quoted string.
            if (value is string)
            {
                InvokeJavascriptMethodWithStringValue(method, (string)value);
                return;
            }

            string valueString = JsonModel.ToJsonForJavascriptString(value);
            InvokeJavascriptMethodWithLiteral(method, valueString);
        }

        public void MediaClosed()
        {
            CloseMedia?
                .Invoke(this, EventArgs.Empty);
        }

        public void SocialShared()
        {
            OnSocialShared?
                .Invoke(this, EventArgs.Empty);
        }
    }
}
