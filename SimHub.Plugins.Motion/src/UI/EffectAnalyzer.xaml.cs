/*
 * Runs a motion effect over a recorded session and charts the raw input, the unscaled output and
 * the scaled output, with a zoomed view of a selected point range. LoadRecord does the analysis
 * and fills a new chart model on a background task, then sets up its zoom range and swaps it in on
 * the UI thread. Changes to the zoom's StartPoint or EndPoint call UpdateChartZoom, which slices
 * the analysed data into the three zoom series. While the window is loaded, settings changes on
 * the effect are throttled and then rerun the analysis on the same record, keeping the zoom range
 * and series visibility.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.WPF;
using MathNet.Numerics;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for EffectAnalyzer.xaml
    /// </summary>
    public partial class EffectAnalyzer : SHMetroWindow
    {
        public static readonly DependencyProperty AnalysisRunningProperty = DependencyProperty.Register("AnalysisRunning", typeof(bool), typeof(EffectAnalyzer), new PropertyMetadata(false));
        public static readonly DependencyProperty AnalyzerChartModelProperty = DependencyProperty.Register("AnalyzerChartModel", typeof(AnalyzerChartModel), typeof(EffectAnalyzer), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to true and is set to false once the first LoadRecord completes.
        /// </summary>
        public static readonly DependencyProperty ComputationsRunningProperty = DependencyProperty.Register("ComputationsRunning", typeof(bool), typeof(EffectAnalyzer), new PropertyMetadata(true));
        public static readonly DependencyProperty MotionEffectProperty = DependencyProperty.Register("MotionEffect", typeof(IMotionEffect), typeof(EffectAnalyzer), new PropertyMetadata(null));
        public static readonly DependencyProperty ResultModelProperty = DependencyProperty.Register("ResultModel", typeof(EffectAnalyzerModel), typeof(EffectAnalyzer), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedRecordProperty = DependencyProperty.Register("SelectedRecord", typeof(Record), typeof(EffectAnalyzer), new PropertyMetadata(null));
        /// <summary>
        /// Throttles the reanalysis that settings changes trigger, with a 100 ms interval.
        /// </summary>
        private DebounceDispatcher debounceDispatcher = new DebounceDispatcher();

        /// <summary>
        /// Only builds the XAML, so MotionEffect stays null and no Loaded handler is attached
        /// unless the effect constructor is used.
        /// </summary>
        public EffectAnalyzer()
        {
            InitializeComponent();
        }

        public EffectAnalyzer(IMotionEffect effect)
            : this()
        {
            MotionEffect = effect;

            // Gives bindings and LoadRecord's lookups of previous visibility and zoom a model to
            // read before any record is loaded.
            this.AnalyzerChartModel = new AnalyzerChartModel();

            this.Title = "Analyzer : " + effect.DisplayName;



            this.Loaded += EffectAnalyzer_Loaded;
        }

        private void EffectAnalyzer_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription if Loaded is raised more than
            // once.
            this.MotionEffect.SettingsChanged -= this.SettingsBase_OnSettingsChanged;
            this.MotionEffect.SettingsChanged += this.SettingsBase_OnSettingsChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaches from the effect so later settings changes no longer reach this closed
            // window.
            this.MotionEffect.SettingsChanged -= this.SettingsBase_OnSettingsChanged;
            base.OnClosed(e);
        }

        public bool AnalysisRunning
        {
            get
            {
                return (bool)this.GetValue(EffectAnalyzer.AnalysisRunningProperty);
            }
            set
            {
                this.SetValue(EffectAnalyzer.AnalysisRunningProperty, value);
            }
        }

        public AnalyzerChartModel AnalyzerChartModel
        {
            get
            {
                return (AnalyzerChartModel)this.GetValue(EffectAnalyzer.AnalyzerChartModelProperty);
            }
            set
            {
                this.SetValue(EffectAnalyzer.AnalyzerChartModelProperty, value);
            }
        }

        public bool ComputationsRunning
        {
            get
            {
                return (bool)this.GetValue(EffectAnalyzer.ComputationsRunningProperty);
            }
            set
            {
                this.SetValue(EffectAnalyzer.ComputationsRunningProperty, value);
            }
        }

        public IMotionEffect MotionEffect
        {
            get
            {
                return (IMotionEffect)this.GetValue(EffectAnalyzer.MotionEffectProperty);
            }
            set
            {
                this.SetValue(EffectAnalyzer.MotionEffectProperty, value);
            }
        }

        public EffectAnalyzerModel ResultModel
        {
            get
            {
                return (EffectAnalyzerModel)this.GetValue(EffectAnalyzer.ResultModelProperty);
            }

            set
            {
                this.SetValue(EffectAnalyzer.ResultModelProperty, value);
            }
        }

        public Record SelectedRecord
        {
            get
            {
                return (Record)this.GetValue(EffectAnalyzer.SelectedRecordProperty);
            }

            set
            {
                this.SetValue(EffectAnalyzer.SelectedRecordProperty, value);
            }
        }

        /// <summary>
        /// Requires a record whose analysis yields at least one data point, because First() and
        /// Last() below throw on empty data; with keepPosition the previous zoom range is carried
        /// over.
        /// </summary>
        public async Task LoadRecord(Record record, bool keepPosition)
        {
            this.SelectedRecord = record;
            this.AnalysisRunning = true;
            var effect = this.MotionEffect;
            EffectAnalyzerModel model = null;
            var analyzer = new EffectAnalyzerCore();
            var analyzerChartModel = new AnalyzerChartModel();
            // The analysis and the filling of the full-range series run off the UI thread; model
            // is assigned inside the closure and is read only after the await.
            await Task.Run(() =>
            {
                model = analyzer.Analyze(effect, record);
                analyzerChartModel.Axis.AxisOutputChartPoints.Replace(model.Data.Select(i => i.Unscaled));

                analyzerChartModel.Axis.AxisInputChartPoints.Replace(model.Data.Select(i => i.Input));

                analyzerChartModel.Axis.AxisScaledChartPoints.Replace(model.Data.Select(i => i.Scaled));

                // Bound lines come from the first data point only and stay null when the analysis
                // returns no data.
                analyzerChartModel.Zoom.AxisInputChartPoints.TopBoundLine = model.Data.FirstOrDefault()?.TopInputBoundLine;
                analyzerChartModel.Zoom.AxisInputChartPoints.BottomBoundLine = model.Data.FirstOrDefault()?.BottomInputBoundLine;
                analyzerChartModel.Zoom.AxisScaledChartPoints.TopBoundLine = model.Data.FirstOrDefault()?.TopOutputBoundLine;
                analyzerChartModel.Zoom.AxisScaledChartPoints.BottomBoundLine = model.Data.FirstOrDefault()?.BottomOutputBoundLine;

                analyzerChartModel.Zoom.AxisOutputChartPoints.TopBoundLine = model.Data.FirstOrDefault()?.TopInputBoundLine;
                analyzerChartModel.Zoom.AxisOutputChartPoints.BottomBoundLine = model.Data.FirstOrDefault()?.BottomInputBoundLine;
            });

            analyzerChartModel.ChartZoom.PropertyChanged -= this.ChartZoom_PropertyChanged;

            // EndPoint is exclusive, so a 500-point result starts as StartPoint 0 and EndPoint
            // 500, which covers every point.
            analyzerChartModel.TotalPoints = model.Data.Count;
            analyzerChartModel.ChartZoom = new ChartZoom();
            analyzerChartModel.ChartZoom.EndPoint = model.Data.Count;
            analyzerChartModel.ChartZoom.StartPoint = 0;
            analyzerChartModel.ChartZoom.StartTime = model.Data.First().Time;
            analyzerChartModel.ChartZoom.EndTime = model.Data.Last().Time;


            // Serialising the previous ChartZoom and populating the new one copies its public
            // properties, so the zoom range survives a reanalysis of the same record.
            if (keepPosition && this.AnalyzerChartModel.ChartZoom != null)
            {
                JToken.FromObject(this.AnalyzerChartModel.ChartZoom).Populate(analyzerChartModel.ChartZoom);
            }





            // The handler is attached only after the zoom is initialised, so the assignments above
            // do not call UpdateChartZoom while ResultModel still holds the old data.
            analyzerChartModel.ChartZoom.PropertyChanged += this.ChartZoom_PropertyChanged;

            // The three zoom charts show the sliced series, while the slider chart shows the full
            // input series.
            this.zs1.DataPoints = analyzerChartModel.Zoom.AxisInputChartPoints;
            this.zs2.DataPoints = analyzerChartModel.Zoom.AxisOutputChartPoints;
            this.zs3.DataPoints = analyzerChartModel.Zoom.AxisScaledChartPoints;
            this.zsSlider.DataPoints = analyzerChartModel.Axis.AxisInputChartPoints;



            analyzerChartModel.ChartControllerTiny.RequestRender();


            // Series visibility is carried over from the previous model and defaults to visible
            // when there is none.
            analyzerChartModel.Zoom.AxisInputChartPoints.Visible = this.AnalyzerChartModel?.Zoom?.AxisInputChartPoints?.Visible ?? true;
            analyzerChartModel.Zoom.AxisOutputChartPoints.Visible = this.AnalyzerChartModel?.Zoom?.AxisOutputChartPoints?.Visible ?? true;
            analyzerChartModel.Zoom.AxisScaledChartPoints.Visible = this.AnalyzerChartModel?.Zoom?.AxisScaledChartPoints?.Visible ?? true;


            // The new models are published before UpdateChartZoom, which reads both from the
            // window's properties.
            this.AnalyzerChartModel = analyzerChartModel;
            this.ResultModel = model;
            this.UpdateChartZoom();
            this.ComputationsRunning = false;
            this.AnalysisRunning = false;
        }
        private void SettingsBase_OnSettingsChanged(object sender, EventArgs e)
        {
            // Reanalysis reuses the current record with keepPosition set, so a settings change
            // does not reset the zoom.
            this.debounceDispatcher.Throttle(100, async p =>
            {
                await UpdateSimulation();
            });
        }

        /// <summary>
        /// Returns false when no records exist or the dialog is not confirmed; a picked record is
        /// loaded with keepPosition false, so the zoom resets to the full range.
        /// </summary>
        public async Task<bool> PickRecord(FrameworkElement source)
        {
            var recordsPickerDialog = new RecordPickerDialog();
            if (!recordsPickerDialog.Records.Any())
            {
                await SHMessageBox.Show("No motion records done yet for this game.");
                return false;
            }
            var result = await recordsPickerDialog.ShowDialogWindowAsync(source ?? this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var record = recordsPickerDialog.SelectedRecord;
                await LoadRecord(record, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only changes to the range bounds need a new slice; other property changes, such as the
        /// times set by UpdateChartZoom itself, are ignored.
        /// </summary>
        private void ChartZoom_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartPoint" || e.PropertyName == "EndPoint")
            {
                UpdateChartZoom();
            }
        }

        /// <summary>
        /// Shows the points from StartPoint up to, but not including, EndPoint; for example,
        /// StartPoint 100 and EndPoint 250 skip 100 points and take 150, indices 100 to 249.
        /// </summary>
        private void UpdateChartZoom()
        {
            // This is a deferred query, so it is enumerated again for each Replace and for First
            // and Last; an empty slice makes First throw.
            var points = this.ResultModel.Data
                .Skip(this.AnalyzerChartModel.ChartZoom.StartPoint)
                .Take(this.AnalyzerChartModel.ChartZoom.EndPoint - this.AnalyzerChartModel.ChartZoom.StartPoint);

            this.AnalyzerChartModel.Zoom.AxisInputChartPoints.Replace(points.Select(i => i.Input));
            this.AnalyzerChartModel.Zoom.AxisOutputChartPoints.Replace(points.Select(i => i.Unscaled));
            this.AnalyzerChartModel.Zoom.AxisScaledChartPoints.Replace(points.Select(i => i.Scaled));
            // Start and end times are recalculated from the slice, overwriting any times copied
            // from a previous zoom.
            this.AnalyzerChartModel.ChartZoom.StartTime = points.First().Time;
            this.AnalyzerChartModel.ChartZoom.EndTime = points.Last().Time;
            // Hover values and crosshair positions refer to the previous slice, so they are
            // cleared before the zoom chart is rendered again.
            this.zs1.HoveredValue = null;
            this.zs2.HoveredValue = null;
            this.zs3.HoveredValue = null;
            this.zs1.CrossHairPosition = -99999;
            this.zs2.CrossHairPosition = -99999;
            this.zs3.CrossHairPosition = -99999;
            this.AnalyzerChartModel.ChartControllerZoom.RequestRender();
        }

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the analysis on the current record with the current settings and keeps the
            // zoom range.
            await UpdateSimulation();
        }

        /// <summary>
        /// Needs SelectedRecord to be set already, since it reloads that record rather than asking
        /// for one.
        /// </summary>
        private async Task UpdateSimulation()
        {
            await LoadRecord(this.SelectedRecord, true);
        }

        private async void ChangeRecord_Click(object sender, RoutedEventArgs e)
        {
            // Opens the record picker over this window; a newly chosen record resets the zoom.
            await this.PickRecord(this);
        }
    }
}
