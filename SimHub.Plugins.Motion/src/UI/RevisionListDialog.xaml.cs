/*
 * Shows the saved revisions of a motion effects profile in a dialog that has only a Cancel button,
 * and lists how the chosen revision differs from the profile's current state. Selecting a revision
 * sets SelectedRevision, whose callback computes the diff. Buttons on each revision row either
 * delete that revision from the profile or restore it and close the dialog. Profile must be
 * assigned before a revision is selected or a button is used.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.UI;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Lógica de interacción para RevisionListDialog.xaml
    /// </summary>
    public partial class RevisionListDialog : SHDialogContentBase
    {
        /// <summary>
        /// The change callback recomputes CurrentDiff when a different revision is selected,
        /// because WPF does not call it when the same value is set again.
        /// </summary>
        public static readonly DependencyProperty SelectedRevisionProperty = DependencyProperty.Register(
                nameof(SelectedRevision),
                typeof(ProfileRevision),
                typeof(RevisionListDialog),
                new PropertyMetadata(null, (d, e) => (d as RevisionListDialog).SelectedRevisionChanged()));

        /// <summary>
        /// Holds only the entries marked Changed, so the view shows differences rather than every
        /// setting.
        /// </summary>
        public static readonly DependencyProperty CurrentDiffProperty = DependencyProperty.Register(
              nameof(CurrentDiff),
              typeof(System.Collections.Generic.List<RevisionChanges>),
              typeof(RevisionListDialog),
              new PropertyMetadata(null));

        public static readonly DependencyProperty ProfileProperty = DependencyProperty.Register(
              nameof(Profile),
              typeof(MotionEffectsProfile),
              typeof(RevisionListDialog),
              new PropertyMetadata(null));
        public RevisionListDialog()
        {
            InitializeComponent();
            Title = "Profile revisions";
            ShowCancel = true;
            ShowOk = false;
        }
        // SelectedRevision Property  
        public ProfileRevision SelectedRevision
        {
            get => (ProfileRevision)GetValue(SelectedRevisionProperty);
            set => SetValue(SelectedRevisionProperty, value);
        }

        // CurrentDiff Property  
        public System.Collections.Generic.List<RevisionChanges> CurrentDiff
        {
            get => (System.Collections.Generic.List<RevisionChanges>)GetValue(CurrentDiffProperty);
            set => SetValue(CurrentDiffProperty, value);
        }

        // Profile Property  
        public MotionEffectsProfile Profile
        {
            get => (MotionEffectsProfile)GetValue(ProfileProperty);
            set => SetValue(ProfileProperty, value);
        }

        private void SelectedRevisionChanged()
        {
            if (SelectedRevision != null)
            {
                // Builds a revision from the live profile and compares it, together with the
                // profile's settings, against the selected revision. Clearing the selection leaves
                // the last diff in place.
                CurrentDiff = Profile.ToProfileRevision().Compare(Profile.Settings, SelectedRevision).Where(i => i.Changed).ToList();
            }
        }


        private void DeleteRevision_Click(object sender, RoutedEventArgs e)
        {
            // Each button sits in a revision row, so its data context is the revision it acts on.
            var data = (sender as FrameworkElement).GetDataContext<ProfileRevision>();
            if (MessageBox.Show("Do you want to delete this revision?", "Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Removes the revision from the profile's own list directly.
                Profile.ReversedRevisions.Remove(data);
            }
        }

        private void RestoreRevision_Click(object sender, RoutedEventArgs e)
        {
            var data = (sender as FrameworkElement).GetDataContext<ProfileRevision>();
            if (MessageBox.Show("Are you sure you want to restore this revision?\r\n" +
                "This will restore all profile settings and gains as you saved them.",
                "Restore revision",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Loads the revision into the profile and then closes the dialog. Choosing Cancel
                // leaves the profile unchanged.
                Profile.LoadRevision(data);
                Close();
            }
        }
    }
}
