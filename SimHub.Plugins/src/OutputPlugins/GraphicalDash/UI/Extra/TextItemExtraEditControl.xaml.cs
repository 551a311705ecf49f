/*
 * A user control that exposes a TextItem dependency property, null by default, for its XAML to
 * bind to. The code-behind has no other logic.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.Extra
{
    /// <summary>
    /// Interaction logic for TextItemExtraEditControl.xaml
    /// </summary>
    public partial class TextItemExtraEditControl : System.Windows.Controls.UserControl
    {
        public TextItemExtraEditControl()
        {
            InitializeComponent();
        }


        public TextItem TextItem
        {
            get { return (TextItem)GetValue(TextItemProperty); }
            set { SetValue(TextItemProperty, value); }
        }
        /// <summary>
        /// Registered under the same name as the CLR wrapper, so bindings and GetValue or SetValue
        /// refer to one property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextItemProperty =
            System.Windows.DependencyProperty.Register("TextItem", typeof(TextItem), typeof(TextItemExtraEditControl), new System.Windows.PropertyMetadata(null));

    }
}
