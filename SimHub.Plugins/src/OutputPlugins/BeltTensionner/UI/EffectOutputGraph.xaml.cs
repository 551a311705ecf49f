/*
 * Code-behind for a user control holding an OxyPlot graph, exposing Maximum and ValueStore as
 * bindable dependency properties and adding one gridline during construction.
 */
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Annotations;


namespace SimHub.Plugins.OutputPlugins.BeltTensionner.UI {
   public partial class EffectOutputGraph : UserControl {
      /// <summary>
      /// Maximum defaults to 100 when no value is bound.
      /// </summary>
      public static readonly DependencyProperty MaximumProperty =
          DependencyProperty.Register("Maximum", typeof( double ), typeof( EffectOutputGraph ),
                                      new PropertyMetadata( (double)100 ) );

      public static readonly DependencyProperty ValueStoreProperty =
          DependencyProperty.Register("ValueStore", typeof( ValueStore ), typeof( EffectOutputGraph ),
                                      new PropertyMetadata( default( ValueStore ) ) );

      public EffectOutputGraph() {
         InitializeComponent();

         // Adds one extra gridline at value 0 on tmp. This runs after InitializeComponent, because
         // tmp is only created when the XAML is loaded.
         tmp.ExtraGridlines = new double[] { 0 };
      }

      public double Maximum {
         get => (double)GetValue( MaximumProperty );
         set => SetValue( MaximumProperty, value );
      }

      public ValueStore ValueStore {
         get => (ValueStore)GetValue( ValueStoreProperty );
         set => SetValue( ValueStoreProperty, value );
      }
   }
}
