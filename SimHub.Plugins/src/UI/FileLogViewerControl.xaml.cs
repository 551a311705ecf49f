/*
 * Shows a large log file through a fixed window of rows, so only the lines that fit on screen are
 * ever turned into list items. An ILogFileModel from LogFileModelFactory supplies the line count
 * and the text by index. A separate VerticalScrollBar's Value is the index of the top row, and
 * every refresh rebuilds _visibleLines from that value. Model events come in through
 * OnLinesChanged (throttled to one UI refresh per 200 ms) and OnLinesDiscarded, and both marshal
 * onto the dispatcher. The selection is kept as two absolute line indices, which keyboard, mouse,
 * ListBox and copy handlers all read and write.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SimHub.Plugins.UI
{
    public partial class FileLogViewerControl : UserControl, IDisposable
    {
        // Fixed line height, matching the item container height
        private const double FixedLineHeight = 18.0;

        // UI state
        private int VisibleLinesCount = 50;
        /// <summary>
        /// When true, each model-driven refresh moves the bar to Maximum so the newest lines stay
        /// in view. VerticalScrollBar_ValueChanged turns it on or off depending on how close the
        /// view is to the bottom.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.Register(nameof(AutoScroll), typeof(bool), typeof(FileLogViewerControl), new PropertyMetadata(true)); // Default to true

        public bool AutoScroll
        {
            get => (bool)GetValue(AutoScrollProperty);
            set => SetValue(AutoScrollProperty, value);
        }

        /// <summary>
        /// A new path is loaded right away only once the control is loaded. A path set before that
        /// is opened by OnLoaded.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(FileLogViewerControl), new PropertyMetadata(null, OnFilePathChanged));

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        // Lines currently shown
        private readonly ObservableCollection<ParsedLogLine> _visibleLines = new ObservableCollection<ParsedLogLine>();

        // Core model
        private bool _linesChangedPending = false;

        /// <summary>
        /// Source of every row's text and of the total line count. Rows are read from it by index
        /// on demand.
        /// </summary>
        private System.IO.Ports.ILogFileModel _model;

        /// <summary>
        /// Measured in lines. Example: with Maximum 950, a Value of 948 is 2 away and counts as at
        /// the bottom, while 947 is 3 away and does not.
        /// </summary>
        private const double AutoScrollThreshold = 2.0;
        /// <summary>
        /// Created lazily by OnLinesChanged. Its Elapsed runs on a thread-pool thread, which is why
        /// the handler goes through Dispatcher.Invoke.
        /// </summary>
        private System.Timers.Timer _throttleTimer;
        private readonly TimeSpan _debounceDelay = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Minimum spacing between refreshes caused by model changes.
        /// </summary>
        private readonly TimeSpan _throttleInterval = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// MinValue makes the first change after loading refresh at once.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Set when a change arrives inside the throttle window. The timer handler refreshes only
        /// while this is set.
        /// </summary>
        private bool _updatePending = false;
        private int _firstVisibleIndex;
        /// <summary>
        /// _selectionStart is the anchor and _selectionEnd the moving end, both absolute model line
        /// indices. They can be in either order, so every reader takes Min and Max. Null means no
        /// selection.
        /// </summary>
        private int? _selectionStart;
        private int? _selectionEnd;

        /// <summary>
        /// Rows that fit are floor(height / 18), never fewer than 1. For example, a 400 px list
        /// gives 22 rows. The row set and the scroll range are then recomputed for the new count.
        /// </summary>
        private void FileLogViewerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Calculate how many lines fit based on LineListBox height and FixedLineHeight
            int newVisibleCount = Math.Max(1, (int)(LineListBox.ActualHeight / FixedLineHeight));
            if (VisibleLinesCount != newVisibleCount)
            {
                VisibleLinesCount = newVisibleCount;
            }
            UpdateVisibleLines();
            UpdateScrollBar();
        }

        public FileLogViewerControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += FileLogViewerControl_SizeChanged;

            // Custom PreviewMouseWheel handler for line-by-line scrolling
            this.LineListBox.PreviewMouseWheel += (s, e) =>
            {
                // Each wheel notch moves exactly one SmallChange (one line, set in
                // UpdateScrollBar), whatever the size of Delta, clamped to the bar's range. The
                // text follows because UpdateVisibleLines reads the bar's Value.
                if (e.Delta < 0)
                    VerticalScrollBar.Value = Math.Min(VerticalScrollBar.Maximum, VerticalScrollBar.Value + VerticalScrollBar.SmallChange);
                else
                    VerticalScrollBar.Value = Math.Max(VerticalScrollBar.Minimum, VerticalScrollBar.Value - VerticalScrollBar.SmallChange);
                e.Handled = true; // Prevent default ListBox scroll
            };

            // The list stays bound to this one collection, and rows are replaced inside it instead
            // of rebinding.
            LineListBox.ItemsSource = _visibleLines;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Bound again here because OnUnloaded clears ItemsSource.
            LineListBox.ItemsSource = _visibleLines;
            // An unload disposes the model and sets it to null, so coming back into the tree
            // reopens the file.
            if (!string.IsNullOrEmpty(FilePath) && _model == null)
            {
                LoadLogFile(FilePath);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases the model and its event handlers, and resets the bar so a later load starts
            // at the top.
            DisposeModel();
            LineListBox.ItemsSource = null;
            VerticalScrollBar.Value = 0;
            VerticalScrollBar.Maximum = 0;
        }

        /// <summary>
        /// A null or empty path leaves the current model and rows as they are.
        /// </summary>
        private static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as FileLogViewerControl;
            if (viewer != null)
            {
                var path = e.NewValue as string;
                if (viewer.IsLoaded && !string.IsNullOrEmpty(path))
                {
                    viewer.LoadLogFile(path);
                }
            }
        }

        private void LoadLogFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            // The old model is unsubscribed and disposed first, so its events can no longer reach
            // this control.
            DisposeModel();
            _model = System.IO.Ports.LogFileModelFactory.Create(path, 1000000);
            _model.LinesChanged += OnLinesChanged;
            _model.LinesDiscarded += OnLinesDiscarded;
            // The range is set before rows are read, so Value is checked against the new line
            // count.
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
        /// Refreshes at once if 200 ms have passed since the last refresh. Otherwise it marks a
        /// refresh as pending and arms the one-shot timer for the time that remains.
        /// </summary>
        private void OnLinesChanged()
        {
            var now = DateTime.UtcNow;
            var elapsed = now - _lastUpdateTime;

            if (elapsed >= _throttleInterval)
            {
                PerformUpdate();
            }
            else
            {
                _updatePending = true;

                if (_throttleTimer == null)
                {
                    _throttleTimer = new System.Timers.Timer();
                    _throttleTimer.AutoReset = false;
                    _throttleTimer.Elapsed += ThrottleTimer_Elapsed;
                }

                // Always positive, because this branch runs only when elapsed is under the
                // interval. Example: a change 50 ms after the last refresh arms 150 ms, and
                // another at 120 ms re-arms 80 ms, so both fire together at the 200 ms mark.
                _throttleTimer.Interval = (_throttleInterval - elapsed).TotalMilliseconds;
                // Stop then Start restarts the countdown with the newly computed interval.
                _throttleTimer.Stop();
                _throttleTimer.Start();
            }
        }

        /// <summary>
        /// Discarding count lines moves every later line down by count, so the stored selection is
        /// shifted the same way. Example: a selection of 120..130 with count 100 becomes 20..30,
        /// and indices inside the discarded block clamp to 0.
        /// </summary>
        private void OnLinesDiscarded(int count)
        {
            // Adjust selection indices
            if (_selectionStart.HasValue)
                _selectionStart = Math.Max(0, _selectionStart.Value - count);
            if (_selectionEnd.HasValue)
                _selectionEnd = Math.Max(0, _selectionEnd.Value - count);

            // Keep the scroll position on the same lines when not at the bottom
            Dispatcher.Invoke(new Action(() =>
            {
                // Away from the bottom the view is pulled up by count so the same text stays on
                // screen. Example: Value 500 with 100 discarded becomes 400. Near the bottom the
                // view is left alone so it keeps following the tail.
                if (VerticalScrollBar.Value <= VerticalScrollBar.Maximum - AutoScrollThreshold)
                {
                    VerticalScrollBar.Value = Math.Max(0, VerticalScrollBar.Value - count);
                }
                // Indices now refer to different text, so existing rows are dropped and rebuilt.
                _visibleLines.Clear();
                UpdateScrollBar();
                UpdateVisibleLines();
            }));
        }

        /// <summary>
        /// Runs on a pool thread. _lastUpdateTime is restamped before the refresh so that changes
        /// arriving meanwhile are throttled from this moment.
        /// </summary>
        private void ThrottleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!_updatePending)
                return;

            _updatePending = false;
            _lastUpdateTime = DateTime.UtcNow;
            // Invoke blocks this thread until the UI thread has finished the refresh.
            Dispatcher.Invoke(new Action(() =>
            {
                UpdateScrollBar();
                if (AutoScroll)
                    VerticalScrollBar.Value = VerticalScrollBar.Maximum;
                UpdateVisibleLines();
            }));
        }

        /// <summary>
        /// The immediate counterpart of the timer path. The range is updated before the jump to
        /// Maximum, so the jump reaches the newly added lines, and only then are the rows rebuilt.
        /// </summary>
        private void PerformUpdate()
        {
            _lastUpdateTime = DateTime.UtcNow;

            Dispatcher.Invoke(new Action(() =>
            {
                UpdateScrollBar();
                if (AutoScroll)
                    VerticalScrollBar.Value = VerticalScrollBar.Maximum;
                UpdateVisibleLines();
            }));
        }

        /// <summary>
        /// Maximum is the last valid top index. Example: 1000 lines with 50 visible gives 950, and
        /// with fewer lines than rows it is 0. ViewportSize and LargeChange match the row count so
        /// the thumb size and page steps fit one screen.
        /// </summary>
        private void UpdateScrollBar()
        {
            if (_model == null) return;
            VerticalScrollBar.Minimum = 0;
            VerticalScrollBar.Maximum = Math.Max(0, _model.LineCount - VisibleLinesCount);
            VerticalScrollBar.ViewportSize = VisibleLinesCount;
            VerticalScrollBar.SmallChange = 1;
            VerticalScrollBar.LargeChange = VisibleLinesCount;
        }

        /// <summary>
        /// Rebuilds the on-screen rows from the bar's Value, marking each row whose index falls
        /// inside the selection range. It then points the ListBox's SelectedItem at the first
        /// marked row.
        /// </summary>
        private void UpdateVisibleLines()
        {
            if (_model == null)
                return;

            int startIndex = (int)VerticalScrollBar.Value;
            int desiredCount = Math.Min(startIndex + VisibleLinesCount, _model.LineCount - 1) - startIndex;

            // Resize collection
            while (_visibleLines.Count < desiredCount)
                _visibleLines.Add(new ParsedLogLine());
            while (_visibleLines.Count > desiredCount)
                _visibleLines.RemoveAt(_visibleLines.Count - 1);

            // Replace items only if text or selection state changed
            for (int i = 0; i < desiredCount; i++)
            {
                int lineIndex = startIndex + i;
                string text = _model.ReadLine(lineIndex);
                var newItem = ParsedLogLine.Parse(lineIndex, text);

                if (_selectionStart.HasValue && _selectionEnd.HasValue)
                {
                    int selStart = Math.Min(_selectionStart.Value, _selectionEnd.Value);
                    int selEnd = Math.Max(_selectionStart.Value, _selectionEnd.Value);
                    newItem.IsSelected = (lineIndex >= selStart && lineIndex <= selEnd);
                }
                else
                {
                    newItem.IsSelected = false;
                }

                var existingItem = _visibleLines[i];
                // Rows are compared only by index and selection flag, so a row showing the same
                // index keeps its old object. OnLinesDiscarded clears the collection first for
                // that reason.
                if (existingItem.LineIndex != newItem.LineIndex || existingItem.IsSelected != newItem.IsSelected)
                {
                    _visibleLines[i] = newItem;
                }
            }

            // Sync ListBox selection to the first selected item
            LineListBox.SelectionChanged -= LineListBox_SelectionChanged;
            // The handler is detached around this assignment so that setting SelectedItem does not
            // run LineListBox_SelectionChanged. That handler would collapse a multi-line selection
            // to this single row and call back into this method.
            LineListBox.SelectedItem = _visibleLines.FirstOrDefault(x => x.IsSelected);
            LineListBox.SelectionChanged += LineListBox_SelectionChanged;
        }

        /// <summary>
        /// Every scroll source, including the wheel, keys, auto-scroll jumps and discard shifts,
        /// lands here through Value.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateVisibleLines();
            if ((VerticalScrollBar.Maximum - VerticalScrollBar.Value) > AutoScrollThreshold)
                this.AutoScroll = false;
            else
                this.AutoScroll = true;
        }

        /// <summary>
        /// Unhooks Elapsed before disposing the timer so a late tick does not call back into this
        /// control.
        /// </summary>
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
        /// Moves the selection by keyboard and keeps it on screen. Keys other than the ones listed
        /// fall through unhandled.
        /// </summary>
        private void LineListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_model == null || _model.LineCount == 0)
                return;

            int totalLines = _model.LineCount;
            // Movement starts from the moving end of the selection, or from the top visible row
            // when nothing is selected.
            int currentIndex = _selectionEnd ?? (int)VerticalScrollBar.Value;
            int newIndex = currentIndex;
            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

            switch (e.Key)
            {
                case Key.Down:
                    if (currentIndex < totalLines - 1)
                        newIndex = currentIndex + 1;
                    break;
                case Key.Up:
                    if (currentIndex > 0)
                        newIndex = currentIndex - 1;
                    break;
                case Key.PageDown:
                    newIndex = Math.Min(currentIndex + VisibleLinesCount, totalLines - 1);
                    break;
                case Key.PageUp:
                    newIndex = Math.Max(currentIndex - VisibleLinesCount, 0);
                    break;
                case Key.Home:
                    newIndex = 0;
                    break;
                case Key.End:
                    newIndex = totalLines - 1;
                    break;
                // Copy returns early so it leaves the selection and the scroll position unchanged.
                case Key.C when Keyboard.Modifiers.HasFlag(ModifierKeys.Control):
                    CopySelectedLinesToClipboard();
                    e.Handled = true;
                    return;
                default:
                    return;
            }

            e.Handled = true;

            // With Shift held, the anchor is kept, or set to the starting line if none exists, and
            // only the end moves. Without Shift, both ends collapse onto the new line.
            if (shiftPressed)
            {
                if (!_selectionStart.HasValue)
                    _selectionStart = currentIndex;
                _selectionEnd = newIndex;
            }
            else
            {
                _selectionEnd = newIndex;
                _selectionStart = newIndex;
            }

            ScrollToMakeSelectionVisible();
        }

        /// <summary>
        /// Scrolls only when part of the selection is off screen. It puts the start at the top, or
        /// otherwise the end at the bottom. A selection taller than the view therefore shows its
        /// start.
        /// </summary>
        private void ScrollToMakeSelectionVisible()
        {
            if (!_selectionStart.HasValue || !_selectionEnd.HasValue)
                return;

            int start = Math.Min(_selectionStart.Value, _selectionEnd.Value);
            int end = Math.Max(_selectionStart.Value, _selectionEnd.Value);

            int viewStart = (int)VerticalScrollBar.Value;
            int viewEnd = viewStart + VisibleLinesCount - 1;

            // The view is unchanged here, so the rows are refreshed directly to show the new
            // selection flags.
            if (start >= viewStart && end <= viewEnd)
            {
                UpdateVisibleLines();
                return;
            }

            if (start < viewStart)
            {
                ScrollToIndex(start);
            }
            else if (end > viewEnd)
            {
                ScrollToIndex(end - VisibleLinesCount + 1);
            }

        }

        /// <summary>
        /// No clamping is done here. The ScrollBar coerces Value into its Minimum to Maximum range.
        /// </summary>
        private void ScrollToIndex(int index)
        {
            VerticalScrollBar.Value = index;
        }

        /// <summary>
        /// Several selected rows become a range from the lowest to the highest index. A single row
        /// either extends the range (Shift with an existing anchor) or replaces it.
        /// </summary>
        private void LineListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = LineListBox.SelectedItems.OfType<ParsedLogLine>().ToList();

            if (selectedItems.Count > 1)
            {
                _selectionStart = selectedItems.Min(i => i.LineIndex);
                _selectionEnd = selectedItems.Max(i => i.LineIndex);
                ScrollToMakeSelectionVisible();
                UpdateVisibleLines();
                return;
            }

            if (LineListBox.SelectedItem is ParsedLogLine selected)
            {
                int index = selected.LineIndex;

                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _selectionStart.HasValue)
                {
                    _selectionEnd = index;
                }
                else
                {
                    _selectionStart = index;
                    _selectionEnd = index;
                }

                ScrollToMakeSelectionVisible();
                UpdateVisibleLines();
            }
        }

        private void LineListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked visual to its ListBoxItem. Clicks that miss an item fall
            // through to the ListBox.
            var container = FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (container?.DataContext is ParsedLogLine clickedItem)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _selectionStart.HasValue)
                {
                    _selectionEnd = clickedItem.LineIndex;
                }
                else
                {
                    _selectionStart = clickedItem.LineIndex;
                    _selectionEnd = clickedItem.LineIndex;
                }

                // Turning auto-scroll off stops new lines from scrolling the clicked row away.
                AutoScroll = false;
                LineListBox.Focus();
                UpdateVisibleLines();
                // Marked handled so the ListBox's own click selection does not run. Selection is
                // driven by the indices above.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Right-clicking inside the current range keeps the multi-line selection for the context
        /// menu. Clicking outside it reselects just that line and lets the event continue.
        /// </summary>
        private void LineListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem container && container.DataContext is ParsedLogLine clickedItem)
            {
                if (_selectionStart.HasValue && _selectionEnd.HasValue)
                {
                    int start = Math.Min(_selectionStart.Value, _selectionEnd.Value);
                    int end = Math.Max(_selectionStart.Value, _selectionEnd.Value);
                    if (clickedItem.LineIndex >= start && clickedItem.LineIndex <= end)
                    {
                        container.Focus(); // Needed for ContextMenuOpening
                        e.Handled = true;
                        return;
                    }
                }

                // Clicked outside selection, update selection to this line
                _selectionStart = clickedItem.LineIndex;
                _selectionEnd = clickedItem.LineIndex;
                UpdateVisibleLines();
            }
        }

        /// <summary>
        /// Returns the element itself if it is already a T, otherwise the nearest visual ancestor
        /// of type T, or null when none is found.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T result)
                    return result;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        private void CopySelectedLines_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedLinesToClipboard();
        }

        private void CopySelectedLinesToClipboard()
        {
            if (_model is null || !_selectionStart.HasValue || !_selectionEnd.HasValue)
                return;

            int start = Math.Min(_selectionStart.Value, _selectionEnd.Value);
            int end = Math.Max(_selectionStart.Value, _selectionEnd.Value);

            var lines = Enumerable.Range(start, end - start + 1)
                                  .Select(i => _model.ReadLine(i));

            Clipboard.SetText(string.Join(Environment.NewLine, lines));
        }

        private void AutoScroll_Checked(object sender, RoutedEventArgs e)
        {
            // Jumping to Maximum shows the newest lines right away instead of waiting for the next
            // model change.
            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.Value = VerticalScrollBar.Maximum;
                this.AutoScroll = true;
            }
        }

        private void AutoScroll_UnChecked(object sender, RoutedEventArgs e)
        {
            this.AutoScroll = false;
        }
    }
}
