/*
 * A user control that shows a side, rear or top vehicle picture. It builds the image path from
 * SideView and the shared Showflight flag. OnChange recomputes ViewPicure. It runs from the
 * constructor, from the SideView change callback and from the shared settings' Changed event. That
 * subscription is added on Loaded and removed on Unloaded, so the static instance refers to the
 * control only while it is loaded. TranslateX, TranslateY and Rotation are plain numeric
 * properties for the markup to bind.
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
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.VehicleViewSide_Loaded);
            this.Unloaded += new RoutedEventHandler(this.VehicleViewSide_Unloaded);
            // Points the dependency property at the shared instance, so bindings and the Changed
            // subscription use the same object.
            this.VehicleViewSettings = VehicleViewSettings.Instance;
            // SideView starts at its default, which fires no change callback, so the initial
            // picture is set here; OnChange ignores both arguments, hence null and a default
            // value.
            this.OnChange(null, default(DependencyPropertyChangedEventArgs));
        }
        public VehicleViewSettings VehicleViewSettings
        {
            get { return (VehicleViewSettings)GetValue(VehicleViewSettingsProperty); }
            set { SetValue(VehicleViewSettingsProperty, value); }
        }

        public static readonly DependencyProperty VehicleViewSettingsProperty = DependencyProperty.Register("VehicleViewSettings", typeof(VehicleViewSettings),
          typeof(VehicleViewSide), new PropertyMetadata(null));

        private void VehicleViewSide_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops the static instance from updating, and holding on to, a control
            // that is no longer loaded.
            VehicleViewSettings.Instance.Changed -= Instance_Changed; ;
        }

        /// <summary>
        /// Called when Showflight changes; the picture is rebuilt for the current SideView.
        /// </summary>
        private void Instance_Changed(object sender, System.EventArgs e)
        {
            this.OnChange(null, default(DependencyPropertyChangedEventArgs));
        }

        private void VehicleViewSide_Loaded(object sender, RoutedEventArgs e)
        {
            VehicleViewSettings.Instance.Changed += Instance_Changed;
        }
        public SideView SideView
        {
            get { return (SideView)GetValue(SideViewProperty); }
            set { SetValue(SideViewProperty, value); }
        }
        /// <summary>
        /// Defaults to Side; the callback rebuilds the picture whenever SideView is set to a
        /// different value.
        /// </summary>
        public static readonly DependencyProperty SideViewProperty = DependencyProperty.Register("SideView", typeof(SideView), typeof(VehicleViewSide),
          new PropertyMetadata(SideView.Side, (s, e) =>
          {
              (s as VehicleViewSide).OnChange(s, e);
          }));

        private void OnChange(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            // An empty prefix selects the plain images, "Flight" selects the flight variants; for
            // example Rear with Showflight on gives ".../CarViews/FlightRear.png".
            string sufix = "";
            if (VehicleViewSettings.Instance.Showflight)
                sufix = "Flight";
            // A SideView value other than these three leaves ViewPicure as it was.
            switch(this.SideView)
            {
                case SideView.Side:
                    this.ViewPicure = $"/SimHub.Plugins;component/Resources/CarViews/{sufix}Side.png";
                    break;
                case SideView.Rear:
                    this.ViewPicure = $"/SimHub.Plugins;component/Resources/CarViews/{sufix}Rear.png";
                    break;
                case SideView.Top:
                    this.ViewPicure = $"/SimHub.Plugins;component/Resources/CarViews/{sufix}Top.png";
                    break;
            }
        }

        public string ViewPicure
        {
            get { return (string)GetValue(ViewPicureProperty); }
            set { SetValue(ViewPicureProperty, value); }
        }

        /// <summary>
        /// The Rear default is replaced in the constructor by the Side picture, since SideView
        /// starts at Side.
        /// </summary>
        public static readonly DependencyProperty ViewPicureProperty =
          DependencyProperty.Register("ViewPicure", typeof(string), typeof(VehicleViewSide),              
            new PropertyMetadata("/SimHub.Plugins;component/Resources/CarViews/Rear.png"));

        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }

        /// <summary>
        /// The default must be written as 0.0: WPF requires the default's type to match the
        /// registered double, and an int literal would fail at registration.
        /// </summary>
        public static readonly DependencyProperty TranslateXProperty =
          DependencyProperty.Register("TranslateX", typeof(double), typeof(VehicleViewSide),
          new PropertyMetadata(0.0));

        public double TranslateY
        {
            get { return (double)GetValue(TranslateYProperty); }
            set { SetValue(TranslateYProperty, value); }
        }

        public static readonly DependencyProperty TranslateYProperty =
          DependencyProperty.Register("TranslateY", typeof(double), typeof(VehicleViewSide),
          new PropertyMetadata(0.0));

        /// <summary>
        /// Like the two translations, a bindable double that starts at 0 and is not used by the
        /// code here.
        /// </summary>
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public static readonly DependencyProperty RotationProperty =
          DependencyProperty.Register("Rotation", typeof(double), typeof(VehicleViewSide),
          new PropertyMetadata(0.0));


    }
}
