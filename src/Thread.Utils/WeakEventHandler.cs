using System;
using System.Reflection;

namespace Thread.Utils
{
    /// <summary>
    /// Wraps an instance handler so that the event holds its subscriber only weakly: Handler calls
    /// the method while the subscriber lives, and does nothing once it has been collected.
    /// </summary>
    public class WeakEventHandler<TArgs> where TArgs : EventArgs
    {
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public WeakEventHandler(EventHandler<TArgs> handler)
        {
            _target = handler.Target == null ? null : new WeakReference(handler.Target);
            _method = handler.Method;
            Handler = Invoke;
        }

        public EventHandler<TArgs> Handler { get; }

        private void Invoke(object sender, TArgs e)
        {
            object target = null;
            if (_target != null && (target = _target.Target) == null)
                return;
            _method.Invoke(target, new[] { sender, e });
        }
    }
}
