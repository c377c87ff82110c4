/*
 * Carries one mouse event's position, button and click count in read-only fields that only the
 * constructors set.
 */
using System;
using System.Windows;

namespace libmpv.Host.Types
{
    public class MouseStateEventArgs : EventArgs
    {
        public readonly double X, Y;
        public readonly MouseInput Button;
        public readonly int ClickCount;

        /// <summary>
        /// Used for moves: zero clicks and MouseInput.None.
        /// </summary>
        public MouseStateEventArgs(int x, int y) : this(x, y, 0, MouseInput.None)
        {
        }

        public MouseStateEventArgs(int x, int y, int clicks, MouseInput button)
        {
            this.X = x;
            this.Y = y;
            this.Button = button;
            this.ClickCount = clicks;
        }

        public Point Location => new Point(X, Y);
    }
}
