/*
 * Dialog content for editing the segments of an RPMSegmentsContainer, which the caller sets
 * through the RPMSegmentsContainer property before showing it. It enables OK and deletes a segment
 * after the user confirms, but never when SegmentsCount is 1 or less.
 */
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;

using System.Windows;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsRpmsSegmentsEditorDialog.xaml
    /// </summary>
    public partial class LedsRpmsSegmentsEditorDialog : SHDialogContentBase
    {

        public static readonly DependencyProperty RPMSegmentsContainerProperty = DependencyProperty.Register("RPMSegmentsContainer", typeof(RPMSegmentsContainer), typeof(LedsRpmsSegmentsEditorDialog), new PropertyMetadata(null));

        public RPMSegmentsContainer RPMSegmentsContainer
        {
            get { return (RPMSegmentsContainer)GetValue(RPMSegmentsContainerProperty); }
            set { SetValue(RPMSegmentsContainerProperty, value); }
        }

        public LedsRpmsSegmentsEditorDialog()
        {
            InitializeComponent();
            this.ShowOk = true;
        }

        private async void DeleteSegment_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Are you sure you want to delete this segment ?", "Confirm delete",MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK )
            {
                // The segment to delete is the clicked element's data context, so the handler must
                // be raised from an element bound to a LedSegment.
                LedSegment seg = (sender as FrameworkElement).GetDataContext<LedSegment>();
                if (RPMSegmentsContainer.SegmentsCount > 1)
                {
                    RPMSegmentsContainer.Segments.Remove(seg);
                    // The list removal and the SegmentsCount decrement happen together, so both
                    // drop by one. When the count is 1 or less, confirming deletes nothing.
                    RPMSegmentsContainer.SegmentsCount--;
                }
            }
        }
    }
}
