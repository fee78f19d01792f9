/*
 * Android event contract that extends the base web event service. Three calls take permission
 * results, activity results and social sharing, and events of matching name pass them on;
 * CloseMedia carries no data.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Microsoft.Maui.ApplicationModel;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Platforms.Events;

public interface INativeWebEventService : IBaseNativeWebEventService
{
    event EventHandler<PermissionRequests>? OnRequestPermissionsResult;

    event EventHandler<ActivityResultRequests>? OnActivityResult;

    event EventHandler? OnSocialShared;

    event EventHandler? CloseMedia;

    /// <summary>
    /// The parameters mirror Android's permission-result and activity-result callbacks.
    /// </summary>
    void RequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
    void ActivityResult(int requestCode, Result resultCode, Intent? intent);
    void SocialShared();
}
