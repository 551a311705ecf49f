/*
 * Code-behind for the profile list control: each button click forwards to the IProfileHandler
 * found on the DataContext's settings object, passing this control as the source so the handler
 * can read the same DataContext and anchor its dialogs to it. Two dependency properties let a host
 * inject extra action buttons and right-side content, and the right-side content is also added to
 * this control's logical tree. ProfileGame is a small record of a game code, its game manager and
 * a label, with the game icon derived from the manager.
 */
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Interaction logic for ProfileList.xaml
    /// </summary>
    public partial class ProfileList : UserControl
    {
        public ProfileList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolved on every click, so it follows DataContext changes; the DataContext must be an
        /// IProfileSettings for any button to work.
        /// </summary>
        IProfileHandler ProfileHandler => (DataContext as IProfileSettings).ProfileHandler;

        protected virtual void LoadProfile_Click(object sender, RoutedEventArgs e) => this.ProfileHandler.LoadProfile_Click(this, sender, e);


        /// <summary>
        /// The edit, clone and new handlers return tasks that these click methods do not await.
        /// </summary>
        protected virtual void EditProfile_Click(object sender, RoutedEventArgs e) => this.ProfileHandler.EditProfile_Click(this, sender, e);


        public object AdditionalActionButtons
        {
            get => GetValue(AdditionalActionButtonsProperty);
            set => SetValue(AdditionalActionButtonsProperty, value);
        }

        public object RightContent
        {
            get { return GetValue(RightContentProperty); }
            set { SetValue(RightContentProperty, value); }
        }

        public static readonly DependencyProperty AdditionalActionButtonsProperty = DependencyProperty.Register("AdditionalActionButtons", typeof(object), typeof(ProfileList), new UIPropertyMetadata(null));

        public static readonly DependencyProperty RightContentProperty = DependencyProperty.Register("RightContent", typeof(object), typeof(ProfileList), new UIPropertyMetadata(null, OnRightCornerChanged));

        private void CloneProfile_Click(object sender, RoutedEventArgs e) => ProfileHandler.CloneProfile_Click(this, sender, e);


        /// <summary>
        /// Static change callback required by the registration; it routes to the overridable
        /// instance method.
        /// </summary>
        private static void OnRightCornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ProfileList)d).OnRightCornerChanged(e.OldValue, e.NewValue);


        /// <summary>
        /// The old content is removed from the logical tree before the new one is added, since a
        /// logical child can have only one logical parent.
        /// </summary>
        protected virtual void OnRightCornerChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
            {
                RemoveLogicalChild(oldContent);
            }
            if (newContent != null)
            {
                AddLogicalChild(newContent);
            }
        }

        private void NewProfile_Click(object sender, RoutedEventArgs e) => ProfileHandler.NewProfile_Click(this, sender, e);
    }

    public class ProfileGame
    {
        public string GameCode { get; internal set; }
        public SupportedGameManager SupportedGameManager { get; internal set; }
        public string Label { get; internal set; }

        /// <summary>
        /// Computed on each read from SupportedGameManager.
        /// </summary>
        public ImageSource GameIcon => SupportedGameManagerExtensions.GameIcon(SupportedGameManager);
    }
}
