using libmpv.API.Interop.Win;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace libmpv.Host.Controls
{
    /// <summary>
    /// Represent the playback panel used by the VideoView control
    /// </summary>
    public class VideoPanel : Panel
    {

        public VideoPanel()
        {
            InitializeComponent();
            // Repaints the whole panel on every resize and paints through an off-screen buffer to
            // reduce flicker.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            DoubleBuffered = true;
        }

        /// <summary>
        /// Hides the cursor
        /// </summary>
        public void HideCursor()
        {
            WinFunctions.SetCursorInternal(new HandleRef());
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The container is disposed only on explicit disposal, never on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components is not null) components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
}
