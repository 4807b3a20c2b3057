/*
 * A WPF window sizes itself to the working area of the monitor it is on, leaving a one-unit strip
 * on one edge when the notification-position state is enabled. When the start animation completes,
 * the window shows Dialog if it is primary and raises the Fade event. When the close animation
 * completes, the window closes, and closing clears the clipboard through ClearIfEnabled.
 * RemoteAccessMode is a bindable flag, and the first request for it is forwarded to Dialog.
 */
using JalviBex.SDS.Banking;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using F = System.Windows.Forms;
using Point = System.Windows.Point;

namespace JalviBex.BankingUI
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Direct routing means only this window raises Fade, after its start animation completes.
        /// </summary>
        public static readonly RoutedEvent FadeEvent =
            EventManager.RegisterRoutedEvent("Fade", RoutingStrategy.Direct,
                typeof(EventHandler), typeof(MainWindow));

        /// <summary>
        /// These values are compared against PositionChangedData.Edge. Any other value leaves the
        /// area unchanged.
        /// </summary>
        private enum ScreenEdge
        {
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3
        }

        bool _remoteAccessMode;

        public bool IsPrimary { get; set; }

        public bool RemoteAccessMode
        {
            get { return _remoteAccessMode; }
            set
            {
                _remoteAccessMode = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RemoteAccessMode"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MainWindow()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read RemoteAccessMode, and PropertyChanged refreshes
            // those bindings.
            this.DataContext = this;

        }

        public void Resize(PositionChangedData positionChangedData) {

            F.Screen screen = F.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            Rectangle area = screen.WorkingArea;

            // WorkingArea is in device pixels, and TransformFromDevice converts it to WPF units.
            // For example, a 2880-pixel width at 150% scaling becomes 1920. This needs a window
            // handle and a presentation source, so call it after the window is shown.
            Matrix transform = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;

            Point topLeft = transform.Transform(new Point(area.Left, area.Top)); // location
            Point size = transform.Transform(new Point(area.Width, area.Height)); // size

            // For Left and Top, the origin moves in by one and the size shrinks by one. For Right
            // and Bottom, only the size shrinks.
            if (positionChangedData.State == (UInt32)NotificationPositionChangedState.FSNPCS_ENABLED) {
                switch (positionChangedData.Edge) {
                    case (Int32)ScreenEdge.Left:
                        topLeft.X += 1;
                        size.X -= 1;
                        break;
                    case (Int32)ScreenEdge.Top:
                        topLeft.Y += 1;
                        size.Y -= 1;
                        break;
                    case (Int32)ScreenEdge.Right:
                        size.X -= 1;
                        break;
                    case (Int32)ScreenEdge.Bottom:
                        size.Y -= 1;
                        break;
                }
            }

            Left = topLeft.X;
            Top = topLeft.Y;
            Width = size.X;
            Height = size.Y;
        }

        public void IpcClose() {

            Dialog.IpcClose();            
        }

        public void IpcRemoteAccessMode() {
            // This guard makes Dialog.IpcRemoteAccessMode run at most once. Later calls do
            // nothing.
            if (!RemoteAccessMode) {
                RemoteAccessMode = true;
                Dialog.IpcRemoteAccessMode();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clear the clipboard before closing
            Clipboard.ClearIfEnabled();
        }

        private void StartAnimation_Completed(object sender, EventArgs e)
        {
            // Only the primary window reveals Dialog, but every window raises Fade.
            if (IsPrimary)
            {
                Dialog.Visibility = Visibility.Visible;
            }
            RaiseEvent(new RoutedEventArgs(FadeEvent));
        }

        private void CloseAnimation_Completed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
