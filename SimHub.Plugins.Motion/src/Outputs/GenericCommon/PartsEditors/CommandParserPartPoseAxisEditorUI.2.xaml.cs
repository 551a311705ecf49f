/*
 * Hosts the pose-axis editor in WPF. EditorModel is a dependency property so the XAML can bind to
 * the model that CommandParserPartPoseAxisEditorModel.EditControl assigns.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.Motion.Models;


namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;

/// <summary>
/// Interaction logic for CommandParserPartPoseAxisEditorUI.xaml
/// </summary>
public partial class CommandParserPartPoseAxisEditorUI : UserControl
{
    /// <summary>
    /// Registered without metadata, so EditorModel is null until a model is assigned.
    /// </summary>
    public static readonly DependencyProperty EditorModelProperty =
        DependencyProperty.Register(nameof(EditorModel), typeof(CommandParserPartPoseAxisEditorModel), typeof(CommandParserPartPoseAxisEditorUI));

    public CommandParserPartPoseAxisEditorUI()
    {
        InitializeComponent();
    }

    public CommandParserPartPoseAxisEditorModel EditorModel
    {
        get { return (CommandParserPartPoseAxisEditorModel)GetValue(EditorModelProperty); }
        set { SetValue(EditorModelProperty, value); }
    }
}
