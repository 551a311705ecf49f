/*
 * Code-behind for a WPF user control that exposes an observable list of parsed command parts
 * through a dependency property, so its markup can bind to them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// Interaction logic for ParserResult.xaml
    /// </summary>
    public partial class ParserResult : UserControl
    {
        public ParserResult()
        {
            InitializeComponent();
        }

        public ObservableCollection<ICommandParserPart> ParserResultSource { get => (ObservableCollection<ICommandParserPart>)this.GetValue(ParserResultSourceProperty); set => SetValue(ParserResultSourceProperty, value); }
        /// <summary>
        /// Registered without metadata, so the list defaults to null until a binding or caller sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty ParserResultSourceProperty = DependencyProperty.Register(nameof(ParserResultSource), typeof(ObservableCollection<ICommandParserPart>), typeof(ParserResult));
    }
}
