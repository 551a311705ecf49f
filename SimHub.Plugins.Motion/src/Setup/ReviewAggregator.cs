/*
 * Collects review steps from motion outputs and geometries and drives a single wizard-style dialog
 * through them. The Add calls build steps only for components whose ReviewManager has Required or
 * InitialReviewOnly blocks that are not bypassed, and each step holds a filtered settings control
 * that is built lazily. ReviewSettings then regroups the steps by kind, selects the first and
 * shows AggregatedReviewUI, whose buttons move CurrentStep. Each change of CurrentStep refreshes
 * the navigation flags and every step's active and done state. Everything must be added before
 * ReviewSettings is called, because the steps are reordered only there.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;

namespace SimHub.Plugins.Motion.Setup
{
    public class ReviewAggregator : INotifyPropertyChanged
    {
        private ReviewStep _CurrentStep;

        public ObservableCollection<ReviewStep> Steps { get; } = new ObservableCollection<ReviewStep>();
        /// <summary>
        /// These per-kind views are filled by ReviewSettings, and they fix the display order of
        /// Steps.
        /// </summary>
        public ObservableCollection<ReviewStep> GeometrySteps { get; } = new ObservableCollection<ReviewStep>();
        public ObservableCollection<ReviewStep> GeometrySecondarySteps { get; } = new ObservableCollection<ReviewStep>();
        public ObservableCollection<ReviewStep> ControllerSteps { get; } = new ObservableCollection<ReviewStep>();

        /// <summary>
        /// Returns null when nothing needs review, and callers use that to skip the component. The
        /// settings control is created, filtered to the keys needing review and put in review mode
        /// only when the Lazy value is first read; the needReview query is enumerated again at that
        /// point, so bypass changes made in between still apply.
        /// </summary>
        internal static Lazy<Control> GetReviewControl(ReviewManager reviewManager, Func<Control> controlProvider)
        {
            Lazy<Control> lazyObject = null;
            var needReview = reviewManager.GetByBehaviour(ReviewDefaultBehaviour.Required, ReviewDefaultBehaviour.InitialReviewOnly);
            if (needReview.Any())
            {
                lazyObject = new Lazy<Control>(
                    () => controlProvider()
                        .AttachFilter(needReview.Select(i => i.Key))
                        .SetReviewMode());
            }
            return lazyObject;
        }

        /// <summary>
        /// Shortcut for reviewing a single output; it completes without a dialog when that output
        /// has nothing to review.
        /// </summary>
        public static async Task ReviewController(IMotionOutput motionoutput, FrameworkElement dialogOwner)
        {
            var reviewAggregator = new ReviewAggregator();
            reviewAggregator.Add(motionoutput);
            await reviewAggregator.ReviewSettings(dialogOwner);
        }

        public ReviewStep CurrentStep
        {
            get => _CurrentStep;
            set
            {
                if (Equals(_CurrentStep, value))
                    return;

                _CurrentStep = value;
                // The navigation flags depend on the step, so they are raised together with it;
                // OnCurrentStepChanged runs before the CurrentStep notification, so listeners see
                // IsActive and IsDone already updated.
                OnPropertyChanged(nameof(ShowNext));
                OnPropertyChanged(nameof(ShowPrevious));
                OnPropertyChanged(nameof(ShowOk));
                OnCurrentStepChanged();
                OnPropertyChanged(nameof(CurrentStep));
            }
        }

        private AggregatedReviewUI _ReviewUI;

        public AggregatedReviewUI ReviewUI
        {
            get => _ReviewUI;
            private set
            {
                if (Equals(_ReviewUI, value))
                    return;

                _ReviewUI = value;
                OnPropertyChanged(nameof(ReviewUI));
            }
        }

        public void OnCurrentStepChanged()
        {
            // Steps before the current index are marked done. For example, with three steps and
            // the second one current, step 0 is done, step 1 is active and step 2 is neither. If
            // the current step is not in Steps, IndexOf gives -1 and no step is done.
            var currentIndex = Steps.IndexOf(CurrentStep);
            for (int i = 0; i < Steps.Count; i++)
            {
                var item = Steps[i];
                item.IsActive = (item == CurrentStep);
                item.IsDone = (i < currentIndex);
            }
        }

        /// <summary>
        /// These are compared by reference against the ends of Steps; with a single step, ShowNext
        /// and ShowPrevious are false and ShowOk is true.
        /// </summary>
        public bool ShowNext => CurrentStep != Steps.Last();
        public bool ShowPrevious => CurrentStep != Steps.First();
        public bool ShowOk => CurrentStep == Steps.Last();

        /// <summary>
        /// When Steps.Next yields null, CurrentStep stays as it is and the setter returns early
        /// without raising notifications.
        /// </summary>
        public void Next() => CurrentStep = Steps.Next(CurrentStep) ?? CurrentStep;

        public void Previous() => CurrentStep = Steps.Previous(CurrentStep) ?? CurrentStep;

        public void Add(IMotionOutput motionoutput)
        {
            var displayName = motionoutput.DisplayName;
            // A controller step is added only when the output has blocks that need review.
            var reviewController = GetReviewControl(motionoutput.ReviewManager, () => motionoutput.SettingsControl);
            if (reviewController != null)
            {
                Steps.Add(new ReviewStep
                {
                    ControlSource = reviewController,
                    StepName = displayName,
                    ReviewAggegatorKind = ReviewAggegatorKind.Controller
                });
            }
        }

        public void Add(IMotionGeometry geometry, bool secondary)
        {
            var reviewAggegatorKind = secondary ? ReviewAggegatorKind.GeometrySecondary : ReviewAggegatorKind.Geometry;
            // Only composite geometries produce steps; any other geometry adds nothing.
            switch (geometry)
            {
                case ICompositeGeometry compositeGeometry:
                    var baseGeometry = compositeGeometry.BaseGeometry;
                    var baseGeometryDisplayName = compositeGeometry.BaseGeometry.As<IMotionGeometryItem>().Name;
                    var baseGeometryReviewController = GetReviewControl(baseGeometry.ReviewManager, () => baseGeometry.SettingsControl);
                    if (baseGeometryReviewController != null)
                    {
                        Steps.Add(new ReviewStep
                        {
                            ControlSource = baseGeometryReviewController,
                            StepName = baseGeometryDisplayName,
                            ReviewAggegatorKind = reviewAggegatorKind
                        });
                    }
                    // Each extra axis gets its own step after the base geometry, with the same
                    // kind as the base.
                    foreach (var child in compositeGeometry.ExtraAxis)
                    {
                        var extraAxisDisplayName = child.As<IMotionGeometryItem>().Name;
                        var extraAxisReviewController = GetReviewControl(child.As<IMotionGeometryItem>().ReviewManager, () => child.As<IMotionGeometryItem>().SettingsControl);
                        if (extraAxisReviewController != null)
                        {
                            Steps.Add(new ReviewStep
                            {
                                ControlSource = extraAxisReviewController,
                                StepName = extraAxisDisplayName,
                                ReviewAggegatorKind = reviewAggegatorKind
                            });
                        }
                    }
                    break;
            }
        }

        public async Task<bool> ReviewSettings(FrameworkElement dialogOwner)
        {
            // Having nothing to review counts as success, and no dialog is shown.
            if (!Steps.Any())
                return true;

            GeometrySteps.Clear();
            GeometrySteps
                .AddAll(Steps.Where(x => x.ReviewAggegatorKind == ReviewAggegatorKind.Geometry));
            GeometrySecondarySteps.Clear();
            GeometrySecondarySteps
                .AddAll(Steps.Where(x => x.ReviewAggegatorKind == ReviewAggegatorKind.GeometrySecondary));
            ControllerSteps.Clear();
            ControllerSteps
                .AddAll(Steps.Where(x => x.ReviewAggegatorKind == ReviewAggegatorKind.Controller));

            // Steps is rebuilt as geometry steps, then secondary geometry steps, then controller
            // steps, keeping insertion order within each kind.
            Steps.Clear();
            Steps.AddAll(GeometrySteps);
            Steps.AddAll(GeometrySecondarySteps);
            Steps.AddAll(ControllerSteps);

            // Selecting the first step sets IsActive and the navigation flags before the dialog
            // binds to them.
            CurrentStep = Steps.First();

            ReviewUI = new AggregatedReviewUI
            {
                ReviewContent = this,
                Title = "Essential settings review",
                Height = 800,
            };
            // The result is true only when the dialog ends with OK; any other result returns
            // false.
            var dialogResult = await ReviewUI.ShowDialogAsync(dialogOwner) == System.Windows.Forms.DialogResult.OK;
            return dialogResult;
        }

        internal void AddOutputs(ControllersAggregatorOutput newOutput)
        {
            // Each aggregated output becomes its own controller step, in the aggregator's order.
            foreach (var item in newOutput.AggregatedOutputs)
            {
                Add(item.Output);
            }
        }

        internal void AddOutputs(System.Collections.Generic.IEnumerable<IMotionOutput> outputs)
        {
            foreach (var output in outputs)
            {
                Add(output);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
