/*
 * Routes messages by type to listener delegates held in static fields, so every hub and static
 * caller shares one table and one queue, and waking any hub wipes both. BroadcastImmediate calls
 * the listeners at once, in the order they registered. PushQueue defers a message to the next
 * Update of a hub.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageHub : MonoBehaviour
{
    private static readonly Dictionary<MessageType, Action<Message>> listeners = new Dictionary<MessageType, Action<Message>>();
    private static readonly Queue<Message> queue = new Queue<Message>();

    private void Awake()
    {
        listeners.Clear();
        queue.Clear();
    }

    public static void StartListening(MessageType type, Action<Message> listener)
    {
        listeners.TryGetValue(type, out var others);
        // On the first registration others is null, and adding null to a delegate leaves just the
        // listener; registering the same listener twice makes it run twice.
        listeners[type] = others + listener;
    }

    /// <summary>Delivered in order on the hub's next Update.</summary>
    public static void PushQueue(Message message)
    {
        queue.Enqueue(message);
    }

    public void BroadcastImmediate(Message message)
    {
        if (listeners.TryGetValue(message.type, out var listener))
        {
            listener(message);
        }
    }

    private void Update()
    {
        // What a listener queues meanwhile waits for the next Update.
        for (int waiting = queue.Count; waiting > 0; waiting--)
        {
            BroadcastImmediate(queue.Dequeue());
        }
    }
}
