using libmpv.API.Interop;
using System;
using System.Globalization;

namespace libmpv.Player
{
    /// <summary>
    /// Owns one libmpv player and the window it draws its video into
    /// </summary>
    public class MpvPlayerBase
    {
        private IntPtr _handle;
        private IntPtr _hwnd;

        public MpvPlayerBase()
        {
            _handle = MpvFunctions.mpv_create();
            if (_handle == IntPtr.Zero)
                throw new InvalidOperationException("mpv_create failed");

            MpvFunctions.mpv_initialize(_handle);
        }

        /// <summary>
        /// Window the video is drawn into, IntPtr.Zero for none
        /// </summary>
        public IntPtr Hwnd
        {
            get => _hwnd;
            set
            {
                _hwnd = value;

                // a terminated player has no handle left to hand the window to
                if (_handle == IntPtr.Zero)
                    return;

                var wid = value == IntPtr.Zero ? "-1" : value.ToInt64().ToString(CultureInfo.InvariantCulture);
                MpvFunctions.mpv_set_option_string(_handle, "wid", wid);
            }
        }

        /// <summary>
        /// Stops playback and destroys the player
        /// </summary>
        public void Terminate()
        {
            if (_handle == IntPtr.Zero)
                return;

            MpvFunctions.mpv_terminate_destroy(_handle);
            _handle = IntPtr.Zero;
        }
    }
}
