using System;
using System.ComponentModel;
using System.Threading;

namespace Thread.Utils
{
    /// <summary>
    /// Raises an event from a snapshot of its handler, so a subscriber leaving meanwhile is safe.
    /// </summary>
    public static class EventArgExtensions
    {
        public static void Raise<T>(this T args, object sender, ref EventHandler<T> handler) where T : EventArgs
        {
            Volatile.Read(ref handler)?.Invoke(sender, args);
        }

        public static void Raise(this EventArgs args, object sender, ref EventHandler handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, args);
        }

        public static void Raise(this PropertyChangedEventArgs args, object sender, ref PropertyChangedEventHandler handler)
        {
            Volatile.Read(ref handler)?.Invoke(sender, args);
        }
    }
}
