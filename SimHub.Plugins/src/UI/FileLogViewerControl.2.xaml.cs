/*
 * Shows a log file as a virtualized list, building only as many rows as fit the list height; a
 * separate vertical scroll bar's value chooses the first line index to show. A model created from
 * FilePath raises LinesChanged and LinesDiscarded. Change notifications are throttled to at most
 * one redraw per 200 ms using a one-shot timer, then passed to the UI thread. There the scroll bar
 * range is recomputed before the visible rows are refilled. The selection is kept as a pair of
 * absolute line indices, separate from the list box's own selection, and is applied again to each
 * row on every refill. Keyboard moves and Ctrl+C work from these indices.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GameReaderCommon;
using TaltaZa.Extensions;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for FileLogViewerControl.xaml
    /// </summary>
    public partial class FileLogViewerControl : UserControl, IDisposable
    {
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.Register(
            "AutoScroll", typeof(bool), typeof(FileLogViewerControl), new PropertyMetadata(true));

        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(
            "FilePath", typeof(string), typeof(FileLogViewerControl),
            new PropertyMetadata(null, OnFilePathChanged));

        private bool _linesChangedPending = false;
        /// <summary>
        /// Anchor and moving end of the selection, as absolute line indices into the model. Either
        /// one may be the larger, so readers take the min and max. Both null means nothing is
        /// selected.
        /// </summary>
        private int? _selectionStart = null;
        private int? _selectionEnd = null;

        /// <summary>
        /// Assumed height of every row, used to turn the list box's ActualHeight into a row count.
        /// </summary>
        private const double FixedLineHeight = 18;

        /// <summary>
        /// Rows shown at once. It is also the scroll bar viewport and the PageUp/PageDown step. It
        /// stays 50 until the first SizeChanged recomputes it.
        /// </summary>
        private int VisibleLinesCount = 50;
        private ILogFileModel _model;

        /// <summary>
        /// Lines from the bottom within which the view counts as following the tail.
        /// VerticalScrollBar_ValueChanged turns AutoScroll on when Maximum - Value &lt;= 2.
        /// </summary>
        private const double AutoScrollThreshold = 2;

        private readonly TimeSpan _debounceDelay = TimeSpan.FromMilliseconds(200);
        private Timer _throttleTimer;

        /// <summary>
        /// Minimum gap between redraws caused by LinesChanged, measured from _lastUpdateTime.
        /// </summary>
        private readonly TimeSpan _throttleInterval = TimeSpan.FromMilliseconds(200);
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Set when a change arrives inside the throttle window, so the timer callback knows a
        /// redraw is still owed.
        /// </summary>
        private bool _updatePending = false;

        private int _firstVisibleIndex = 0;
        /// <summary>
        /// Rows bound to the list box. Entries are replaced only when their index or selection
        /// state differs, so unchanged rows keep their instances.
        /// </summary>
        private readonly ObservableCollection<ParsedLogLine> _visibleLines = new ObservableCollection<ParsedLogLine>();

        public FileLogViewerControl()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            SizeChanged += FileLogViewerControl_SizeChanged;

            // Each wheel notch moves the custom scroll bar by SmallChange (one line) whatever the
            // Delta size; a negative Delta scrolls down. Marking it handled stops the list box
            // from scrolling itself.
            LineListBox.PreviewMouseWheel += (s, e) =>
            {
                if (e.Delta < 0)
                {
                    VerticalScrollBar.Value = Math.Min(VerticalScrollBar.Maximum,
                                        VerticalScrollBar.Value + VerticalScrollBar.SmallChange);
                }
                else
                {
                    VerticalScrollBar.Value = Math.Max(VerticalScrollBar.Minimum,
                                        VerticalScrollBar.Value - VerticalScrollBar.SmallChange);
                }
                e.Handled = true;
            };

            LineListBox.ItemsSource = _visibleLines;
        }

        private void FileLogViewerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: ActualHeight 400 / 18 = 22.2, truncated to 22 rows. The value is kept at
            // least 1 so a collapsed list still asks for one row.
            int newLines = Math.Max(1, (int)(LineListBox.ActualHeight / FixedLineHeight));
            if (VisibleLinesCount != newLines)
            {
                VisibleLinesCount = newLines;
            }

            UpdateVisibleLines();
            UpdateScrollBar();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Set again here because OnUnloaded clears ItemsSource.
            LineListBox.ItemsSource = _visibleLines;

            // OnFilePathChanged loads only while the control is loaded. This covers a path set
            // before loading, and reloading after OnUnloaded disposed the model.
            if (!string.IsNullOrEmpty(FilePath) && _model == null)
            {
                LoadLogFile(FilePath);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DisposeModel();
            LineListBox.ItemsSource = null;
            VerticalScrollBar.Value = 0;
            VerticalScrollBar.Maximum = 0;
        }

        public bool AutoScroll
        {
            get => (bool)GetValue(AutoScrollProperty);
            set => SetValue(AutoScrollProperty, value);
        }

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        /// <summary>
        /// A null or empty new path leaves the current model in place. Changes made before the
        /// control is loaded are picked up in OnLoaded.
        /// </summary>
        private static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FileLogViewerControl control)
            {
                string newPath = e.NewValue as string;
                if (control.IsLoaded && !string.IsNullOrEmpty(newPath))
                {
                    control.LoadLogFile(newPath);
                }
            }
        }

        private void LoadLogFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            // The previous model is unsubscribed and disposed first, so its events no longer reach
            // this control.
            DisposeModel();

            _model = LogFileModelFactory.Create(path, 1000000);
            _model.LinesChanged += OnLinesChanged;
            _model.LinesDiscarded += OnLinesDiscarded;

            // The scroll bar range is set before the rows, because UpdateVisibleLines reads the
            // scroll bar Value as its first line index.
            UpdateScrollBar();
            UpdateVisibleLines();
        }

        private void DisposeModel()
        {
            if (_model != null)
            {
                _model.LinesChanged -= OnLinesChanged;
                _model.LinesDiscarded -= OnLinesDiscarded;
                _model.Dispose();
                _model = null;
            }
        }

        /// <summary>
        /// Leading-edge throttle: the first change after a quiet 200 ms redraws at once. Later
        /// changes set _updatePending and restart a one-shot timer for the rest of the window.
        /// Example: last redraw 50 ms ago gives a 150 ms timer.
        /// </summary>
        private void OnLinesChanged()
        {
            TimeSpan timeSinceLastUpdate = DateTime.UtcNow - _lastUpdateTime;
            if (timeSinceLastUpdate >= _throttleInterval)
            {
                PerformUpdate();
            }
            else
            {
                _updatePending = true;

                if (_throttleTimer == null)
                {
                    _throttleTimer = new Timer();
                    _throttleTimer.AutoReset = false;
                    _throttleTimer.Elapsed += ThrottleTimer_Elapsed;
                }

                _throttleTimer.Interval = (_throttleInterval - timeSinceLastUpdate).TotalMilliseconds;
                // Stop then Start restarts the countdown, so a burst of changes ends in one
                // pending redraw rather than several.
                _throttleTimer.Stop();
                _throttleTimer.Start();
            }
        }

        /// <summary>
        /// The model dropped count lines from the front, so both selection ends shift down by
        /// count, clamped at 0. Example: selection 10..15 with 12 discarded becomes 0..3.
        /// </summary>
        private void OnLinesDiscarded(int count)
        {
            if (_selectionStart.HasValue)
                _selectionStart = Math.Max(0, _selectionStart.Value - count);
            if (_selectionEnd.HasValue)
                _selectionEnd = Math.Max(0, _selectionEnd.Value - count);

            Dispatcher.Invoke(() =>
            {
                // If the view is not within the threshold of the bottom, the value moves up by
                // count so the same text stays on screen. At the tail the value is left alone, so
                // the view keeps following the newest lines.
                if (VerticalScrollBar.Value <= VerticalScrollBar.Maximum - AutoScrollThreshold)
                    VerticalScrollBar.Value = Math.Max(0, VerticalScrollBar.Value - count);

                // Indices now refer to different text, so existing rows are dropped and rebuilt.
                _visibleLines.Clear();
                UpdateScrollBar();
                UpdateVisibleLines();
            });
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so all control access below
        /// goes through Dispatcher.Invoke.
        /// </summary>
        private void ThrottleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_updatePending)
                return;

            _updatePending = false;
            _lastUpdateTime = DateTime.UtcNow;

            Dispatcher.Invoke(() =>
            {
                // The range is recomputed first, so jumping to Maximum for AutoScroll lands on the
                // new last page.
                UpdateScrollBar();

                if (AutoScroll)
                    VerticalScrollBar.Value = VerticalScrollBar.Maximum;

                UpdateVisibleLines();
            });
        }

        private void PerformUpdate()
        {
            _lastUpdateTime = DateTime.UtcNow;

            Dispatcher.Invoke(() =>
            {
                UpdateScrollBar();

                if (AutoScroll)
                    VerticalScrollBar.Value = VerticalScrollBar.Maximum;

                UpdateVisibleLines();
            });
        }

        private void UpdateScrollBar()
        {
            if (_model == null)
                return;

            VerticalScrollBar.Minimum = 0;
            // Example: 1000 lines with 22 visible gives Maximum 978, so the last page fills the
            // view.
            VerticalScrollBar.Maximum = Math.Max(0, (_model?.LineCount ?? 0) - VisibleLinesCount);
            VerticalScrollBar.ViewportSize = VisibleLinesCount;
            VerticalScrollBar.SmallChange = 1;
            VerticalScrollBar.LargeChange = VisibleLinesCount;
        }

        private void UpdateVisibleLines()
        {
            if (_model == null)
                return;

            // The scroll bar value, truncated, is the model index of the top row.
            int firstVisibleIndex = (int)VerticalScrollBar.Value;

            // Example: Value 100, 22 visible, 1000 lines gives lastIndex 122 and 22 rows
            // (100..121). With an empty model numNeededLines is negative, so every row is removed
            // and the fill loop does not run.
            int lastIndex = Math.Min(firstVisibleIndex + VisibleLinesCount, _model.LineCount - 1);
            int numNeededLines = lastIndex - firstVisibleIndex;

            // The collection is grown or shrunk to the exact row count; the loop below then fills
            // each slot.
            while (_visibleLines.Count < numNeededLines)
                _visibleLines.Add(new ParsedLogLine());

            while (_visibleLines.Count > numNeededLines)
                _visibleLines.RemoveAt(_visibleLines.Count - 1);

            for (int i = 0; i < numNeededLines; i++)
            {
                int lineIndex = firstVisibleIndex + i;
                string text = _model.ReadLine(lineIndex);

                ParsedLogLine parsedLine = ParsedLogLine.Parse(lineIndex, text);

                if (_selectionStart.HasValue && _selectionEnd.HasValue)
                {
                    int min = Math.Min(_selectionStart.Value, _selectionEnd.Value);
                    int max = Math.Max(_selectionStart.Value, _selectionEnd.Value);
                    parsedLine.IsSelected = (lineIndex >= min && lineIndex <= max);
                }
                else
                {
                    parsedLine.IsSelected = false;
                }

                ParsedLogLine existing = _visibleLines[i];
                if (existing.LineIndex != parsedLine.LineIndex || existing.IsSelected != parsedLine.IsSelected)
                {
                    _visibleLines[i] = parsedLine;
                }
            }

            // SelectionChanged is detached while the list box selection is synced to the first
            // highlighted visible row (or none). Otherwise this programmatic change would re-enter
            // LineListBox_SelectionChanged and collapse the range to one line.
            LineListBox.SelectionChanged -= LineListBox_SelectionChanged;
            LineListBox.SelectedItem = _visibleLines.FirstOrDefault(x => x.IsSelected);
            LineListBox.SelectionChanged += LineListBox_SelectionChanged;
        }

        /// <summary>
        /// Every scroll refreshes the rows and sets AutoScroll from the position. Example: with
        /// Maximum 978, Value 977 turns it on and Value 970 turns it off.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateVisibleLines();

            if (VerticalScrollBar.Maximum - VerticalScrollBar.Value > AutoScrollThreshold)
            {
                AutoScroll = false;
            }
            else
            {
                AutoScroll = true;
            }
        }

        public void Dispose()
        {
            DisposeModel();

            if (_throttleTimer != null)
            {
                _throttleTimer.Elapsed -= ThrottleTimer_Elapsed;
                _throttleTimer.Dispose();
                _throttleTimer = null;
            }
        }

        /// <summary>
        /// Keys move the selection's moving end, or start from the top visible line when there is
        /// none. Shift extends from the anchor; without Shift the selection collapses to the new
        /// line.
        /// </summary>
        private void LineListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_model == null || _model.LineCount == 0) return;

            int count = _model.LineCount;
            int currentIndex = _selectionEnd ?? (int)VerticalScrollBar.Value;
            int newIndex = currentIndex;
            bool shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

            switch (e.Key)
            {
                case Key.Down:
                    if (currentIndex < count - 1) newIndex++;
                    break;
                case Key.Up:
                    if (currentIndex > 0) newIndex--;
                    break;
                case Key.PageDown:
                    // PageDown and PageUp move by one screen of rows, clamped to 0..count-1.
                    newIndex = Math.Min(currentIndex + VisibleLinesCount, count - 1);
                    break;
                case Key.PageUp:
                    newIndex = Math.Max(currentIndex - VisibleLinesCount, 0);
                    break;
                case Key.Home:
                    newIndex = 0;
                    break;
                case Key.End:
                    newIndex = count - 1;
                    break;
                // Copies the selected lines in ascending order, joined with Environment.NewLine.
                // They are read from the model, so lines scrolled out of view are included. It
                // returns before the selection code, leaving the selection unchanged. With no
                // selection nothing is copied, but the key is still marked handled.
                case Key.C when Keyboard.Modifiers.HasFlag(ModifierKeys.Control):
                    if (_selectionStart.HasValue && _selectionEnd.HasValue)
                    {
                        int min = Math.Min(_selectionStart.Value, _selectionEnd.Value);
                        int max = Math.Max(_selectionStart.Value, _selectionEnd.Value);

                        var lines = Enumerable.Range(min, max - min + 1)
                            .Select(i => _model.ReadLine(i));
                        Clipboard.SetText(string.Join(Environment.NewLine, lines));
                    }
                    e.Handled = true;
                    return;
                // Other keys are left unhandled and do not touch the selection.
                default:
                    return;
            }

            e.Handled = true;

            if (shift)
            {
                if (!_selectionStart.HasValue)
                    _selectionStart = currentIndex;

                _selectionEnd = newIndex;
            }
            else
            {
                _selectionStart = _selectionEnd = newIndex;
            }

            ScrollToMakeSelectionVisible();
        }

        /// <summary>
        /// If the whole selected range fits in the view, only the rows are redrawn. Otherwise the
        /// scroll moves so an edge comes into view: the min goes to the top if it is above the
        /// view, else the max goes to the bottom row. Example: view 100..121 and max 130 gives
        /// Value 109.
        /// </summary>
        private void ScrollToMakeSelectionVisible()
        {
            if (!_selectionStart.HasValue || !_selectionEnd.HasValue)
                return;

            int min = Math.Min(_selectionStart.Value, _selectionEnd.Value);
            int max = Math.Max(_selectionStart.Value, _selectionEnd.Value);

            int firstVisible = (int)VerticalScrollBar.Value;
            int lastVisible = firstVisible + VisibleLinesCount - 1;

            if (min >= firstVisible && max <= lastVisible)
            {
                UpdateVisibleLines();
                return;
            }

            if (min < firstVisible)
                ScrollToIndex(min);
            else if (max > lastVisible)
                ScrollToIndex(max - VisibleLinesCount + 1);
        }

        private void ScrollToIndex(int index)
        {
            // The scroll bar coerces values outside Minimum..Maximum, and the value change fires
            // VerticalScrollBar_ValueChanged, which redraws.
            VerticalScrollBar.Value = index;
        }

        /// <summary>
        /// Runs only for user selection changes, since UpdateVisibleLines detaches this handler
        /// while it sets SelectedItem. Shift with an existing anchor extends the range; otherwise
        /// the clicked line becomes a one-line selection.
        /// </summary>
        private void LineListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LineListBox.SelectedItem is ParsedLogLine selectedLine)
            {
                int selectedIndex = selectedLine.LineIndex;

                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _selectionStart.HasValue)
                {
                    _selectionEnd = selectedIndex;
                }
                else
                {
                    _selectionStart = selectedIndex;
                    _selectionEnd = selectedIndex;
                }

                ScrollToMakeSelectionVisible();
                UpdateVisibleLines();
            }
        }

        private void AutoScroll_Checked(object sender, RoutedEventArgs e)
        {
            if (VerticalScrollBar != null)
            {
                // Jumping to Maximum shows the newest lines.
                VerticalScrollBar.Value = VerticalScrollBar.Maximum;
                AutoScroll = true;
            }
        }

        private void AutoScroll_UnChecked(object sender, RoutedEventArgs e)
        {
            AutoScroll = false;
        }
    }
}
