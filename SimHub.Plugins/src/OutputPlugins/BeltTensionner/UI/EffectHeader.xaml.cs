/*
 * Code-behind for a user control that exposes a title string and an enabled flag as dependency
 * properties, so that its XAML and the host view can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.BeltTensionner.UI {
   public partial class EffectHeader : UserControl {
      public static readonly DependencyProperty EffectTitleProperty =
          DependencyProperty.Register("EffectTitle", typeof( string ), typeof( EffectHeader ) );

      /// <summary>
      /// The enabled flag defaults to true and binds two-way by default, so a binding with no Mode
      /// set writes the user's toggle back to its source.
      /// </summary>
      public static readonly DependencyProperty IsEffectEnabledProperty =
          DependencyProperty.Register("IsEffectEnabled", typeof( bool ), typeof( EffectHeader ),
                                      new FrameworkPropertyMetadata { DefaultValue = true, BindsTwoWayByDefault = true } );

      public EffectHeader() {
         InitializeComponent();
      }

      public string EffectTitle {
         get => (string)GetValue( EffectTitleProperty );
         set => SetValue( EffectTitleProperty, value );
      }

      public bool IsEffectEnabled {
         get => (bool)GetValue( IsEffectEnabledProperty );
         set => SetValue( IsEffectEnabledProperty, value );
      }
   }
}
