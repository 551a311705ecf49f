/*
 * Hosts a single reusable window that shows one motion effect and lets the user step through all
 * effects of that effect's parent profile. OpenEffect creates the window or reuses the live one,
 * and the Effect dependency property drives everything else: each change re-subscribes to the
 * profile's events, recomputes the position and the previous/next flags, and closes the window if
 * the effect is no longer listed. NavigateTo swaps the effect behind a short fade, and a switch of
 * the current profile moves to the matching effect in the new profile. Event handlers are detached
 * on close.
 */
namespace SimHub.Plugins.Motion.UI
{
    using System.Windows;
    using System;
    using System.Linq;
    using TaltaZa.Extensions;
    using Simhub.Plugins.Motion.Settings;
    using SimHub.Plugins.Motion.Contracts;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Logique d'interaction pour EffectWindow.xaml
    /// </summary>
    public partial class EffectWindow
    {
        /// <summary>
        /// Minimal ICommand used only for the F1/F2 key bindings; a null canExecute means the
        /// command is always enabled.
        /// </summary>
        public class RelayCommand : ICommand
        {
            private readonly Action<object> _execute;
            private readonly Predicate<object> _canExecute;

            public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
            {
                _execute = execute ?? throw new ArgumentNullException(nameof(execute));
                _canExecute = canExecute;
            }

            public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
            public void Execute(object parameter) => _execute(parameter);
            /// <summary>
            /// Forwarding to CommandManager.RequerySuggested lets WPF re-evaluate CanExecute on its
            /// own, so the key bindings follow HasPrevious/HasNext without raising this event
            /// manually.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Holds the one open window; OpenEffect reads it and Instance_Closed clears it, so a
        /// closed window is never reused.
        /// </summary>
        private static EffectWindow Instance;
        private IMotionEffect _pendingEffect;
        /// <summary>
        /// Set while a fade is running; NavigateTo ignores new requests until the fade-in
        /// completes, so rapid F1/F2 presses are dropped rather than queued.
        /// </summary>
        private bool _isAnimating;

        public EffectWindow()
        {
            InitializeComponent();

            // F1 and F2 call the same handlers as the Previous and Next buttons, and are enabled
            // only while the matching HasPrevious/HasNext flag is true.
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => { this.Previous_Click(this, null); }, _ => this.HasPrevious), new KeyGesture(Key.F1)));
            this.InputBindings.Add(new KeyBinding(new RelayCommand(_ => { this.Next_Click(this, null); }, _ => this.HasNext), new KeyGesture(Key.F2)));
        }

        /// <summary>
        /// Creates and shows the window on first use; later calls retarget the existing window and
        /// raise it instead of opening a second one.
        /// </summary>
        public static void OpenEffect(IMotionEffect effect)
        {
            if (Instance == null)
            {
                Instance = new EffectWindow() { Effect = effect };
                Instance.Closed += Instance_Closed;
                Instance.Show();
            }
            else
            {
                Instance.Effect = effect;
                Instance.Show();
                Instance.BringToFront();
                return;
            }
        }

        /// <summary>
        /// Setting Topmost false then true pushes the window above others, and restoring the saved
        /// value keeps it from staying always-on-top.
        /// </summary>
        public void BringToFront()
        {
            bool wasTopmost = this.Topmost;
            this.Topmost = false;
            this.Topmost = true;
            this.Topmost = wasTopmost;
        }

        /// <summary>
        /// The effect is swapped only after the 40 ms fade-out completes, while the panel is
        /// invisible, then a 120 ms fade-in runs; _isAnimating clears only at the end of the
        /// fade-in.
        /// </summary>
        private void NavigateTo(IMotionEffect target)
        {
            if (_isAnimating || target == null)
                return;

            _pendingEffect = target;
            _isAnimating = true;

            // phase 1 : fade out content
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(40))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };

            // phase 2 : fade in new content
            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(120))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            fadeOut.Completed += (s, e) =>
            {
                // swap content while invisible
                this.Effect = _pendingEffect;
                _pendingEffect = null;

                fadeIn.Completed += (s2, e2) =>
                {
                    _isAnimating = false;
                };

                this.EffectContentPanel.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            };

            this.EffectContentPanel.BeginAnimation(UIElement.OpacityProperty, fadeOut);

        }

        private static void Instance_Closed(object sender, EventArgs e)
        {
            Instance = null;
        }

        public IMotionEffect Effect
        {
            get { return (IMotionEffect)GetValue(EffectProperty); }
            set { SetValue(EffectProperty, value); }
        }

        public static readonly DependencyProperty EffectProperty =
            DependencyProperty.Register("Effect", typeof(IMotionEffect), typeof(EffectWindow), new PropertyMetadata(null, (s, e) => (s as EffectWindow).EffectChanged(e)));

        /// <summary>
        /// Also runs with default arguments from Col_CollectionRefreshed, where OldValue is null so
        /// nothing is unsubscribed; removing each handler before adding it keeps the repeated
        /// subscriptions from piling up.
        /// </summary>
        private void EffectChanged(DependencyPropertyChangedEventArgs e = default(DependencyPropertyChangedEventArgs))
        {
            if (e.OldValue is IMotionEffect oldeffect)
            {
                this.Unsuscribe(oldeffect);
            }
            if (this.Effect != null)
            {
                this.Effect.ParentProfile.Settings.CurrentProfileChanged -= this.Settings_CurrentProfileChanged;
                this.Effect.ParentProfile.Settings.CurrentProfileChanged += this.Settings_CurrentProfileChanged;

                foreach (var col in this.Effect.ParentProfile.GroupsCollectionsAll)
                {
                    col.CollectionRefreshed -= this.Col_CollectionRefreshed;
                    col.CollectionRefreshed += this.Col_CollectionRefreshed;
                }

                // Flattens the views of all group collections into one ordered list; an effect
                // absent from it, for example one filtered out or removed, closes the window.
                var effects = this.Effect.ParentProfile.GroupsCollectionsAll.SelectMany(i => i.View).ToList();
                if (!effects.Contains(this.Effect))
                {
                    this.Close();
                    return;
                }
                int index = effects.IndexOf(this.Effect);

                this.HasPrevious = index > 0;
                this.HasNext = index < effects.Count - 1;

                // A zero-based index of 2 in a list of 5 yields "3 / 5", HasPrevious true and
                // HasNext true; index 4 would clear HasNext.
                this.PositionLabel = $"{index + 1} / {effects.Count}";
            }
        }

        private void Unsuscribe(IMotionEffect oldeffect)
        {
            if (oldeffect != null)
            {
                oldeffect.ParentProfile.Settings.CurrentProfileChanged -= this.Settings_CurrentProfileChanged;
                foreach (var col in oldeffect.ParentProfile.GroupsCollectionsAll)
                {
                    col.CollectionRefreshed -= this.Col_CollectionRefreshed;
                }
            }
        }

        /// <summary>
        /// Detaches from the last shown effect's profile so the closed window is not kept alive by
        /// profile events.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.Unsuscribe(this.Effect);
            base.OnClosed(e);
        }

        /// <summary>
        /// Looks in the new current profile for the first effect with the same runtime type; if
        /// none matches, NavigateTo ignores the null and the current effect stays shown. The
        /// navigation is queued on the dispatcher rather than run inside the event.
        /// </summary>
        private void Settings_CurrentProfileChanged(object sender, EventArgs e)
        {
            if (this.Effect != null)
            {
                this.Unsuscribe(this.Effect);

                var effects = this.Effect.ParentProfile.Settings.CurrentProfile.GroupsCollectionsAll.SelectMany(i => i.View).ToList();
                var newEffect = effects.FirstOrDefault(i => i.GetType() == this.Effect.GetType());
                this.Dispatcher.InvokeAsync(() => { this.NavigateTo(newEffect); });
            }
        }

        private void Col_CollectionRefreshed(object sender, EventArgs e)
        {
            EffectChanged();
        }

        public String PositionLabel
        {
            get { return (String)GetValue(PositionLabelProperty); }
            set { SetValue(PositionLabelProperty, value); }
        }

        public static readonly DependencyProperty PositionLabelProperty =
            DependencyProperty.Register("PositionLabel", typeof(string), typeof(EffectWindow), new PropertyMetadata(null));

        public bool HasNext
        {
            get { return (bool)GetValue(HasNextProperty); }
            set { SetValue(HasNextProperty, value); }
        }

        public static readonly DependencyProperty HasNextProperty =
            DependencyProperty.Register("HasNext", typeof(bool), typeof(EffectWindow), new PropertyMetadata(false));

        public bool HasPrevious
        {
            get { return (bool)GetValue(HasPreviousProperty); }
            set { SetValue(HasPreviousProperty, value); }
        }

        public static readonly DependencyProperty HasPreviousProperty =
            DependencyProperty.Register("HasPrevious", typeof(bool), typeof(EffectWindow), new PropertyMetadata(false));

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the same flattened list EffectChanged uses so Previous and Next follow the
            // displayed order.
            var effects = this.Effect.ParentProfile.GroupsCollectionsAll.SelectMany(i => i.View).ToList();

            this.NavigateTo(effects.Previous(this.Effect));
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            var effects = this.Effect.ParentProfile.GroupsCollectionsAll.SelectMany(i => i.View).ToList();

            this.NavigateTo(effects.Next(this.Effect));
        }

        /// <summary>
        /// Both null-conditional steps make this a no-op when no effect or profile is set.
        /// </summary>
        private void DisableFocus_Click(object sender, RoutedEventArgs e)
        {
            this.Effect?.ParentProfile?.UnfocusAllEffects();
        }
    }
}
