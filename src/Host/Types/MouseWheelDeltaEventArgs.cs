/*
 * Wraps a mouse wheel delta as read-only data for wheel notifications.
 */
using System;

namespace libmpv.Host.Types
{
    public class MouseWheelDeltaEventArgs : EventArgs
    {
        private readonly int _delta;

        public MouseWheelDeltaEventArgs(int delta)
        {
            _delta = delta;
        }

        public int Delta => _delta;
    }
}
