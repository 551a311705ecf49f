/*
 * Dialog content whose ReviewContent is a WPF dependency property defaulting to null, so it
 * supports binding and change notification like other dependency properties.
 */
namespace SimHub.Plugins.Motion.Setup.Review
{
	public partial class ReviewUI : SimHub.Plugins.UI.SHDialogContentBase
	{
		public ReviewUI()
		{
			InitializeComponent();
		}

		public object ReviewContent
		{
			get
			{
				return GetValue(ReviewContentProperty);
			}
			set
			{
				SetValue(ReviewContentProperty, value);
			}
		}

		public static readonly System.Windows.DependencyProperty ReviewContentProperty = System.Windows.DependencyProperty.Register("ReviewContent", typeof(object), typeof(ReviewUI), new System.Windows.PropertyMetadata(null));
	}
}
