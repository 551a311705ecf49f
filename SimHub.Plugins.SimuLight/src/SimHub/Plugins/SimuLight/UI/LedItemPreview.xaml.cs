/*
 * Preview of one capture area. Each handler reads the CaptureArea from its sender's DataContext
 * and tracks the focused area in the shared Bluetooth settings. On mouse down and up, focus is
 * first cleared if it belongs to another area, and IsMouseDown is then set on the area under the
 * pointer. A double click focuses that area. Menu handlers copy or paste size and placement
 * through the clipboard, and set or clear the group id.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for LedItemPreview.xaml
    /// </summary>
    public partial class LedItemPreview : UserControl
    {
        public static readonly DependencyProperty SimuLightSettingsProperty = DependencyProperty.Register(nameof(SimuLightSettings), typeof(SimuLightSettings), typeof(LedItemPreview), new PropertyMetadata(null));
        public static readonly DependencyProperty CaptureAreaProperty = DependencyProperty.Register(nameof(CaptureArea), typeof(CaptureArea), typeof(LedItemPreview), new PropertyMetadata(null));

        public LedItemPreview()
        {

            InitializeComponent();
        }

        public SimuLightSettings SimuLightSettings
        {
            get { return (SimuLightSettings)GetValue(SimuLightSettingsProperty); }
            set { SetValue(SimuLightSettingsProperty, value); }
        }

        public CaptureArea CaptureArea
        {
            get { return (CaptureArea)GetValue(CaptureAreaProperty); }
            set { SetValue(CaptureAreaProperty, value); }
        }


        private void focusArea_Click(object sender, RoutedEventArgs e)
        {
            SimuLightSettings.BluetoothSettings.FocusedArea = (sender as FrameworkElement).GetDataContext<CaptureArea>();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetFocus(sender);


            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = true;

            // A double click makes this area the focused one, after ResetFocus above has cleared
            // focus held by any other area.
            if (e.ClickCount == 2)
            {
                SimuLightSettings.BluetoothSettings.FocusedArea = (sender as FrameworkElement).GetDataContext<CaptureArea>();
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ResetFocus(sender);


            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = false;
        }

        /// <summary>
        /// Leaving the border also clears IsMouseDown, so a button released outside the border does
        /// not leave the area marked as pressed.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = false;
        }

       

        /// <summary>
        /// Clears FocusedArea unless the sender's area is already the focused one. A null sender,
        /// or one that is not a FrameworkElement, gives null, so any existing focus is cleared.
        /// </summary>
        private void ResetFocus(object sender = null)
        {
            CaptureArea d = sender is FrameworkElement ? (sender as FrameworkElement).GetDataContext<CaptureArea>() : null;

            if (d != SimuLightSettings.BluetoothSettings.FocusedArea)
            {
                SimuLightSettings.BluetoothSettings.FocusedArea = null;
            }


        }

        /// <summary>
        /// Puts this area's size and placement on the clipboard, so a paste on another area can
        /// apply them.
        /// </summary>
        private void copyAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().CopyToClipboard();
        }

        private void pasteAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().PasteFromClipboard();
        }

        private void replicateAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().PasteFromClipboard();
        }

        /// <summary>
        /// Group ids 1 and 2 are fixed values here. UnGroup sets null to remove the area from any
        /// group.
        /// </summary>
        private void Group2_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = 2;
        }

        private void Group1_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = 1;
        }

        private void UnGroup_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = null;
        }
    }
}
