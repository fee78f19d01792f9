/*
 * Holds pending push messages and push tokens in two public lists. Each Add first removes any
 * entry matching the new one, messages by Id and tokens by value, so re-adding an item moves it to
 * the end instead of duplicating it.
 */
using Gartetro.Native.Models;

namespace Gartetro.Native.Core;

public class DataQueues
{
    public List<PushNotificationMessageModel> PushMessageQueue;
    public List<string> PushTokenQueue;

    public DataQueues()
    {
        PushMessageQueue = new List<PushNotificationMessageModel>();
        PushTokenQueue = new List<string>();
    }

    public void AddPushMessage(PushNotificationMessageModel message)
    {
        RemovePushMessage(message);
        PushMessageQueue.Add(message);
    }

    public void RemovePushMessage(PushNotificationMessageModel message)
    {
        PushMessageQueue.RemoveAll(x => x.Id == message.Id);
    }

    public void AddPushToken(string token)
    {
        RemovePushToken(token);
        PushTokenQueue.Add(token);
    }

    public void RemovePushToken(string token)
    {
        PushTokenQueue.RemoveAll(x => x == token);
    }
}
