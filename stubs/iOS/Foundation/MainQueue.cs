// Stand-in for the iOS main run loop: actions posted to the main thread wait here until the
// host (UIApplication.Main) or a test drains them, in order, on the draining thread.
using System;
using System.Collections.Concurrent;

namespace Foundation
{
    public static class MainQueue
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public static void Post(Action action) => queue.Enqueue(action);

        /// <summary>Runs every queued action, and those they queue, until none is left; returns how many ran.</summary>
        public static int Drain()
        {
            int count = 0;
            while (queue.TryDequeue(out var action))
            {
                action();
                count++;
            }
            return count;
        }
    }
}
