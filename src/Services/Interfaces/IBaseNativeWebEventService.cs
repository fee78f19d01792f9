/*
 * Contract between native code and a hosted web page: events for back-navigation checks, back
 * requests and JavaScript to run, plus methods that invoke script and handle back navigation.
 */
namespace Gartetro.Native.Services.Interfaces
{
    using System;
    using Gartetro.Native.Core;
    using Gartetro.Native.Models.Javascript;

    public interface IBaseNativeWebEventService
    {
        event EventHandler<NavigationCheckingEventArgs> BackNavigationChecking;

        event EventHandler BackNavigationRequested;

        event EventHandler<string> OnInvokeJavascript;

        void InvokeJavascript(string javascript);

        void InvokeJavascriptMethod(string method);

        /// <summary>
        /// The value-passing methods take a JsonModel here, then a plain string, then any object.
        /// </summary>
        void InvokeJavascriptMethodWithValue(string method, JsonModel jsonValue);

        void InvokeJavascriptMethodWithStringValue(string method, string value);

        void InvokeJavascriptMethodWithJsonValue(string method, object value);

        bool CanGoBack();

        void GoBack();

        void MediaClosed();
    }
}
