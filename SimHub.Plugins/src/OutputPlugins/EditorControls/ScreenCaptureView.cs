/*
 * Live preview of the primary monitor's screen. Loading starts a bitmap capture of the target area
 * from ScreenCaptureSettings, and unloading disposes it. Each ready frame is handled on the UI
 * thread, where its pixels are copied straight into a WriteableBitmap exposed through the
 * WriteableBitmap property. That bitmap is recreated only when the frame size changes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SimHub.Plugins.ScreenCapture;
using System.Drawing.Imaging;
using SimHub.ScreenCapture;
using System.Drawing;
using Drawing = System.Drawing;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour ScreenCaptureView.xaml
    /// </summary>
    public partial class ScreenCaptureView : UserControl
    {

        public static readonly DependencyProperty WriteableBitmapProperty =
            DependencyProperty.Register("WriteableBitmap", typeof(WriteableBitmap), typeof(ScreenCaptureView), new PropertyMetadata(null));

        /// <summary>
        /// The C runtime memcpy does the raw block copy from the locked frame bits into the WPF
        /// back buffer.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        public ScreenCaptureView()
        {
            InitializeComponent();
            Loaded += ScreenCaptureView_Loaded;
            Unloaded += ScreenCaptureView_UnLoaded;
        }

        private void ScreenCaptureView_UnLoaded(object sender, RoutedEventArgs e)
        {
            target?.Dispose();
        }

        /// <summary>
        /// A new capture target is created on each load, to pair with the dispose on each unload.
        /// </summary>
        private void ScreenCaptureView_Loaded(object sender, RoutedEventArgs e)
        {
            
            target = ScreenCaptureFactory.Instance.CreateBitmapCapture((TaltaZa.MonitorExtendedInfos.MonitorHelper.AttachedMonitors.FirstOrDefault(i=> i.IsPrimary).DeviceName), 60, ScreenCaptureSettings.GetInstance().TargetArea, true);
            target.BitmapCaptureReady += Target_BitmapCaptureReady;
        }

        WriteableBitmap _WriteableBitmap = null;
        BitmapCaptureTarget target = null;

        public WriteableBitmap WriteableBitmap
        {
            get { return (WriteableBitmap)GetValue(WriteableBitmapProperty); }
            protected set { SetValue(WriteableBitmapProperty, value); }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the copy on the UI thread that owns the WriteableBitmap, and it
        /// blocks the raising thread until the copy is done.
        /// </summary>
        private void Target_BitmapCaptureReady(object sender, BitmapCaptureReadyEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {

                // A size change, for example from 1920x1080 to 1280x720, replaces the buffer and
                // publishes the new one through the property.
                if (_WriteableBitmap == null || e.Bitmap.Width != _WriteableBitmap.Width || e.Bitmap.Height != _WriteableBitmap.Height)
                {
                    _WriteableBitmap = new WriteableBitmap(e.Bitmap.Width, e.Bitmap.Height, 72, 72, PixelFormats.Pbgra32, null);
                    WriteableBitmap = _WriteableBitmap;

                }


                _WriteableBitmap.Lock();

                var data = e.Bitmap.LockBits(new Drawing.Rectangle(0, 0, e.Bitmap.Width, e.Bitmap.Height),
                                       ImageLockMode.ReadOnly, e.Bitmap.PixelFormat);

                // Copies width*height*4 bytes, four per Pbgra32 pixel, so a 1920x1080 frame gives
                // 8,294,400 bytes.
                memcpy(WriteableBitmap.BackBuffer, data.Scan0, (UIntPtr)(e.Bitmap.Width * e.Bitmap.Height * 4));


                _WriteableBitmap.AddDirtyRect(new Int32Rect(0, 0, e.Bitmap.Width, e.Bitmap.Height));

                _WriteableBitmap.Unlock();

                e.Bitmap.UnlockBits(data);

            });
        }


    }
}
