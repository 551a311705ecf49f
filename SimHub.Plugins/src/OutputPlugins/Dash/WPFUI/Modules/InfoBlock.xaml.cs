/*
 * Titled block whose Details value is shown through the control's Content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.Modules
{
	/// <summary>
	/// Logique d'interaction pour InfoBlock.xaml
	/// </summary>
	public partial class InfoBlock : UserControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(InfoBlock),
			new PropertyMetadata());
		public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register(nameof(Details), typeof(object), typeof(InfoBlock),
			new PropertyMetadata());

		public InfoBlock()
		{
			this.InitializeComponent();
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}
		/// <summary>
		/// Details is stored in the control's Content property, not in DetailsProperty, so the
		/// registered DetailsProperty keeps its default.
		/// </summary>
		public object Details
		{
			get => GetValue(ContentControl.ContentProperty);
			set => SetValue(ContentControl.ContentProperty, value);
		}
	}
}
