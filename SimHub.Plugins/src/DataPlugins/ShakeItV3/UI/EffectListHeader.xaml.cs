using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// The header of an effect container in the main effects list; its settings are bound from the data context.
    /// </summary>
    public partial class EffectListHeader : UserControl
    {
        public EffectListHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The container shown; it is the control's data context.
        /// </summary>
        public EffectsContainerBase EffectsContainerBase
        {
            get => DataContext as EffectsContainerBase;
            set => DataContext = value;
        }

        /// <summary>
        /// Raised with the shown container as sender; the effects list hands it to its group.
        /// </summary>
        public event EventHandler DuplicateClicked;

        public event EventHandler ResetClicked;

        public event EventHandler CopyClicked;

        private void Duplicate_Click(object sender, RoutedEventArgs e) => DuplicateClicked?.Invoke(EffectsContainerBase, EventArgs.Empty);

        private void Reset_Click(object sender, RoutedEventArgs e) => ResetClicked?.Invoke(EffectsContainerBase, EventArgs.Empty);

        private void Copy_Click(object sender, RoutedEventArgs e) => CopyClicked?.Invoke(EffectsContainerBase, EventArgs.Empty);
    }
}
