/*
 * Checks that a player can take a shown VideoPanel's window, end, and then take a cleared window
 * and end again without error, and that HideCursor runs on a shown panel.
 */
using System;
using System.Windows.Forms;
using libmpv.Host.Controls;
using libmpv.Player;
using Xunit;

namespace Tests
{
    public class VideoPanelTests
    {
        [Fact]
        public void PlayerTakesPanelWindowAndEndsAsVideoViewDisposes()
        {
            using (var form = new Form())
            using (var panel = new VideoPanel { Dock = DockStyle.Fill })
            {
                form.Controls.Add(panel);
                form.Show();

                // Reading Handle creates the panel's native window.
                var player = new MpvPlayerBase { Hwnd = panel.Handle };

                player.Terminate();
                // After Terminate the setter only stores the value and makes no native call.
                player.Hwnd = IntPtr.Zero;
                // A second Terminate returns at once.
                player.Terminate();
            }
        }

        [Fact]
        public void HideCursorOnShownPanel()
        {
            using (var form = new Form())
            using (var panel = new VideoPanel { Dock = DockStyle.Fill })
            {
                form.Controls.Add(panel);
                form.Show();

                // Only checks that the call completes on a live window.
                panel.HideCursor();
            }
        }
    }
}
