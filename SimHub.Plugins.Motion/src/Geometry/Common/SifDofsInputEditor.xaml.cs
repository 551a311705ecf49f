/*
 * WPF user control that exposes five dependency properties for its XAML to bind to. Three are
 * SixDofInput values (Input, LowRange, HighRange) that default to null. Two are flags (ShowSway,
 * ShowSurge) that default to true. The CLR properties are thin wrappers over GetValue and
 * SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    /// <summary>
    /// Interaction logic for SifDofsInputEditor.xaml
    /// </summary>
    public partial class SifDofsInputEditor : UserControl
    {
        /// <summary>
        /// The registered name must match the CLR property name, because XAML bindings reach the
        /// value through this registration and not through the wrapper.
        /// </summary>
        public static readonly DependencyProperty InputProperty = DependencyProperty.Register(
            "Input",
            typeof(SixDofInput),
            typeof(SifDofsInputEditor));

        public static readonly DependencyProperty LowRangeProperty = DependencyProperty.Register(
            "LowRange",
            typeof(SixDofInput),
            typeof(SifDofsInputEditor));

        public static readonly DependencyProperty HighRangeProperty = DependencyProperty.Register(
            "HighRange",
            typeof(SixDofInput),
            typeof(SifDofsInputEditor));

        /// <summary>
        /// A bool property needs a bool default in its metadata; without this metadata WPF would
        /// use false.
        /// </summary>
        public static readonly DependencyProperty ShowSwayProperty = DependencyProperty.Register(
            "ShowSway",
            typeof(bool),
            typeof(SifDofsInputEditor),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShowSurgeProperty = DependencyProperty.Register(
            "ShowSurge",
            typeof(bool),
            typeof(SifDofsInputEditor),
            new PropertyMetadata(true));


        public SifDofsInputEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keep these accessors to GetValue/SetValue only: bindings, styles and animations write
        /// the dependency property directly and bypass any extra logic added here.
        /// </summary>
        public SixDofInput Input
        {
            get { return (SixDofInput)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public SixDofInput LowRange
        {
            get { return (SixDofInput)GetValue(LowRangeProperty); }
            set { SetValue(LowRangeProperty, value); }
        }

        public SixDofInput HighRange
        {
            get { return (SixDofInput)GetValue(HighRangeProperty); }
            set { SetValue(HighRangeProperty, value); }
        }

        public bool ShowSway
        {
            get { return (bool)GetValue(ShowSwayProperty); }
            set { SetValue(ShowSwayProperty, value); }
        }

        public bool ShowSurge
        {
            get { return (bool)GetValue(ShowSurgeProperty); }
            set { SetValue(ShowSurgeProperty, value); }
        }
    }
}
