/*
 * A dialog for building a controller mapping around a MapperAssitantModel. OK is accepted only
 * when the model is valid, and the model is disposed whenever the dialog closes. Buttons inside
 * list item templates find their item through the clicked element's data context. Axis assignments
 * open an AxisPickerDialog and add the new mapping only when it returns OK. Clearing an item
 * removes it from its owning list and disposes it. Button roles are added through
 * ButtonPickerDialog, and duplicates are checked again after each add or clear. Two small user
 * controls expose a role model or an axis mapping model as a bindable property for the item
 * templates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistant
{
    /// <summary>
    ///     Interaction logic for MapperAssistantDialog.xaml
    /// </summary>
    public partial class MapperAssistantDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
           nameof(Model), typeof(MapperAssitantModel), typeof(MapperAssistantDialog), new PropertyMetadata(null));

        public MapperAssistantDialog()
        {
            InitializeComponent();
            ShowCancel = true;
            ShowOk = true;
        }
        /// <summary>
        /// Model should be set before the dialog is shown, because Title, Ok and the button
        /// handlers dereference it without a null check.
        /// </summary>
        public MapperAssistantDialog(MapperAssitantModel model) : this()
        {
            Model = model;
        }

        public override void Closed()
        {
            // The dialog owns the model, so it is disposed whether the user confirmed or
            // cancelled.
            Model?.Dispose();
            base.Closed();
        }

        public override string Title => Model.ControllerSourceMapping.ControllerDescription.ControllerName + " mapping";

        /// <summary>
        /// Convenience overload that builds a fresh assistant model from the controller mapping and
        /// the plugin settings.
        /// </summary>
        public MapperAssistantDialog(
            ControllerSourceMapping controllerSourceMapping,
            ControlMapperPluginSettings settings)
            : this(
                new MapperAssitantModel(controllerSourceMapping, settings)
                )
        {
        }

        public MapperAssitantModel Model
        {
            get => (MapperAssitantModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Returning false keeps the dialog open, so an invalid mapping cannot be confirmed.
        /// </summary>
        public override bool Ok()
        {
            return Model.IsValid();
        }

        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void AddFNButton_Click(object sender, RoutedEventArgs e)
        {
            Model.AddFnButton();
        }

        /// <summary>
        /// The new AxisMappingModel is created before the picker opens so the picker can subscribe
        /// through it. It is added to the list only on OK, and otherwise it is disposed so it does
        /// not linger.
        /// </summary>
        private async void AssignAxis_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element must sit inside a template whose data context is an
            // AxisMappingModelList, since the result is dereferenced without a check.
            var datacontext = (sender as FrameworkElement).GetDataContext<AxisMappingModelList>();
            var model = new AxisMappingModel(datacontext, datacontext.ControllerSourceMapping);
            var dialog = new AxisPickerDialog(model);
            var dr = await dialog.ShowDialogWindowAsync(this);
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                model.SourceAxis = dialog.SelectedAxis;
                model.Movement = dialog.Movement;
                datacontext.AddAxis(model);
            }
            else
            {
                model.Dispose();
            }
        }

        private void ClearAxis_Click(object sender, RoutedEventArgs e)
        {
            var datacontext = (sender as FrameworkElement).GetDataContext<AxisMappingModel>();
            // The item is detached from its owner's list before disposal, so the list never holds
            // a disposed mapping.
            datacontext.Owner.Mappings.Remove(datacontext);
            datacontext.Dispose();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            var datacontext = (sender as FrameworkElement).GetDataContext<MapperAssitantRoleModel>();
            datacontext.RoleModelList.Mappings.Remove(datacontext);
            datacontext.Dispose();
            // Removing a role can resolve a conflict, so duplicates are checked again after the
            // list changes.
            Model.CheckForDuplicates();
        }

        /// <summary>
        /// The AutoNext setting is handed to the picker and read back afterwards, so a change the
        /// user makes inside the picker carries over to the next time it opens. Duplicates are
        /// checked again whatever the dialog result was.
        /// </summary>
        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var datacontext = (sender as FrameworkElement).GetDataContext<RoleModelList>();

            var dialog = new ButtonPickerDialog(Model, datacontext);
            dialog.AutoNextRole = Model.AutoNext;
            await dialog.ShowDialogWindowAsync(this);
            Model.AutoNext = dialog.AutoNextRole;
            Model.CheckForDuplicates();
        }
    }


    public partial class MapperAssistantDialogButtonMappingItem : UserControl
    {
        /// <summary>
        /// Bindable role model for a button mapping row in the assistant's templates.
        /// </summary>
        public static readonly DependencyProperty MapperAssitantRoleModelProperty = DependencyProperty.Register(
           nameof(MapperAssitantRoleModel), typeof( MapperAssitantRoleModel), typeof(MapperAssistantDialogButtonMappingItem), new PropertyMetadata(null));

        public MapperAssistantDialogButtonMappingItem()
        {
            InitializeComponent();
        }

        public  MapperAssitantRoleModel MapperAssitantRoleModel
        {
            get => ( MapperAssitantRoleModel)GetValue(MapperAssitantRoleModelProperty);
            set => SetValue(MapperAssitantRoleModelProperty, value);
        }
    }

    public partial class MapperAssistantDialogAxisMappingItem : UserControl
    {
        /// <summary>
        /// Bindable axis mapping for an axis row in the assistant's templates.
        /// </summary>
        public static readonly DependencyProperty AxisMappingModelProperty = DependencyProperty.Register(
           nameof(AxisMappingModel), typeof(AxisMappingModel), typeof(MapperAssistantDialogAxisMappingItem), new PropertyMetadata(null));

        public MapperAssistantDialogAxisMappingItem()
        {
            InitializeComponent();
        }

        public AxisMappingModel AxisMappingModel
        {
            get => (AxisMappingModel)GetValue(AxisMappingModelProperty);
            set => SetValue(AxisMappingModelProperty, value);
        }
    }
}
