using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon;

using System;

public partial class GenericCommandEditor : UserControl
{


    /// <summary>
    /// Switches between the "Show parsed command" link and the parsed parts list. Starts collapsed.
    /// </summary>
    public bool ExpandParsed
    {
        get => (bool)GetValue(ExpandParsedProperty);
        set => SetValue(ExpandParsedProperty, value);
    }

    // Using a DependencyProperty as the backing store for ExpandeParsed.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ExpandParsedProperty = DependencyProperty
                                                                    .Register(nameof(ExpandParsed), typeof(bool), typeof(GenericCommandEditor),
                                                                              new PropertyMetadata(false));
    public GenericCommandEditor()
    {
        this.InitializeComponent();
    }
    
    #region command configuration

    /// <summary>
    /// Defaults to true. The wait section binds MustWaitForMessage, WaitForMessage and
    /// WaitForDelay, which only GenericCommandWithResponse has, so set this to false for a plain
    /// GenericCommand.
    /// </summary>
    public  bool ShowWaitForResponse
    {
        get => (bool)GetValue(ShowWaitForResponseProperty);
        set => SetValue(ShowWaitForResponseProperty, value);
    }

    // Using a DependencyProperty as the backing store for ShowWaitForResponse.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ShowWaitForResponseProperty = DependencyProperty
                                                                           .Register(nameof(ShowWaitForResponse), typeof(bool), typeof(GenericCommandEditor),
                                                                                     new PropertyMetadata(true));

    /// <summary>
    /// Caption shown before the CommandDelay box. Empty by default.
    /// </summary>
    public string DelayLabel
    {
        get => (string)GetValue(DelayLabelProperty);
        set => SetValue(DelayLabelProperty, value);
    }

    // Using a DependencyProperty as the backing store for DelayLabel.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty DelayLabelProperty = DependencyProperty
                                                                  .Register(nameof(DelayLabel), typeof(string), typeof(GenericCommandEditor),
                                                                            new PropertyMetadata(string.Empty));

    #endregion

    /// <summary>
    /// Shared by both text boxes: the first edits Command, the second edits WaitForMessage.
    /// </summary>
    public  GenericCommand GenericCommand
    {
        get => (GenericCommand)GetValue(GenericCommandProperty);
        set => SetValue(GenericCommandProperty, value);
    }

    // Using a DependencyProperty as the backing store for GenericCommand.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty GenericCommandProperty = DependencyProperty
                                                                      .Register(nameof(GenericCommand), typeof(GenericCommand), typeof(GenericCommandEditor),
                                                                                new PropertyMetadata(null));
    
    /// <summary>
    /// Only raises DeleteCommandClick after the user confirms with OK. The subscriber must remove
    /// the command itself, because this control does not.
    /// </summary>
    private async void DeleteCommand_click(object sender, RoutedEventArgs e)
    {
        if (await SHMessageBox.Show("Are you sure you want to delete this command ?", "Confirm delete",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            DeleteCommandClick?.Invoke(this, e);
    }
    
    /// <summary>
    /// Defaults to false, which hides the Delete button.
    /// </summary>
    public bool ShowDelete
    {
        get => (bool)GetValue(ShowDeleteProperty);
        set => SetValue(ShowDeleteProperty, value);
    }

    // Using a DependencyProperty as the backing store for ShowDelete.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ShowDeleteProperty = DependencyProperty.Register(nameof(ShowDelete), typeof(bool), typeof(GenericCommandEditor),
                                                                                               new PropertyMetadata(false));

    /// <summary>
    /// Passed the original click event arguments.
    /// </summary>
    public event RoutedEventHandler DeleteCommandClick;

    private void ToggleParser_Click(object sender, RoutedEventArgs e)
    {
        ExpandParsed = !ExpandParsed;
    }
}
