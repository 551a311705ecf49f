/*
 * Shows a preview of one or more LED matrices by turning a MultiMatrixResult frame into a
 * MultipleMatrixPreviewModel that MainGrid binds to. AllowMultipleMatrixes, MinForcedMatrix,
 * MatrixResult and DeviceKind share one static callback, and a change to any of them rebuilds the
 * model. The remaining dependency properties only hold styling values. The callback sets how many
 * matrix models there are, sizes each matrix's LED list for the device layout, and copies the
 * frame colors into the LEDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logica di interazione per MatrixPreview.xaml
    /// </summary>
    public partial class MatrixPreview : UserControl
    {
        public static readonly DependencyProperty AllowMultipleMatrixesProperty = DependencyProperty.Register(
            "AllowMultipleMatrixes", typeof(bool), typeof(MatrixPreview), new PropertyMetadata(true, changedCallBack)
        );
        public static readonly DependencyProperty DefaultLedBackgroundProperty = DependencyProperty.Register(
            "DefaultLedBackground", typeof(Brush), typeof(MatrixPreview), new PropertyMetadata(Brushes.Transparent)
        );
        public static readonly DependencyProperty LedBorderThicknessProperty = DependencyProperty.Register(
            "LedBorderThickness", typeof(int), typeof(MatrixPreview), new PropertyMetadata(2)
        );
        /// <summary>
        /// Defaults to 0, but changedCallBack overwrites it with the layout's column count (8 or
        /// 4), so a value set from outside lasts only until the next rebuild.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            "Columns", typeof(int), typeof(MatrixPreview), new PropertyMetadata(0)
        );
        public static readonly DependencyProperty LedCornerRadiusProperty = DependencyProperty.Register(
            "LedCornerRadius", typeof(int), typeof(MatrixPreview), new PropertyMetadata(4)
        );
        public static readonly DependencyProperty MinForcedMatrixProperty = DependencyProperty.Register(
            "MinForcedMatrix", typeof(int), typeof(MatrixPreview), new PropertyMetadata(0, changedCallBack)
        );
        public static readonly DependencyProperty LedSizeProperty = DependencyProperty.Register(
            "LedSize", typeof(int), typeof(MatrixPreview), new PropertyMetadata(16)
        );
        /// <summary>
        /// The default is a single object from MatrixResultFactory.CreateResult(), so every
        /// MatrixPreview that keeps the default shares that same instance.
        /// </summary>
        public static readonly DependencyProperty MatrixResultProperty = DependencyProperty.Register(
            "MatrixResult", typeof(MultiMatrixResult), typeof(MatrixPreview), new PropertyMetadata(MatrixResultFactory.CreateResult(), changedCallBack)
        );
        public static readonly DependencyProperty DeviceKindProperty = DependencyProperty.Register(
            "DeviceKind", typeof(DeviceKind), typeof(MatrixPreview), new PropertyMetadata(DeviceKind.Matrix8x8, changedCallBack)
        );

        public MatrixPreview()
        {
            this.InitializeComponent();

            this.Model = new MultipleMatrixPreviewModel();
            // Bindings inside MainGrid read the matrix and LED collections from this model, which
            // exists from construction onward.
            this.MainGrid.DataContext = this.Model;
        }

        public bool AllowMultipleMatrixes
        {
            get => (bool)this.GetValue(AllowMultipleMatrixesProperty);
            set => this.SetValue(AllowMultipleMatrixesProperty, value);
        }


        public MultiMatrixResult MatrixResult
        {
            get => (MultiMatrixResult)this.GetValue(MatrixResultProperty);
            set => this.SetValue(MatrixResultProperty, value);
        }

        public int LedBorderThickness
        {
            get => (int)this.GetValue(LedBorderThicknessProperty);
            set => this.SetValue(LedBorderThicknessProperty, value);
        }

        /// <summary>
        /// A plain CLR property rather than a dependency property, so it cannot be the target of a
        /// WPF binding.
        /// </summary>
        public bool InstantPreviewResize { get; set; }

        public Brush DefaultLedBackground
        {
            get => (Brush)this.GetValue(DefaultLedBackgroundProperty);
            set => this.SetValue(DefaultLedBackgroundProperty, value);
        }

        public int Columns
        {
            get => (int)this.GetValue(ColumnsProperty);
            set => this.SetValue(ColumnsProperty, value);
        }

        public int LedCornerRadius
        {
            get => (int)this.GetValue(LedCornerRadiusProperty);
            set => this.SetValue(LedCornerRadiusProperty, value);
        }

        public int LedSize
        {
            get => (int)this.GetValue(LedSizeProperty);
            set => this.SetValue(LedSizeProperty, value);
        }

        public int MinForcedMatrix
        {
            get => (int)this.GetValue(MinForcedMatrixProperty);
            set => this.SetValue(MinForcedMatrixProperty, value);
        }

        public DeviceKind DeviceKind
        {
            get => (DeviceKind)this.GetValue(DeviceKindProperty);
            set => this.SetValue(DeviceKindProperty, value);
        }

        /// <summary>
        /// Rebuilds the preview model in place and keeps existing matrix and LED model objects
        /// where the counts allow it.
        /// </summary>
        private static void changedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MatrixPreview preview = d as MatrixPreview;

            // When MatrixResult or its GetResults() is null, four null slots are used, so no
            // matrix counts as filled and MinForcedMatrix alone decides the count.
            List<MatrixResult> matrixResults = preview.MatrixResult?.GetResults()?.ToList();
            if (matrixResults == null)
            {
                matrixResults = new List<MatrixResult>
                    {
                        null,
                        null,
                        null,
                        null
                    };
            }

            // The count runs up to the last non-null frame, so null gaps before it still get a
            // matrix. For example, results [a, null, b, null] give index 2, so 3 matrices. With
            // all entries null this gives 0.
            int actualMatrix = matrixResults.FindLastIndex(i => i != null) + 1;
            int finalMatrixNumber = Math.Max(actualMatrix, preview.MinForcedMatrix);

            // Matrix models are added and removed only at the end, so those that remain keep their
            // identity and bindings.
            while (preview.Model.Matrixes.Count < finalMatrixNumber)
            {
                preview.Model.Matrixes.Add(new MatrixPreviewModel());
            }

            while (preview.Model.Matrixes.Count > finalMatrixNumber)
            {
                preview.Model.Matrixes.RemoveAt(preview.Model.Matrixes.Count - 1);
            }

            foreach (var matrix in preview.Model.Matrixes)
            {
                matrix.AllowMultipleMatrixes = preview.AllowMultipleMatrixes;
            }

            for (int i = 0; i < finalMatrixNumber; i++)
            {
                MatrixResult matrixFrame = matrixResults[i];
                MatrixPreviewModel finalMatrix = preview.Model.Matrixes[i];

                // Matrix names start at 1, not 0.
                finalMatrix.MatrixName = (i + 1).ToString();

                // Every DeviceKind except PSP gets the 8×8 layout with 64 LEDs. PSP uses 4 columns
                // by 5 rows, which is 20 LEDs.
                int columns = 8;
                int rows = 8;
                int totalLeds = 64;
                if (preview.DeviceKind == DeviceKind.PSP)
                {
                    columns = 4;
                    rows = 5;
                    totalLeds = 20;
                }

                while (finalMatrix.Leds.Count < totalLeds)
                {
                    finalMatrix.Leds.Add(new LedModel());
                }

                while (finalMatrix.Leds.Count > totalLeds)
                {
                    // Extra LEDs are removed from the front of the list, not the end.
                    finalMatrix.Leds.RemoveAt(0);
                }

                // This is set inside the loop but is the same for every matrix, because all of
                // them share the one DeviceKind.
                preview.Columns = columns;

                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        // Frame coordinates are the LED coordinates shifted by the frame's
                        // position. For example, with PositionX 2, LED column 5 reads frame column
                        // 3. A missing frame shows as transparent.
                        Color renderColor = matrixFrame == null ?
                            Color.Transparent :
                            matrixFrame[column - matrixFrame.PositionX, row - matrixFrame.PositionY];

                        // LEDs are stored row by row at column + row * columns, so in the PSP
                        // layout row 2, column 3 is index 11. Comparing ARGB values against the
                        // stored OriginalColor means only LEDs whose color actually changed get
                        // updated.
                        if (!renderColor.ToArgb().Equals(finalMatrix.Leds[column + (row * columns)].OriginalColor.ToArgb()))
                        {
                            finalMatrix.Leds[column + (row * columns)].OriginalColor = renderColor;
                            finalMatrix.Leds[column + (row * columns)].Color = ToWPFColor(renderColor);
                        }
                    }
                }
            }
        }

        public MultipleMatrixPreviewModel Model { get; }

        /// <summary>
        /// Copies the alpha, red, green and blue channels one to one from the System.Drawing color
        /// into a WPF media color.
        /// </summary>
        public static System.Windows.Media.Color ToWPFColor(System.Drawing.Color originalColor)
        {
            return System.Windows.Media.Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
        }
    }
}
