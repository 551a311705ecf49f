/*
 * Dialog content that lists behavior descriptors in a property viewer, grouped by their Category.
 * Double-clicking an entry stores it in Result, sets an OK result and closes the dialog. The
 * caller reads Result in its close callback.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors
{
    /// <summary>
    /// Interaction logic for BehaviorPicker.xaml
    /// </summary>
    public partial class BehaviorPicker : SHDialogContentBase
    {
        public EditorPropertyEntry Result { get; private set; }

        public BehaviorPicker()
        {
            InitializeComponent();
        }

        public BehaviorPicker(List<BehaviorDescriptor> behaviorDescriptors)
        {
            InitializeComponent();
            viewer.SetTitle("AVAILABLE BEHAVIORS");
            // PropertySource is a factory, so each Refresh projects the captured list again. Tag
            // keeps the original descriptor so the caller can recover it.
            viewer.PropertySource = () => behaviorDescriptors.Select(i => new EditorPropertyEntry
            {
                Name = i.Name,
                Tag = i,
                PluginName = i.Category
            });
            viewer.Refresh();
        }


        private void PropertyViewer2_ItemDoubleClick(EditorPropertyEntry item)
        {
            // This is the only place Result is set, so closing the dialog any other way leaves it
            // null.
            Result = item;
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Dialog.Close();
        }
    }
}
