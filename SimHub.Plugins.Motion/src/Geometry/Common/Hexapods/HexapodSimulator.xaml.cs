/*
 * WPF user control whose only state is a Geometry dependency property, null by default and
 * settable through binding; the constructor just loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
	public partial class HexapodSimulator : UserControl
	{
		/// <summary>
		/// No change callback is registered, so assigning Geometry runs no code in this class.
		/// </summary>
		public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(IHexapodGeometry), typeof(HexapodSimulator), new PropertyMetadata(null));

		public IHexapodGeometry Geometry
		{
			get
			{
				return (IHexapodGeometry)GetValue(GeometryProperty);
			}
			set
			{
				SetValue(GeometryProperty, value);
			}
		}

		public HexapodSimulator()
		{
			InitializeComponent();
		}
	}
}
