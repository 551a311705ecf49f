using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SerialDashWPF
{
    /// <summary>
    /// Represents the second version of the Letter class, which is used to display individual letters.
    /// </summary>
    public partial class Letter2 : UserControl
    {
        /// <summary>
        /// Colour of the segments that are on.
        /// </summary>
        private static SolidColorBrush on = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// Colour of the segments that are off.
        /// </summary>
        public SolidColorBrush bgColor = new SolidColorBrush(Color.FromRgb(18, 18, 18));

        /// <summary>
        /// Segments of the letter.
        /// </summary>
        private Rectangle[] segments;

        /// <summary>
        /// Gets or sets the base size of the segments.
        /// </summary>
        public int BaseSize
        {
            get
            {
                return Model.BaseSize;
            }

            set
            {
                Model.BaseSize = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Letter2"/> class.
        /// </summary>
        public Letter2()
        {
            InitializeComponent();

            // The order fixes the bit mapping: bit 0 is pb1 (top), then clockwise pb2 to pb6, bit
            // 6 is pb7 (middle) and bit 7 is pb8 (the point).
            segments = new Rectangle[]
            {
                pb1,
                pb2,
                pb3,
                pb4,
                pb5,
                pb6,
                pb7,
                pb8,
            };

            // This runs before Model exists, so only the segment fills may be touched here. Every
            // segment starts in the off colour.
            SetValue(0);

            Model = new LetterModel();
            this.DataContext = Model;
        }

        /// <summary>
        /// Model for the letter.
        /// </summary>
        public LetterModel Model { get; private set; }

        /// <summary>
        /// Sets the value of the segments based on the given value.
        /// </summary>
        /// <param name="value">The value representing the segments to be set.</param>
        public void SetValue(int value)
        {
            // Calls from other threads wait until the UI thread has painted the segments.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    SetValueInternal(value);
                });
            }
            else
            {
                SetValueInternal(value);
            }

            this.lastValue = value;
        }

        /// <summary>
        /// Last value of the display.
        /// </summary>
        private int lastValue;

        /// <summary>
        /// Sets the values of segment rectangles.
        /// </summary>
        private void SetValueInternal(int value)
        {
            // Any exception while painting is swallowed, which can leave segments partly updated.
            try
            {
                // The colour is read once per call, so a later bgColor change shows only on the
                // next SetValue.
                var color_Bg = this.bgColor;

                for (int i = 0; i < 8; i++)
                {
                    // This tests bit i, with masks 1 to 128, so only the low eight bits count. For
                    // example, 129 lights pb1 and pb8.
                    var val = (value & (int)Math.Pow(2, i)) > 0;
                    // The on brush is static and shared by every letter.
                    this.segments[i].Fill = val ? on : color_Bg;
                }
            }
            catch { }
        }
    }
}
