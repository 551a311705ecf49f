/*
 * WPF user control whose visuals come entirely from its paired XAML markup.
 */
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
