/*
 * Push notification state sent to the page, holding content, payload, click and display flags, and
 * optional delivery report callback URIs.
 */
using System;
using System.Collections.Generic;
using Gartetro.Native.Models.Javascript;

namespace Gartetro.Native.Models;

public class PushNotificationMessageModel : JsonModel
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Body { get; set; }
    public int? Badge { get; set; }
    public Dictionary<string, string> Payload { get; set; }
    public bool WasClicked { get; set; }
    public bool DataOnly { get; set; }
    public bool ShowOnOpenApp { get; set; }
    public bool HasBeenShown { get; set; }
    public Uri? DeliveryReportCallback { get; set; }
    public Uri? ClickDeliveryReportCallback { get; set; }

    /// <summary>
    /// Only Id is taken. Title and Body stay null, Badge is null, every flag is false, Payload is
    /// empty, and both callback URIs are null until the caller sets them.
    /// </summary>
    public PushNotificationMessageModel(string id)
    {
        Payload = new Dictionary<string, string>();
        Id = id;
        WasClicked = false;
        DataOnly = false;
        DeliveryReportCallback = null;
        ClickDeliveryReportCallback = null;
    }
}
