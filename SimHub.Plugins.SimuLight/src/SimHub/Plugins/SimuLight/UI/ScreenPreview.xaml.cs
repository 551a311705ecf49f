/*
 * Code-behind for a preview control that shows either a live captured bitmap or a bundled default
 * image under the capture areas. Its dependency properties carry the areas, focus list, placement
 * grid and edit flag for the XAML to bind. Changes to ShowPreview, Preview or SectionEnabled all
 * run one callback, which recomputes ShowPreviewEx and swaps Effectivesource between the live
 * bitmap and the default image. Mouse enter and leave handlers mirror the pointer onto each area's
 * IsMouseOver flag.
 */
namespace SimHub.Plugins.SimuLight.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using SimHub.Plugins.SimuLight.Models;

    /// <summary>
    /// Interaction logic for ScreenPreview.xaml.
    /// </summary>
    public partial class ScreenPreview : UserControl
    {
        /// <summary>
        /// Snap grid passed through for the XAML to bind.
        /// </summary>
        public static readonly DependencyProperty PlacementGridProperty =
            DependencyProperty.Register(nameof(PlacementGrid), typeof(PlacementGrid), typeof(ScreenPreview), new PropertyMetadata(null));

        /// <summary>
        /// Typed as object, so no type check happens when a value is set.
        /// </summary>
        public static readonly DependencyProperty FocusedAreasProperty =
            DependencyProperty.Register(nameof(FocusedAreas), typeof(object), typeof(ScreenPreview), new PropertyMetadata(null));

        /// <summary>
        /// Areas to draw, also typed as object.
        /// </summary>
        public static readonly DependencyProperty CaptureAreasProperty =
            DependencyProperty.Register(nameof(CaptureAreas), typeof(object), typeof(ScreenPreview), new PropertyMetadata(null));

        /// <summary>
        /// Image actually displayed: the live Preview when ShowPreviewEx holds, otherwise the
        /// bundled default image.
        /// </summary>
        public static readonly DependencyProperty EffectivesourceProperty = DependencyProperty.Register(
            nameof(Effectivesource),
            typeof(ImageSource),
            typeof(ScreenPreview),
            new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for SectionEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SectionEnabledProperty = DependencyProperty.Register(
            nameof(SectionEnabled),
            typeof(bool),
            typeof(ScreenPreview),
            new PropertyMetadata(false, callback));

        /// <summary>
        /// Derived flag written by the callback; it has no change handler of its own, so setting it
        /// alone does not swap the image.
        /// </summary>
        public static readonly DependencyProperty ShowPreviewExProperty = DependencyProperty.Register(
            nameof(ShowPreviewEx),
            typeof(bool),
            typeof(ScreenPreview),
            new PropertyMetadata(false, null));

        public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register(
            nameof(ShowPreview),
            typeof(bool),
            typeof(ScreenPreview),
            new PropertyMetadata(false, callback));

        /// <summary>
        /// Live captured frame; a null value makes the callback fall back to the default image.
        /// </summary>
        public static readonly DependencyProperty PreviewProperty = DependencyProperty.Register(
            nameof(Preview),
            typeof(WriteableBitmap),
            typeof(ScreenPreview),
            new PropertyMetadata(null, callback));

        public static readonly DependencyProperty ForcedWidthProperty = DependencyProperty.Register(
            nameof(ForcedWidth),
            typeof(int),
            typeof(ScreenPreview),
            new PropertyMetadata(0));

        public static readonly DependencyProperty ForcedHeightProperty = DependencyProperty.Register(
            nameof(ForcedHeight),
            typeof(int),
            typeof(ScreenPreview),
            new PropertyMetadata(0));

        public static readonly DependencyProperty CanMoveProperty = DependencyProperty.Register(
            nameof(CanMove),
            typeof(bool),
            typeof(ScreenPreview),
            new PropertyMetadata(false));

        public ScreenPreview()
        {
            this.InitializeComponent();
            // Sets the default image up front, since the callback runs only once one of its three
            // properties changes.
            this.Effectivesource = new BitmapImage(new System.Uri("pack://application:,,,/SimHub.Plugins.SimuLight;component/Ressources/Windows11.jpg"));
        }

        public PlacementGrid PlacementGrid
        {
            get => (PlacementGrid)this.GetValue(PlacementGridProperty);
            set => this.SetValue(PlacementGridProperty, value);
        }

        public object FocusedAreas
        {
            get => this.GetValue(FocusedAreasProperty);
            set => this.SetValue(FocusedAreasProperty, value);
        }

        public object CaptureAreas
        {
            get => this.GetValue(CaptureAreasProperty);
            set => this.SetValue(CaptureAreasProperty, value);
        }

        public ImageSource Effectivesource
        {
            get => (ImageSource)this.GetValue(EffectivesourceProperty);
            set => this.SetValue(EffectivesourceProperty, value);
        }

        public WriteableBitmap Preview
        {
            get => (WriteableBitmap)this.GetValue(PreviewProperty);
            set => this.SetValue(PreviewProperty, value);
        }

        public bool SectionEnabled
        {
            get => (bool)this.GetValue(SectionEnabledProperty);
            set => this.SetValue(SectionEnabledProperty, value);
        }

        public bool ShowPreview
        {
            get => (bool)this.GetValue(ShowPreviewProperty);
            set => this.SetValue(ShowPreviewProperty, value);
        }

        protected bool ShowPreviewEx
        {
            get => (bool)this.GetValue(ShowPreviewExProperty);
            set => this.SetValue(ShowPreviewExProperty, value);
        }

        /// <summary>
        /// Shared by three properties, so it reads all of them instead of e.NewValue; e.g.
        /// ShowPreview true with SectionEnabled false still shows the default image. Each fall-back
        /// creates a new BitmapImage.
        /// </summary>
        private static void callback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as ScreenPreview;
            item.ShowPreviewEx = item.ShowPreview && item.Preview != null && item.SectionEnabled;
            item.Effectivesource = item.ShowPreviewEx ? item.Preview : new BitmapImage(new System.Uri("pack://application:,,,/SimHub.Plugins.SimuLight;component/Ressources/Windows11.jpg"));
        }

        /// <summary>
        /// Marks the area under the pointer by setting IsMouseOver on its CaptureArea; the leave
        /// handler clears it again.
        /// </summary>
        private void LedArea_MouseEnter(object sender, MouseEventArgs e) => (sender as LedArea).CaptureArea.IsMouseOver = true;

        private void LedArea_MouseLeave(object sender, MouseEventArgs e) => (sender as LedArea).CaptureArea.IsMouseOver = false;

        public int ForcedWidth
        {
            get => (int)this.GetValue(ForcedWidthProperty);
            set => this.SetValue(ForcedWidthProperty, value);
        }

        public int ForcedHeight
        {
            get => (int)this.GetValue(ForcedHeightProperty);
            set => this.SetValue(ForcedHeightProperty, value);
        }

        public bool CanMove
        {
            get => (bool)this.GetValue(CanMoveProperty);
            set => this.SetValue(CanMoveProperty, value);
        }
    }
}
