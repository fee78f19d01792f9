/*
 * Local notification content. It has a required id, title and body, an optional badge, and a
 * payload that starts empty.
 */
using System.Collections.Generic;

namespace Gartetro.Native.Models;

public class LocalPushNotificationMessageModel
{
    public string Id { get; set; } = null!;
    public string Title { get; set; } = null!;
    public string Body { get; set; } = null!;
    public int? Badge { get; set; }
    public Dictionary<string, string> Payload { get; set; } = new Dictionary<string, string>();
    /// <summary>
    /// Badge is set to null explicitly, and Payload keeps its empty initial dictionary.
    /// </summary>
    public LocalPushNotificationMessageModel(string id, string title, string body)
    {
        Badge = null;
        Title = title;
        Body = body;
        Id = id;
    }
}
