// Stands in for the Norrovia platform (Norrovia.Extensibility.Notifications): notifications delivered to subscribers.
using System;
using System.Collections.Generic;

namespace Norrovia.Extensibility.Notifications
{
    /// <summary>
    /// The base of notification arguments.
    /// </summary>
    public class NotificationArgs
    {
    }

    /// <summary>
    /// Delivers notifications to what is subscribed to their code.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly Dictionary<string, List<Action<NotificationArgs>>> subscribers = new Dictionary<string, List<Action<NotificationArgs>>>();

        public static void Subscribe(string code, Action<NotificationArgs> handler)
        {
            lock (subscribers)
            {
                if (!subscribers.TryGetValue(code, out var handlers))
                {
                    subscribers[code] = handlers = new List<Action<NotificationArgs>>();
                }

                handlers.Add(handler);
            }
        }

        public static void Notify(string code, NotificationArgs args)
        {
            Action<NotificationArgs>[] handlers;
            lock (subscribers)
            {
                handlers = subscribers.TryGetValue(code, out var list) ? list.ToArray() : Array.Empty<Action<NotificationArgs>>();
            }

            foreach (var handler in handlers)
            {
                handler(args);
            }
        }
    }
}
