/*
 * A chart tool that samples one formula per update and plots the results as a rolling stream. Each
 * Update evaluates Formula with the shared engine, widens the Min and Max bounds when AutoBounds
 * is on, caps the point collection at TotalPoints, appends the value and asks the render
 * controller to redraw. Data and Controller are excluded from JSON, so a saved workspace keeps
 * only the plot settings.
 */
using System;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using TaltaZa;

namespace SimHub.Plugins.ChartingWindow {
    public class SimplePlotViewModel : ToolViewModel {
        
        [JsonIgnore]
        public SimpleStreamChartPointsCollection Data {
            get => _data;
            set {
                if (Equals(_data, value)) {
                    return;
                }

                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        private SimpleStreamChartPointsCollection _data = new SimpleStreamChartPointsCollection();
        private AdvancedChartRenderController _controller = new AdvancedChartRenderController();

        [JsonIgnore]
        public AdvancedChartRenderController Controller {
            get => _controller;
            set {
                if (Equals(_controller, value)) {
                    return;
                }

                _controller = value;
                OnPropertyChanged(nameof(Controller));
            }
        }

        /// <summary>
        /// Bounds start at -1 and 1, and with AutoBounds on they only widen from there.
        /// </summary>
        double _min = -1;

        public double Min {
            get => _min;
            set {
                if (_min == value) {
                    return;
                }

                _min = value;
                OnPropertyChanged(nameof(Min));
            }
        }
        double _max = 1;

        public double Max {
            get => _max;
            set {
                if (_max == value) {
                    return;
                }

                _max = value;
                OnPropertyChanged(nameof(Max));
            }
        }
        bool _autoBounds = true;

        
        public bool AutoBounds {
            get => _autoBounds;
            set {
                if (_autoBounds == value) {
                    return;
                }

                _autoBounds = value;
                OnPropertyChanged(nameof(AutoBounds));
            }
        }

        public SimplePlotViewModel(string name) : base(name) { }

        /// <summary>
        /// True, so the plot is included when the workspace is saved.
        /// </summary>
        public override bool IsDynamic {
            get {
                return true;
            }
        }

        bool showEditPanel;

        public bool ShowEditPanel {
            get => showEditPanel;
            set {
                if (showEditPanel == value) {
                    return;
                }

                showEditPanel = value;
                OnPropertyChanged(nameof(ShowEditPanel));
            }
        }

        public SimplePlotViewModel() {
        }

        int _totalPoints = 400;

        public int TotalPoints {
            get => _totalPoints;
            set {
                if (_totalPoints == value) {
                    return;
                }

                _totalPoints = value;
                OnPropertyChanged(nameof(TotalPoints));
            }
        }

        ExpressionValue _formula = "";

        public ExpressionValue Formula {
            get => _formula;
            set {
                if (Equals(_formula, value)) {
                    return;
                }

                _formula = value;
                OnPropertyChanged(nameof(Formula));
            }
        }

        public override void Update(IFormulaEngine engine) {
            // 0 is passed as the fallback value for the formula.
            double newValue = engine.ParseValueOrDefault(Formula, 0);

            //Not very effiecent way to do this
            if (AutoBounds) {
                // Values are rounded to three decimals before comparing: for -1.2345,
                // Ceiling(-1234.5)/1000 gives -1.234, which is below -1, so Min becomes -1.234;
                // Truncate also gives -1.234, which does not raise Max above 1.
                Min = Math.Min(Math.Ceiling(newValue * 1000) / 1000, Min);
                Max = Math.Max(Math.Truncate(newValue * 1000) / 1000, Max);
            }

            // This is set on every update, so a changed TotalPoints applies from the next sample.
            Data.MaxPoints = TotalPoints;
            Data.AddPoint(newValue);

            // Rendering is requested after the point is added, so the redraw includes it.
            Controller.RequestRender();
        }
    }
}
