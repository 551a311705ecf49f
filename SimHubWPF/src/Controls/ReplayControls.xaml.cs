/*
 * Window that drives replay playback for whichever ReplayStatus is set as its DataContext. The
 * constructor sets up window placement persistence, a slider drag workaround and a 10 ms timer
 * that refreshes the status's UI data. Button handlers toggle pause and preview mode, and add,
 * load or delete bookmarks built from the status's current range. The comment editor creates
 * metadata only when needed. On closing, bookmarks are saved and the main window's model is
 * switched back to live mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SimHub.Plugins;
using SimHub.Plugins.UI;

using GameReaderCommon.Replays;
using TaltaZa.WPF;
using TaltaZa.WPF.MaximizerFix;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using WelraLix;
using System.Windows.Forms;
using GameReaderCommon;
using TaltaZa.WPF.WindowPlacementStore;


namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for ReplayControls.xaml
    /// </summary>
    public partial class ReplayControls : SHMetroWindow
    {
        public ReplayControls()
        {
            InitializeComponent();
            fakeMaximizer = new FakeMaximizer(this);
            WindowPlacementPersister window = new JsonPlacementPersister();
            window.Attach(this);


            // While a press that began on the slider is still held, each mouse move raises a
            // synthetic MouseLeftButtonDown on the track's Thumb. The Thumb then receives a press
            // under the pointer even when the original click landed elsewhere on the track.
            slider.MouseMove += (sender, args) =>
            {
                if (args.LeftButton == MouseButtonState.Pressed && clickedInSlider)
                {
                    (slider.Template.FindName("PART_Track", slider) as Track).Thumb.RaiseEvent(new MouseButtonEventArgs(args.MouseDevice, args.Timestamp, MouseButton.Left)
                    {
                        RoutedEvent = UIElement.MouseLeftButtonDownEvent,
                        Source = args.Source
                    }
                    );
                }
            };
            // Passing true registers the handler for already-handled events as well, so the flag
            // is set even when the slider itself consumes the press.
            slider.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler((sender, args) =>
            {
                clickedInSlider = true;
            }), true);

            slider.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new RoutedEventHandler((sender, args) =>
            {
                clickedInSlider = false;
            }), true);
            SizeChanged += ReplayManager_SizeChanged;
            Closing += ReplayControls_Closing;

            // Ticks every 10 ms at Render priority. Because the call is null-conditional, ticks do
            // nothing while the DataContext is not a ReplayStatus.
            Updatetimer = new DispatcherTimer(DispatcherPriority.Render);
            Updatetimer.Interval = TimeSpan.FromMilliseconds(10);
            Updatetimer.Tick += new System.EventHandler(Updatetimer_Tick);
            Updatetimer.Start();
        }

        private void Updatetimer_Tick(object sender, System.EventArgs e)
        {
            ReplayStatus status = DataContext as ReplayStatus;
            status?.UpdateUIData();
        }


        /// <summary>
        /// Runs on each close request. ReplayClosed becomes true here and is never reset by this
        /// class.
        /// </summary>
        private void ReplayControls_Closing(object sender, CancelEventArgs e)
        {
            ReplayStatus status = DataContext as ReplayStatus;
            status.SaveBookmarks();
            ReplayClosed = true;
            (System.Windows.Application.Current.MainWindow as SimHubWPF.MainWindow).Model.ReplayMode = ReplayModes.Live;
        }


        /// <summary>
        /// True from a left press on the slider until the matching release; it gates the synthetic
        /// Thumb press in the MouseMove handler.
        /// </summary>
        private bool clickedInSlider;
        private FakeMaximizer fakeMaximizer;

        public bool ReplayClosed { get; private set; }
        public DispatcherTimer Updatetimer { get; }

        private void ReplayManager_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ReplayStatus status = DataContext as ReplayStatus;
            status.IsPaused = !status.IsPaused;

        }

        /// <summary>
        /// A bookmark stores only the currently selected range, not the playback position.
        /// </summary>
        private void createBookmark_Click(object sender, RoutedEventArgs e)
        {
            ReplayStatus status = DataContext as ReplayStatus;
            BookMark bm = new BookMark() { RangeMin = status.RangeMin, RangeMax = status.RangeMax };
            (DataContext as ReplayStatus).Bookmarks.Add(bm);
        }

        
        /// <summary>
        /// Restores the range of the bookmark bound to the clicked element and moves the playback
        /// position to the start of that range.
        /// </summary>
        private void loadBookmark_Click(object sender, RoutedEventArgs e)
        {
            ReplayStatus model = DataContext as ReplayStatus;
            BookMark bm = (sender as FrameworkElement).GetDataContext<BookMark>();
            model.RangeMax = bm.RangeMax;
            model.RangeMin = bm.RangeMin;
            model.Position = bm.RangeMin;
        }

        private void deleteBookmark_Click(object sender, RoutedEventArgs e)
        {
            ReplayStatus model = DataContext as ReplayStatus;
            BookMark bm = (sender as FrameworkElement).GetDataContext<BookMark>();
            model.Bookmarks.Remove(bm);
        }

        private void switchPreview(object sender, RoutedEventArgs e)
        {
            ReplayStatus model = DataContext as ReplayStatus;
            model.ShowScreenShots = !model.ShowScreenShots;            
        }

        /// <summary>
        /// If no metadata exists yet, the dialog opens with null text. Only an OK result writes
        /// back, and it first creates a ReplayMetadata flagged IsEmpty when none exists. Cancelling
        /// leaves Metadata untouched, even when it is null.
        /// </summary>
        private async void EditComment_Click(object sender, RoutedEventArgs e)
        {
            ReplayStatus model = DataContext as ReplayStatus;

            var replayEditor = SHTextEditorDialog.Create("Replay comment", model.Metadata?.Description, showResetSettings: true);
            var result = await replayEditor.ShowDialogAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                model.Metadata = model.Metadata ?? new ReplayMetadata() { IsEmpty = true};
                model.Metadata.Description = replayEditor.Text;
            }
        }
    }
}
