/*
 * Hosts a Windows Forms VideoPanel inside a WPF control so that an MpvPlayerBase can render into
 * the panel's native window handle. OnApplyTemplate finds the template parts, stores the panel
 * handle in Hwnd, wires the panel's mouse and drag events and hands Hwnd to the current Player.
 * OnPlayerChanged moves that handle from an old player to a new one. Content set on the control is
 * not shown in place: OnContentChanged clears Content and keeps the element in ViewContent, which
 * goes to a ForegroundWindow built over the WindowsFormsHost. Dispose terminates the player,
 * closes the host windows and unhooks the panel handlers.
 */
using libmpv.Player;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using libmpv.Host.Controls;
using libmpv.Host.Types;
using WinFormsIntegration = System.Windows.Forms.Integration;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DataFormats = System.Windows.Forms.DataFormats;

namespace libmpv.Host
{
    /// <summary>
    /// Declares the two named elements that OnApplyTemplate looks up in the applied template.
    /// </summary>
    [TemplatePart(Name = PART_PlayerHost, Type = typeof(WinFormsIntegration.WindowsFormsHost))]
    [TemplatePart(Name = PART_PlayerView, Type = typeof(VideoPanel))]
    public class VideoView : ContentControl, IVideoView, IDisposable
    {
        /// <summary>
        /// Windows Forms Host PART
        /// </summary>
        private const string PART_PlayerHost = "PART_PlayerHost";

        /// <summary>
        /// Player Panel PART
        /// </summary>
        private const string PART_PlayerView = "PART_PlayerView";

        /// <summary>
        /// Main video playback panel
        /// </summary>
        private VideoPanel _videoPanel;
        /// <summary>
        /// Guards Dispose(bool) so that a second call does nothing.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Registered with OnPlayerChanged, so each assignment of Player moves the native handle to
        /// the new player.
        /// </summary>
        public static readonly DependencyProperty PlayerProperty =
            DependencyProperty.Register(nameof(Player),
                typeof(MpvPlayerBase), typeof(VideoView),
                new PropertyMetadata(null, OnPlayerChanged));

        #region Attached Properties

        /// <summary>
        /// Gets or sets the player associated with the view.
        /// </summary>
        public MpvPlayerBase Player
        {
            get => GetValue(PlayerProperty) as MpvPlayerBase;
            set => SetValue(PlayerProperty, value);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Player change callback called when the player is set
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnPlayerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var prevPlayer = e.OldValue as MpvPlayerBase;

            // The replaced player is detached by clearing its handle before the new one is
            // attached.
            if (prevPlayer is not null)
            {
                prevPlayer.Hwnd = IntPtr.Zero;
            }

            var player = e.NewValue as MpvPlayerBase;

            if (player is not null)
            {
                // Before the template is applied, Hwnd is still IntPtr.Zero here; OnApplyTemplate
                // later passes the real handle to Player.
                player.Hwnd = ((VideoView)d).Hwnd;
            }
        }

        /// <summary>
        /// Local property used to determine if designmode is active or not.
        /// Prevents errors in WPF Designer View.
        /// </summary>
        private bool IsDesignMode => (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;

        /// <summary>
        /// Looks up the part on every access and gives null if the named element is not a
        /// WindowsFormsHost.
        /// </summary>
        private WinFormsIntegration.WindowsFormsHost WinFormsHost
            => Template.FindName(PART_PlayerHost, this) as WinFormsIntegration.WindowsFormsHost;

        #endregion

        #region Privates

        /// <summary>
        /// Main window this was placed in, used later
        /// between Loaded and Unloaded events
        /// </summary>
        private ForegroundWindow ForegroundWindow { get; set; }

        /// <summary>
        /// Set while OnContentChanged clears Content, so the nested change that the clearing
        /// triggers is ignored.
        /// </summary>
        private bool IsUpdatingContent { get; set; }

        /// <summary>
        /// Element given as Content, kept here because Content itself is reset to null; it is shown
        /// through ForegroundWindow.
        /// </summary>
        private UIElement ViewContent { get; set; }

        /// <summary>
        /// Native handle of the video panel; IntPtr.Zero until OnApplyTemplate finds the panel, and
        /// again after Dispose.
        /// </summary>
        private IntPtr Hwnd { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Re-raised from the panel's Windows Forms events, with coordinates in the panel's client
        /// pixels.
        /// </summary>
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseDown;
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseUp;
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseMove;
        public event VideoMouseEventHandler<MouseStateEventArgs> VideoMouseDoubleClick;
        public event VideoMouseEventHandler<MouseWheelDeltaEventArgs> VideoMouseWheel;
        public event EventHandler VideoMouseLeave;
        /// <summary>
        /// Raised only when exactly one file path is dropped.
        /// </summary>
        public event VideoMouseEventHandler<string[]> VideoDragDrop;

        #endregion

        #region Methods

        /// <summary>
        /// Hides the cursor from the view
        /// </summary>
        public void HideCursor()
        {
            // Null before the template is applied or after Dispose; the call then does nothing.
            if (_videoPanel != null)
                _videoPanel.HideCursor();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public VideoView()
        {
            // Selects the default style, which supplies the template holding both PART elements.
            DefaultStyleKey = typeof(VideoView);
        }

        /// <summary>
        /// On template applied to the actual windows control
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In the designer, no native handle is created and nothing is wired.
            if (IsDesignMode is false)
            {
                var windowsHost = WinFormsHost;

                if (windowsHost is not null)
                {
                    // Receives any content that OnContentChanged stored before the template
                    // existed; later changes update it directly.
                    ForegroundWindow = new ForegroundWindow(windowsHost) { Content = ViewContent };
                    // Clicking the overlay content moves keyboard focus to the video panel; the
                    // handler reads _videoPanel when it runs, after the assignment below.
                    if (ViewContent is not null)
                        ViewContent.MouseDown += (o, args) => _videoPanel.Focus();
                }

                _videoPanel = Template.FindName(PART_PlayerView, this) as VideoPanel;
                // Reading Handle creates the panel's native window if it does not exist yet; a
                // missing panel leaves Hwnd at zero.
                Hwnd = _videoPanel?.Handle ?? IntPtr.Zero;

                // init player helper that controls the player and video
                if (Hwnd == IntPtr.Zero)
                {
                    // Without a handle, no events are wired and Player gets no handle.
                    Trace.WriteLine("HWND is NULL, aborting...");
                    return;
                }

                if (_videoPanel is not null)
                {
                    // These subscriptions are removed again in Dispose(bool).
                    _videoPanel.MouseDown += OnPanelMouseDown;
                    _videoPanel.MouseUp += OnPanelMouseUp;
                    _videoPanel.MouseDoubleClick += OnPanelMouseDoubleClick;
                    _videoPanel.MouseMove += OnPanelMouseMove;
                    _videoPanel.MouseLeave += OnPanelMouseLeave;
                    _videoPanel.MouseWheel += OnPanelMouseWheel;
                    // DragEnter and DragDrop fire only when AllowDrop is set.
                    _videoPanel.AllowDrop = true;
                    _videoPanel.DragEnter += OnDragEnter;
                    _videoPanel.DragDrop += OnDragDrop;
                }

                if (Player is not null)
                {
                    // Covers a Player that was set before the template existed, when
                    // OnPlayerChanged could only pass IntPtr.Zero.
                    Player.Hwnd = Hwnd;
                }
            }
        }

        /// <summary>
        /// Content that a caller assigns is moved out of the control's own content and into
        /// ViewContent.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // suppress in design time or if reentrant
            if (IsDesignMode || IsUpdatingContent)
            {

            }
            else
            {
                // Setting Content to null below re-enters this method; the flag makes that nested
                // call skip this branch.
                IsUpdatingContent = true;

                try
                {
                    // this stops the framework from automatically trying to reset and re-apply the section
                    Content = null;
                }
                finally
                {
                    IsUpdatingContent = false;
                }

                // Content that is not a UIElement, such as a plain string, becomes null here.
                ViewContent = newContent as UIElement;

                if (ForegroundWindow is not null)
                {
                    // If the template is not applied yet, OnApplyTemplate picks up ViewContent
                    // instead.
                    ForegroundWindow.Content = ViewContent;
                }
            }
        }

        protected void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the copy effect; other data is refused, so DragDrop does not
            // fire for it.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // The true argument also accepts data that can be converted to the file-drop format.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Two or more dropped files raise nothing; a single file arrives as a one-element
                // array.
                if (files is not null && files.Length == 1)
                {
                    VideoDragDrop?.Invoke(sender, files);
                }
            }
        }

        protected void OnPanelMouseDoubleClick(object sender, MouseEventArgs e)
        {
            VideoMouseDoubleClick?.Invoke(sender, new MouseStateEventArgs(e.X, e.Y, e.Clicks, GetMouseInput(e.Button)));
        }

        protected void OnPanelMouseMove(object sender, MouseEventArgs e)
        {
            // Moves carry only a position: no button and zero clicks.
            VideoMouseMove?.Invoke(sender, new MouseStateEventArgs(e.X, e.Y));
        }

        protected void OnPanelMouseUp(object sender, MouseEventArgs e)
        {
            VideoMouseUp?.Invoke(sender, new MouseStateEventArgs(e.X, e.Y, e.Clicks, GetMouseInput(e.Button)));
        }

        protected void OnPanelMouseDown(object sender, MouseEventArgs e)
        {
            VideoMouseDown?.Invoke(sender, new MouseStateEventArgs(e.X, e.Y, e.Clicks, GetMouseInput(e.Button)));
        }

        protected void OnPanelMouseWheel(object sender, MouseEventArgs e)
        {
            // Delta is passed through unscaled, so one notch on a standard wheel is 120 or -120.
            VideoMouseWheel?.Invoke(sender, new MouseWheelDeltaEventArgs(e.Delta));
        }

        protected void OnPanelMouseLeave(object sender, EventArgs e)
        {
            VideoMouseLeave?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Combined MouseButtons flags, such as Left together with Right, match no case and give
        /// MouseInput.None.
        /// </summary>
        private static MouseInput GetMouseInput(MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case MouseButtons.Left:
                    return MouseInput.LeftButton;
                case MouseButtons.Right:
                    return MouseInput.RightButton;
                case MouseButtons.Middle:
                    return MouseInput.MiddleButton;
                case MouseButtons.XButton1:
                    return MouseInput.XButton1;
                case MouseButtons.XButton2:
                    return MouseInput.XButton2;
                default:
                    return MouseInput.None;
            }
        }
        /// <summary>
        /// Managed cleanup runs only when disposing; removing the handlers and resetting the fields
        /// run on either path, but only once because of _disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (Player is not null)
                    {
                        // The handle is cleared before Terminate. Setting Player to null then runs
                        // OnPlayerChanged, which clears the handle on the old player again.
                        Player.Hwnd = IntPtr.Zero;
                        Player.Terminate();
                        Player = null;
                    }

                    WinFormsHost?.Dispose();
                    ForegroundWindow?.Close();
                }

                if (_videoPanel is not null)
                {
                    _videoPanel.MouseDown -= OnPanelMouseDown;
                    _videoPanel.MouseUp -= OnPanelMouseUp;
                    _videoPanel.MouseDoubleClick -= OnPanelMouseDoubleClick;
                    _videoPanel.MouseMove -= OnPanelMouseMove;
                    _videoPanel.MouseLeave -= OnPanelMouseLeave;
                    _videoPanel.MouseWheel -= OnPanelMouseWheel;
                    _videoPanel.DragEnter -= OnDragEnter;
                    _videoPanel.DragDrop -= OnDragDrop;
                }

                // After this reset, a Player assigned later receives IntPtr.Zero from
                // OnPlayerChanged.
                Hwnd = IntPtr.Zero;
                _videoPanel = null;
                ViewContent = null;
                ForegroundWindow = null;

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Always passes true, so the player is terminated and the host windows are disposed and
        /// closed.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
    }
}
