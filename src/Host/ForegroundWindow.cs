using System;
using System.Windows;
using System.Windows.Media;

namespace libmpv.Host
{
    /// <summary>
    /// Borderless transparent window that shows the VideoView's content above the video:
    /// a WindowsFormsHost always paints over WPF content of the same window.
    /// It follows the host's place on the screen between its Loaded and Unloaded events.
    /// </summary>
    internal class ForegroundWindow : Window
    {
        private readonly FrameworkElement _host;
        private Window _owner;

        public ForegroundWindow(FrameworkElement host)
        {
            _host = host;

            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ShowActivated = false;
            ResizeMode = ResizeMode.NoResize;

            _host.Loaded += OnHostLoaded;
            _host.Unloaded += OnHostUnloaded;
            _host.LayoutUpdated += OnHostMoved;
        }

        private void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            _owner = GetWindow(_host);

            if (_owner is null)
                return;

            Owner = _owner;
            _owner.LocationChanged += OnHostMoved;
            _owner.SizeChanged += OnHostMoved;

            UpdatePlacement();
            Show();
        }

        private void OnHostUnloaded(object sender, RoutedEventArgs e)
        {
            if (_owner is not null)
            {
                _owner.LocationChanged -= OnHostMoved;
                _owner.SizeChanged -= OnHostMoved;
                _owner = null;
            }

            Hide();
        }

        private void OnHostMoved(object sender, EventArgs e)
        {
            UpdatePlacement();
        }

        /// <summary>
        /// Puts this window on the host's screen position and size
        /// </summary>
        private void UpdatePlacement()
        {
            var source = PresentationSource.FromVisual(_host);

            if (_owner is null || source?.CompositionTarget is null)
                return;

            // screen pixels to device independent units
            var topLeft = source.CompositionTarget.TransformFromDevice.Transform(_host.PointToScreen(new Point()));

            Left = topLeft.X;
            Top = topLeft.Y;
            Width = _host.ActualWidth;
            Height = _host.ActualHeight;
        }
    }
}
