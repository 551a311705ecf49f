/*
 * Shows a list of motion effects supplied through one bindable Effects property. Beyond loading
 * its markup and exposing that collection, the control has no logic of its own.
 */
namespace SimHub.Plugins.Motion.UI
{
    using Contracts;
    using System.Collections.Generic;
    using System.Windows;

    public partial class EffectsControlsList : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty EffectsProperty =
            DependencyProperty.Register(nameof(Effects), typeof(IEnumerable<IMotionEffect>), typeof(EffectsControlsList), new PropertyMetadata(null));

        public EffectsControlsList()
        {
            InitializeComponent();
        }

        public IEnumerable<IMotionEffect> Effects
        {
            get { return (IEnumerable<IMotionEffect>)GetValue(EffectsProperty); }
            set { SetValue(EffectsProperty, value); }
        }
    }
}
