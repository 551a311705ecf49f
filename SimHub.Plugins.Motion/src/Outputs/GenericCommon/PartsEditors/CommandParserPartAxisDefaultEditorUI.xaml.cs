/*
 * WPF control for editing an axis default part. The model's EditControl creates it and sets
 * EditorModel to that model, which is held in a dependency property so it can be bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public partial class CommandParserPartAxisDefaultEditorUI : UserControl
    {
        public CommandParserPartAxisDefaultEditorUI()
        {
            this.InitializeComponent();
        }

        public CommandParserPartAxisDefaultEditorModel EditorModel
        {
            get => (CommandParserPartAxisDefaultEditorModel)this.GetValue(EditorModelProperty);
            set => this.SetValue(EditorModelProperty, value);
        }

        /// <summary>
        /// Registered with the literal name "EditorModel", which must match the property name for
        /// WPF bindings to resolve; the default is null.
        /// </summary>
        public static readonly DependencyProperty EditorModelProperty = DependencyProperty.Register(
            "EditorModel", typeof(CommandParserPartAxisDefaultEditorModel),
            typeof(CommandParserPartAxisDefaultEditorUI), new PropertyMetadata(default(CommandParserPartAxisDefaultEditorModel)));
    }
}
