/*
 * Shows a behavior selector for the dash control assigned to SelectedObject, and hides itself for
 * anything else. Each change of SelectedObject runs ObjectChangedCallBack. The control is
 * collapsed unless the object is an IDashControl that is not IBuiltIn and has at least one
 * behavior from BehaviorHelper. Otherwise a fresh BehaviorEditorModel is built with the behavior
 * list, headed by a "None" entry. The browse button opens a BehaviorPicker, and a chosen
 * descriptor is written to Model.SelectedBehavior, which swaps the control's behavior.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using log4net.Repository.Hierarchy;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors
{
    /// <summary>
    /// Interaction logic for BehaviorEditor.xaml
    /// </summary>
    public partial class BehaviorEditor
    {
        /// <summary>
        /// The change callback means every assignment, including null, either rebuilds Model or
        /// clears it.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof (object), typeof (BehaviorEditor), new PropertyMetadata(default(object), ObjectChangedCallBack));
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof (BehaviorEditorModel), typeof (BehaviorEditor), new PropertyMetadata(default(BehaviorEditorModel)));

        

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        static void ObjectChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as BehaviorEditor;
            // A null or non-dash selection fails this cast and is handled like no selection.
            var item = control.SelectedObject as IDashControl;
            if (item == null)
            {
                control.Visibility = Visibility.Collapsed;
                control.Model = null;
                return;
            }
            var availableBehaviors = BehaviorHelper.GetBehaviorsFor(item.GetType());
            // Built-in controls stay hidden even when behaviors exist for their type.
            if (availableBehaviors.Count == 0 || item is IBuiltIn) //Do not display
            {
                control.Visibility = Visibility.Collapsed;
                control.Model = null;
                return;
            }
            // The "None" entry has no Type, and BehaviorEditorModel.SelectedBehavior treats a null
            // Type as removing the behavior and restoring the control's original name.
            availableBehaviors.Insert(0, new BehaviorDescriptor{Name = "None"});
            control.Visibility =  Visibility.Visible;
            // A new model per selection means the model's per-type behavior cache only lasts while
            // the same control stays selected.
            control.Model = new BehaviorEditorModel
            {
                AvailableBehaviors = availableBehaviors,
                Control = item
            };
        }

        public BehaviorEditor()
        {
            InitializeComponent();
            // The control starts collapsed until a qualifying object is assigned.
            Visibility = Visibility.Collapsed;
        }

        public BehaviorEditorModel Model
        {
            get { return (BehaviorEditorModel) GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Depth-first, pre-order search: each child's Name is checked before its descendants are
        /// searched. If the first name match is not of type T, the method returns null without
        /// searching further.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if ((child.GetValue(NameProperty) as string) == name)
                {
                    return child as T;
                }

                T descendant = FindVisualChildByName<T>(child, name);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }


        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only descriptors with a Category reach the picker, which uses Category to group its
            // entries.
            var picker = new BehaviorPicker(Model.AvailableBehaviors.Where(i => i.Category != null).ToList());
            picker.ShowDialogWindow(this,() =>
            {
                // Result stays null when the dialog closes without a double-click. Tag carries the
                // BehaviorDescriptor that the picker attached to the entry.
                if (picker.Result != null)
                {
                    if (picker.Result.Tag is BehaviorDescriptor behaviorDescriptor)
                    {
                        Model.SelectedBehavior = behaviorDescriptor;
                    }
                }
            });
        }
    }
}
