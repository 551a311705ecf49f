/*
 * User control that holds a SingleToneOutput in a dependency property, so its XAML layout and
 * bindings can work with that output.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio.Title
{
    using SingleToneOutput = SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.SingleToneOutput;
	/// <summary>
	/// Interaction logic for TitleToneOutput.xaml
	/// </summary>
	public partial class TitleToneOutput :UserControl
	{



        /// <summary>
        /// Registered for this control type; until a value is assigned or bound, it holds the
        /// type's default value.
        /// </summary>
        public static readonly DependencyProperty ToneOutputProperty = DependencyProperty.Register(nameof(ToneOutput), typeof(SingleToneOutput), typeof(TitleToneOutput), new PropertyMetadata(default(SingleToneOutput)));

        /// <summary>
        /// Goes through the property store, so bound values show here too.
        /// </summary>
        public SingleToneOutput ToneOutput
        {
            get { return (SingleToneOutput)GetValue(ToneOutputProperty); }
            set { SetValue(ToneOutputProperty, value); }
        }



        public TitleToneOutput()
		{
			InitializeComponent();
		}
	}
}
