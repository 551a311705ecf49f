/*
 * A user control that picks a vehicle picture path from the chosen SideView and the shared
 * Showflight setting. The path is recomputed in three cases: at construction, when SideView
 * changes, and on the settings' Changed event. The control listens to that event only while it is
 * loaded. It also exposes translation and rotation values that the markup can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.VehicleViews
{
    /// <summary>
    /// Interaction logic for VehicleView.xaml
    /// </summary>
    public partial class VehicleViewSide : UserControl
    {
        public VehicleViewSide()
        {
            InitializeComponent();
            this.Loaded += VehicleViewSide_Loaded;
            this.Unloaded += VehicleViewSide_Unloaded;
            // Points the bindable property at the shared settings object. OnChange still reads the
            // static instance directly, not this property.
            this.VehicleViewSettings = VehicleViewSettings.Instance;
            // This call sets the initial picture, because the SideView callback does not fire for
            // the default value Side. With Showflight off, the path ends in "Side.png".
            OnChange(null, new DependencyPropertyChangedEventArgs());
        }
        public VehicleViewSettings VehicleViewSettings { get { return (VehicleViewSettings)GetValue(VehicleViewSettingsProperty); } set { SetValue(VehicleViewSettingsProperty, value); } }
        public static readonly DependencyProperty VehicleViewSettingsProperty = DependencyProperty.Register("VehicleViewSettings", typeof(VehicleViewSettings), typeof(VehicleViewSide), new PropertyMetadata(null));
        
        /// <summary>
        /// The shared instance lives for the whole program. Unsubscribing here stops it from
        /// keeping an unloaded control alive and from updating a picture no one sees.
        /// </summary>
        private void VehicleViewSide_Unloaded(object sender, RoutedEventArgs e)
        {
            VehicleViewSettings.Instance.Changed -= Instance_Changed;
        }

        private void Instance_Changed(object sender, System.EventArgs e)
        {
            OnChange(null, new DependencyPropertyChangedEventArgs());
        }

        /// <summary>
        /// Loaded and Unloaded can fire more than once. Each Loaded adds the handler, and the
        /// matching Unloaded removes it, which keeps one subscription while the control is shown.
        /// </summary>
        private void VehicleViewSide_Loaded(object sender, RoutedEventArgs e)
        {
            VehicleViewSettings.Instance.Changed += Instance_Changed; ;
        }

        public SideView SideView { get { return (SideView)GetValue(SideViewProperty); } set { SetValue(SideViewProperty, value); } }
        /// <summary>
        /// The default is Side. Any later change runs OnChange, so the picture always follows the
        /// chosen view.
        /// </summary>
        public static readonly DependencyProperty SideViewProperty = DependencyProperty.Register("SideView", typeof(SideView), typeof(VehicleViewSide), new PropertyMetadata(SideView.Side, (s, e) => { (s as VehicleViewSide).OnChange(s, e); }));
       
        /// <summary>
        /// The arguments are ignored. The path is built from the folder, an optional "Flight"
        /// prefix and the view name. For example, Showflight true with SideView.Rear gives
        /// ".../CarViews/FlightRear.png".
        /// </summary>
        private void OnChange(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            string prepend = "";
            if(VehicleViewSettings.Instance.Showflight)
            {
                prepend = "Flight";
            }
            // A SideView value not listed below leaves ViewPicure unchanged.
            switch (SideView)
            {
                case SideView.Side:
                    ViewPicure = "/SimHub.Plugins;component/Resources/CarViews/" + prepend + "Side.png";
                    break;
                case SideView.Rear:
                    ViewPicure = "/SimHub.Plugins;component/Resources/CarViews/" + prepend +"Rear.png";
                    break;              
                case SideView.Top:
                    ViewPicure = "/SimHub.Plugins;component/Resources/CarViews/" + prepend +"Top.png";
                    break;                
            }
        }

        /// <summary>
        /// The default points at the rear picture. The constructor's first OnChange call replaces
        /// it straight away.
        /// </summary>
        public static readonly DependencyProperty ViewPicureProperty = DependencyProperty.Register("ViewPicure", typeof(string), typeof(VehicleViewSide), new PropertyMetadata("/SimHub.Plugins;component/Resources/CarViews/Rear.png"));
        public string ViewPicure { get { return (string)GetValue(ViewPicureProperty); } set { SetValue(ViewPicureProperty, value); } }
        /// <summary>
        /// The defaults must be written as 0.0, because a boxed int default for a double property
        /// fails registration. These values are not read in this code-behind.
        /// </summary>
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(VehicleViewSide), new PropertyMetadata(0.0));
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(VehicleViewSide), new PropertyMetadata(0.0));
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(VehicleViewSide), new PropertyMetadata(0.0));
        public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }
    }
}
