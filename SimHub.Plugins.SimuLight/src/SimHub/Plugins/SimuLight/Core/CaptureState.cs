/*
 * Holds the latest captured frame, its WPF preview and a refreshed flag, raising PropertyChanged
 * on every real change. Capture and Refreshed can be set only within this assembly, while Preview
 * is public.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.SimuLight.Core
{
    public class CaptureState : INotifyPropertyChanged
    {
        private WriteableBitmap preview;
        private System.Drawing.Bitmap capture;
        private bool refreshed;

        public WriteableBitmap Preview
        {
            get { return preview; }
            set
            {
                // Equals on these bitmap types compares instances, so assigning the same bitmap
                // object again raises no notification, whatever its pixels now contain.
                if (Equals(preview, value))
                {
                    return;
                }
                preview = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Preview)));
            }
        }

        public System.Drawing.Bitmap Capture
        {
            get { return capture; }
            internal set
            {
                if (Equals(capture, value))
                {
                    return;
                }
                capture = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Capture)));
            }
        }

        public bool Refreshed
        {
            get { return refreshed; }
            internal set
            {
                // Setting true while already true is silent, so only a false-to-true or
                // true-to-false transition notifies listeners.
                if (refreshed == value)
                {
                    return;
                }
                refreshed = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Refreshed)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
