using SerialDash;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SerialDashWPF
{
    /// <summary>
    /// Represents the second version of the display WPF control, which is a multi-digit letter display.
    /// </summary>
    public partial class DisplayWPF2 : UserControl
    {
        /// <summary>
        /// A boolean value indicating whether the text should be cut off at the maximum length of the display or not.
        /// </summary>
        private bool _Cut = false;

        /// <summary>
        /// An array of <see cref="Letter2"/> objects representing the individual letters on the display.
        /// </summary>
        private Letter2[] letters;

        /// <summary>
        /// The text to be displayed on the display.
        /// </summary>
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayWPF2"/> class.
        /// </summary>
        public DisplayWPF2()
        {
            InitializeComponent();

            // Index i is the i-th digit from the left, and SetText writes byte i of the font data
            // to it, so this order must match the panel's order.
            this.letters = new Letter2[]
            {
                displayLetter0,
                displayLetter1,
                displayLetter2,
                displayLetter3,
                displayLetter4,
                displayLetter5,
                displayLetter6,
                displayLetter7,
            };
        }

        /// <summary>
        /// Gets or sets the base size of the display.
        /// </summary>
        public int BaseSize
        {
            // All letters share one size because the setter writes every letter, so reading only
            // the first letter is enough.
            get { return this.letters.First().BaseSize; }
            set
            {
                foreach (var l in this.letters)
                {
                    l.BaseSize = value;
                }
            }
        }

        /// <summary>
        /// Dependency property for the text to be displayed on the display.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text),
                typeof(string),
                typeof(DisplayWPF2),
                new UIPropertyMetadata(string.Empty, TextChanged));

        /// <summary>
        /// Callback method for when the text property changes.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => (d as DisplayWPF2).SetText(e.NewValue as string);

        /// <summary>
        /// Gets or sets the text to be displayed on the display.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // SetValue fires TextChanged only when the value really changes. Bindings skip
                // this setter, so for bound text only the callback redraws.
                SetValue(TextProperty, value);
                SetText(value);
            }
        }

        /// <summary>
        /// Sets the background color of the display.
        /// </summary>
        public SolidColorBrush bgColor
        {
            set
            {
                // Each letter reads its colour only when it repaints, so a new colour shows on the
                // next SetText.
                foreach (var letter in letters)
                    letter.bgColor = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating whether to cut the text to the display's boundaries or not.
        /// </summary>
        public bool Cut
        {
            get
            {
                return this._Cut;
            }
            set
            {
                this._Cut = value;
                // The stored text stays null until the first SetText succeeds, so an empty string
                // is redrawn instead.
                this.SetText(this.text ?? "");
            }
        }

        /// <summary>
        /// Sets the text to be displayed on the display.
        /// </summary>
        /// <param name="text">The text to be displayed.</param>
        public void SetText(string text)
        {
            try
            {
                // Dispatcher processing is suspended while the eight letters are rewritten, so no
                // layout or render runs with only some digits updated.
                using (this.Dispatcher.DisableProcessing())
                {
                    if (!this.Cut)
                    {
                        // This path always reads data[0] to data[7]. A shorter array throws, and
                        // the exception is logged below with the earlier letters already changed.
                        byte[] data = SerialDashController.getDataFromDefaultFont(text, false);
                        for (int i = 0; i < 8; i++)
                        {
                            this.letters[i].SetValue(data[i]);
                        }
                    }
                    else
                    {
                        // There is one entry per shown digit. Letters past the data are cleared
                        // and collapsed, so the control shrinks to the text. Entries past eight
                        // are ignored.
                        var data = SerialDashController.getUncutDataFromDefaultFont(text);
                        for (int i = 0; i < this.letters.Length; i++)
                        {
                            if (data.Count > i)
                            {
                                this.letters[i].SetValue(data[i]);
                                this.letters[i].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                this.letters[i].SetValue(0);
                                this.letters[i].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                // The text is stored only after a successful draw, so toggling Cut re-applies the
                // last text that rendered.
                this.text = text;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed. The display keeps whatever letters were set
                // before the failure.
                SimHub.Logging.Current.Error("Can't format text " + e.ToString());
            }
        }
    }
}
