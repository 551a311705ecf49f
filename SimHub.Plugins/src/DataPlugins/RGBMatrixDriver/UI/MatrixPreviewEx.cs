// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Abstract; (a namespace no file declares; nothing of it is used)
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Keeps a MultipleMatrixPreviewModel in step with MatrixResult. Whenever one of four watched
    /// properties changes, it resizes the matrix and LED lists and copies each LED colour into the
    /// model.
    /// </summary>
    public class MatrixPreviewEx : Control
    {
        /// <summary>
        /// Only AllowMultipleMatrixes, DeviceKind, MatrixResult and MinForcedMatrix run
        /// changedCallBack. Changing Columns, LedSize or the other look properties never rebuilds
        /// Model.
        /// </summary>
        public static readonly DependencyProperty AllowMultipleMatrixesProperty
            = DependencyProperty.Register("AllowMultipleMatrixes", typeof(bool), typeof(MatrixPreviewEx),
                new PropertyMetadata(true, new PropertyChangedCallback(changedCallBack)));

        /// <summary>
        /// changedCallBack overwrites this with the column count of DeviceKind. It stays 0 until a
        /// watched property first changes.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty
            = DependencyProperty.Register("Columns", typeof(int), typeof(MatrixPreviewEx),
                new PropertyMetadata(0));

        public static readonly DependencyProperty DefaultLedBackgroundProperty
            = DependencyProperty.Register("DefaultLedBackground", typeof(Brush), typeof(MatrixPreviewEx),
                new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty DeviceKindProperty
            = DependencyProperty.Register("DeviceKind", typeof(DeviceKind), typeof(MatrixPreviewEx),
                new PropertyMetadata(DeviceKind.Matrix8x8, new PropertyChangedCallback(changedCallBack)));

        public static readonly DependencyProperty InstantPreviewResizeProperty
            = DependencyProperty.Register("InstantPreviewResize", typeof(bool), typeof(MatrixPreviewEx),
                new PropertyMetadata(false));

        public static readonly DependencyProperty LedBorderThicknessProperty
            = DependencyProperty.Register("LedBorderThickness", typeof(int), typeof(MatrixPreviewEx),
                new PropertyMetadata(2));

        public static readonly DependencyProperty LedCornerRadiusProperty
            = DependencyProperty.Register("LedCornerRadius", typeof(int), typeof(MatrixPreviewEx),
                new PropertyMetadata(4));

        public static readonly DependencyProperty LedSizeProperty
            = DependencyProperty.Register("LedSize", typeof(int), typeof(MatrixPreviewEx),
                new PropertyMetadata(16));

        /// <summary>
        /// The factory is called once, when the property is registered. Its result is the default
        /// value shared by every instance that never sets MatrixResult.
        /// </summary>
        public static readonly DependencyProperty MatrixResultProperty
            = DependencyProperty.Register("MatrixResult", typeof(MultiMatrixResult), typeof(MatrixPreviewEx),
                new PropertyMetadata(MatrixResultFactory.CreateResult(), new PropertyChangedCallback(changedCallBack)));

        /// <summary>
        /// Sets the lowest number of matrix models to show, even when the trailing result slots are
        /// null.
        /// </summary>
        public static readonly DependencyProperty MinForcedMatrixProperty
            = DependencyProperty.Register("MinForcedMatrix", typeof(int), typeof(MatrixPreviewEx),
                new PropertyMetadata(0, new PropertyChangedCallback(changedCallBack)));

        /// <summary>
        /// The default is null. Each instance gets its own model in the constructor, because
        /// changedCallBack reads Model.Matrixes without a null check.
        /// </summary>
        public static readonly DependencyProperty ModelProperty
            = DependencyProperty.Register("Model", typeof(MultipleMatrixPreviewModel), typeof(MatrixPreviewEx),
                new PropertyMetadata(null));

        static MatrixPreviewEx()
        {
            // Makes WPF resolve this control's default style by this type rather than by Control,
            // so its look comes from a theme style keyed to MatrixPreviewEx.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MatrixPreviewEx), new FrameworkPropertyMetadata(typeof(MatrixPreviewEx)));
        }        

        public MatrixPreviewEx()
        {
            // Property callbacks do not fire for default values, so this model stays empty until a
            // watched property is first set.
            Model = new MultipleMatrixPreviewModel();
        }

        public bool AllowMultipleMatrixes
        {
            get { return (bool)GetValue(AllowMultipleMatrixesProperty); }
            set { SetValue(AllowMultipleMatrixesProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public Brush DefaultLedBackground
        {
            get { return (Brush)GetValue(DefaultLedBackgroundProperty); }
            set { SetValue(DefaultLedBackgroundProperty, value); }
        }

        public DeviceKind DeviceKind
        {
            get { return (DeviceKind)GetValue(DeviceKindProperty); }
            set { SetValue(DeviceKindProperty, value); }
        }

        public bool InstantPreviewResize
        {
            get { return (bool)GetValue(InstantPreviewResizeProperty); }
            set { SetValue(InstantPreviewResizeProperty, value); }
        }

        public int LedBorderThickness
        {
            get { return (int)GetValue(LedBorderThicknessProperty); }
            set { SetValue(LedBorderThicknessProperty, value); }
        }

        public int LedCornerRadius
        {
            get { return (int)GetValue(LedCornerRadiusProperty); }
            set { SetValue(LedCornerRadiusProperty, value); }
        }

        public int LedSize
        {
            get { return (int)GetValue(LedSizeProperty); }
            set { SetValue(LedSizeProperty, value); }
        }

        public MultiMatrixResult MatrixResult
        {
            get { return (MultiMatrixResult)GetValue(MatrixResultProperty); }
            set { SetValue(MatrixResultProperty, value); }
        }

        public int MinForcedMatrix
        {
            get { return (int)GetValue(MinForcedMatrixProperty); }
            set { SetValue(MinForcedMatrixProperty, value); }
        }

        public MultipleMatrixPreviewModel Model
        {
            get { return (MultipleMatrixPreviewModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public static System.Windows.Media.Color ToWPFColor(System.Drawing.Color originalColor)
        {
            // Copies the alpha, red, green and blue bytes one for one. A colour with alpha 0 stays
            // fully transparent in WPF.
            return System.Windows.Media.Color.FromArgb(originalColor.A, originalColor.R, originalColor.G, originalColor.B);
        }


        /// <summary>
        /// Rebuilds Model from the current property values. It works out how many matrices are
        /// needed, trims or pads Model.Matrixes to that count, then fills each matrix's LED list
        /// from the matching MatrixResult slot. Only LEDs whose colour differs are written.
        /// </summary>
        private static void changedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type's properties, so d is always a
            // MatrixPreviewEx here.
            MatrixPreviewEx previewEx = d as MatrixPreviewEx;
            // When there is no result, or it yields no list, four null slots stand in. All-null
            // slots give FindLastIndex -1, so the needed count falls back to MinForcedMatrix.
            List<MatrixResult> results = previewEx.MatrixResult?.GetResults()?.ToList() ?? 
                                         new List<MatrixResult> { null, null, null, null};

            // Check the highest matrix index that is being set by the user
            int requiredMatrixes = Math.Max(results.FindLastIndex((i) => i != null) + 1, previewEx.MinForcedMatrix);

            // Resize the results to match 1-4 matrixes based on last position being used
            while (previewEx.Model.Matrixes.Count < requiredMatrixes)
                previewEx.Model.Matrixes.Add(new MatrixPreviewModel());

            // Extra models are removed from the end so lower-indexed matrices keep their LEDs. For
            // example, results whose last non-null slot is index 2 with MinForcedMatrix 0 need 3
            // models, so a fourth existing model is dropped.
            while (previewEx.Model.Matrixes.Count > requiredMatrixes)
                previewEx.Model.Matrixes.RemoveAt(previewEx.Model.Matrixes.Count - 1);

            // Make sure all matrixes match the state of multiple matrix support
            foreach (MatrixPreviewModel matrixModel in previewEx.Model.Matrixes)
                matrixModel.AllowMultipleMatrixes = previewEx.AllowMultipleMatrixes;

            // Set LEDs values for each matrix
            for (int pos = 0; pos < requiredMatrixes; pos++)
            {
                // A null slot is still shown as a matrix, but every LED in it becomes transparent.
                MatrixResult matrixResult = results[pos];
                MatrixPreviewModel matrixModel = previewEx.Model.Matrixes[pos];
                // Names are 1-based positions: slot 0 shows as "1".
                matrixModel.MatrixName = (pos + 1).ToString();

                int deviceColumns = 8;
                int deviceRows = 8;
                int deviceLeds = 64;

                // The LED count is columns times rows. For example, 8 columns by 8 rows give 64
                // LEDs.
                deviceColumns = MatrixContainerBase.GetDeviceColumns(previewEx.DeviceKind);
                deviceRows = MatrixContainerBase.GetDeviceRows(previewEx.DeviceKind);
                deviceLeds = deviceColumns * deviceRows;

                // Resize the LEDs to match the device configuration
                while (matrixModel.Leds.Count < deviceLeds)
                    matrixModel.Leds.Add(new LedModel());

                // Surplus LEDs are removed from the front. The remaining ones shift index and are
                // then checked again against the new colours below.
                while (matrixModel.Leds.Count > deviceLeds)
                    matrixModel.Leds.RemoveAt(0);

                // Every matrix uses the same DeviceKind, so each pass writes the same value.
                // Columns has no callback, so this does not call changedCallBack again.
                previewEx.Columns = deviceColumns;

                // LEDs are stored row by row at index x + y * columns. With 8 columns, x 3 and y 2
                // map to index 19.
                for (int yIndex = 0; yIndex < deviceRows; yIndex++)
                {
                    for (int xIndex = 0; xIndex < deviceColumns; xIndex++)
                    {
                        // The result is read relative to its own offset. With PositionX 2, device
                        // column 5 reads result column 3.
                        System.Drawing.Color posColor =
                            matrixResult == null
                                ? System.Drawing.Color.Transparent
                                : matrixResult[xIndex - matrixResult.PositionX, yIndex - matrixResult.PositionY];

                        // Comparing ToArgb values treats a named colour and an equal ARGB colour
                        // as the same. Color.Equals would not, and would cause needless rewrites.
                        if (!posColor.ToArgb().Equals(matrixModel.Leds[xIndex + yIndex * deviceColumns].OriginalColor.ToArgb()))
                        {
                            // OriginalColor keeps the System.Drawing value for the next
                            // comparison, and Color holds the WPF copy converted from it.
                            matrixModel.Leds[xIndex + yIndex * deviceColumns].OriginalColor = posColor;
                            matrixModel.Leds[xIndex + yIndex * deviceColumns].Color = ToWPFColor(posColor);
                        }
                    }
                }
            }
        }
    }
}
