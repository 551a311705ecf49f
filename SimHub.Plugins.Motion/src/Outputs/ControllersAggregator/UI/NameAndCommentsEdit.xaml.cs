using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.ControllersAggregator.UI
{
    /// <summary> UI control for editing the name, and comments of aggregator controller. </summary>
    public partial class NameAndCommentsEdit
    {
        /// <summary> Dependency property for the controller's name. </summary>
        public static readonly DependencyProperty ControllerNameProperty =
            DependencyProperty.Register(nameof(ControllerName), typeof(string), typeof(NameAndCommentsEdit));

        /// <summary> Dependency property for the item comments. </summary>
        public static readonly DependencyProperty CommentsProperty =
            DependencyProperty.Register(nameof(Comments), typeof(string), typeof(NameAndCommentsEdit));

        /// <summary> Instantiate the dialog window. </summary>
        public NameAndCommentsEdit()
        {
            InitializeComponent();
            // Both OK and Cancel are shown so the caller can tell a confirmed edit from a
            // dismissed one.
            ShowOk = true;
            ShowCancel = true;
        }

        /// <summary> Name of the controller. </summary>
        public string ControllerName
        {
            // The text box binds with UpdateSourceTrigger=PropertyChanged, so this follows every
            // keystroke, not only loss of focus.
            get => (string)GetValue(ControllerNameProperty);
            set => SetValue(ControllerNameProperty, value);
        }

        /// <summary> Comments for an item. </summary>
        public string Comments
        {
            // The box accepts Return, so this may hold multi-line text.
            get => (string)GetValue(CommentsProperty);
            set => SetValue(CommentsProperty, value);
        }
    }
}
