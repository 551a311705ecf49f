/*
 * Drives a live chart of one formula. A render-priority DispatcherTimer started in the constructor
 * calls Update about every 16 ms. Update evaluates Formula with the NCalc engine (0 as the
 * default), widens Min and Max when AutoBounds is on, and appends the value to Data, capped at
 * TotalPoints. It then asks Controller to render. Ticks continue until Dispose stops the timer.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;

namespace SimHub.Plugins.UI
{
    public class MainViewModel : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public SimpleStreamChartPointsCollection Data { get; set; } = new SimpleStreamChartPointsCollection();

        public AdvancedChartRenderController Controller { get; set; } = new AdvancedChartRenderController();
        public double Min { get; set; } = -1;
        public double Max { get; set; } = 1;
        public bool AutoBounds { get; set; } = true;
        public IFormulaEngine engine = new NCalcEngineBase();

        public MainViewModel()
        {
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(16);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private readonly DispatcherTimer timer;

        private void Timer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        public int TotalPoints { get; set; } = 400;

        public ExpressionValue Formula { get; set; }

        private void Update()
        {
            var val = engine.ParseValueOrDefault(Formula, 0);
            if (AutoBounds)
            {
                // Bounds only grow and are rounded toward zero to three decimals, so they never
                // lie past the value: val = 2.3456 gives Truncate(2345.6)/1000 = 2.345 for Max,
                // and val = -1.23456 gives Ceiling(-1234.56)/1000 = -1.234 for Min.
                Min = Math.Min(Math.Ceiling(val * 1000) / 1000, Min);
                Max = Math.Max(Math.Truncate(val * 1000) / 1000, Max);
            }

            Data.MaxPoints = TotalPoints;
            Data.AddPoint(val);
            Controller.RequestRender();
        }

        public void Dispose()
        {
            timer.Stop();
        }
    }
}
