/*
 * Fills a block of matrix LEDs with colors produced by a JavaScript expression. SetResultBase
 * evaluates ContentFormula through the parent profile's engine into a color array and copies it
 * row by row into the matrix chosen by StartPositionMatrix. CreateResult places a Columns by Rows
 * area at the start position and clears it. Rows, Columns and ContentFormula raise change
 * notifications only when the assigned value differs from the stored one.
 */
using GameReaderCommon;

using System.Collections.Generic;
using System.Linq;
using System.Xaml;

using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
// using SimHub.Plugins.DataPlugins.RGBDriverCommon.Colors;
// using SimHub.Plugins.DataPlugins.RGBDriverCommon.FontAwesome;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.DataContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Renderers;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Quirks;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings.IO;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Help;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

using TaltaZa;
using TaltaZa.Extensions;

using Color = System.Drawing.Color;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers
{
    [ContainerMetadata(99, "Scripted content", "Javascript LEDs content generator", "Special", false, DeviceKind.Any)]
    public class ScriptedContentContainer : MatrixContainerBase, ILed_Multiple
    {
        /// <summary>
        /// The default script returns 64 color strings for an 8x8 checkerboard, which matches the
        /// default Rows and Columns; the two colors swap whenever Date.now() % 1000 crosses 500, so
        /// the pattern flips every half second.
        /// </summary>
        private ExpressionValue _contentFormula = new ExpressionValue()
        {
            UseJavascript = true,
            ForceJavascript = true,
            Expression = "var result = [];\r\nvar alternation = (Date.now() % 1000) > 500;\r\n\r\nfor(var row = 0;row <8;row++){\r\n\tfor(var col = 0;col<8;col++){\r\n\t\tresult.push((col%2==0 ^ row%2==0 ^ alternation) ?'#FFFF0000' : '#FF00FF00')\r\n\t}\r\n}\r\nreturn result;"
        };
        public ExpressionValue ContentFormula
        {
            get => _contentFormula;
            set
            {
                // Assigning an equal value raises no notification.
                if (Equals(_contentFormula, value))
                    return;
                _contentFormula = value;
                Notify(() => ContentFormula);
            }
        }

        protected override System.Windows.Controls.UserControl GetEditControl() => null;

        private int _rows = 8;
        public int Rows
        {
            get => _rows; set
            {
                if (_rows == value)
                    return;
                _rows = value;
                Notify(() => Rows);
            }
        }

        private int _columns = 8;
        public int Columns
        {
            get => _columns; set
            {
                if (_columns == value)
                    return;
                _columns = value;
                Notify(() => Columns);
            }
        }

        /// <summary>
        /// Always active, so content is rendered whatever the game data is.
        /// </summary>
        protected override bool IsActive(LedsGameData data)
        {
            return true;
        }

        public override MultiMatrixResult SetResultBase(LedsGameData data, MultiMatrixResult result, List<Settings.RGBMatrixProfile> includedFrom)
        {
            // If the formula cannot be parsed, an empty array is used and every cell below falls
            // back to black.
            var content = this.ParentProfile.NcalcEngine.ParseValueOrDefault(ContentFormula, new Color[0]);
            result.WithTarget(StartPositionMatrix - 1, (target) =>
            {
                for (int row = 0; row < Rows; row++)
                {
                    for (int col = 0; col < Columns; col++)
                    {
                        // Cells are read in row-major order, so with 8 columns, row 2, column 3
                        // takes index 19. Note the target is indexed [col, row]. Missing entries
                        // become black, and entries beyond Rows*Columns are ignored.
                        target[col, row] = content.ItemAtIndexOrDefault(row * Columns + col, Color.Black);                       
                    }
                }
            });
            return result;
        }

        public override MultiMatrixResult CreateResult(bool isEnabled)
        {
            // The start positions are 1-based settings, so each is reduced by one for the
            // zero-based result.
            return MatrixResultFactory.CreateResult(StartPositionX - 1, StartPositionY - 1, StartPositionMatrix - 1,
                (target) => target.Clear(Columns, Rows));
        }

        public override System.Windows.Controls.UserControl MainLedsEditor => new ScriptedContentContainerEditor() { Container = this, DataContext = this };

        public override void LoadDefaultSettings(DeviceKind deviceKind)
        {
        }

        protected override void SetDeviceKindInternal(DeviceKind deviceKind)
        {
        }
    }
}
