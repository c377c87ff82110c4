/*
 * Runs a window whose fill-docked VideoPanel hosts an mpv player's video, hiding the cursor over
 * it and ending the player when the window closes.
 */
using System;
using System.Windows.Forms;
using libmpv.Host.Controls;
using libmpv.Player;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var form = new Form { Text = "libmpv example", Width = 640, Height = 360 };
            var panel = new VideoPanel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);

            // The panel's Handle creates its window and goes to mpv as the "wid" target.
            var player = new MpvPlayerBase { Hwnd = panel.Handle };
            panel.MouseMove += (sender, e) => panel.HideCursor();
            // Ends playback and frees the native player as the window closes.
            form.FormClosed += (sender, e) => player.Terminate();

            Application.Run(form);
        }
    }
}
