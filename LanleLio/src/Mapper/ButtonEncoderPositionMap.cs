/*
 * A button mapping that also carries an encoder index, an encoder position and a second button
 * logical index, all fixed at construction. Explode yields one fresh copy holding these same
 * values and the ColorFilter, so code that changes the yielded primitive, such as shifting its
 * LogicalIdx, leaves this instance untouched.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace LanleLio.Mapper
{
    [DebuggerDisplay("Button, logical idx : {LogicalIdx} (Encoder pos : {EncoderPosition}, alternate color idx : {SelectedSourceButtonLogicalIndex}")]
    public class ButtonEncoderPositionMap : ButtonMap
    {
        public ButtonEncoderPositionMap(int logicalIdx, int encoderIndex, int encoderPosition, int selectedSourceButtonLogicalIndex) : base(logicalIdx)
        {
            EncoderIndex = encoderIndex;
            EncoderPosition = encoderPosition;
            SelectedSourceButtonLogicalIndex = selectedSourceButtonLogicalIndex;
        }
        public int EncoderIndex { get; }
        public int EncoderPosition { get; }
        public int SelectedSourceButtonLogicalIndex { get; }
        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new ButtonEncoderPositionMap(LogicalIdx, EncoderIndex, EncoderPosition, SelectedSourceButtonLogicalIndex)
            {
                ColorFilter = ColorFilter
            };
        }
    }
}
