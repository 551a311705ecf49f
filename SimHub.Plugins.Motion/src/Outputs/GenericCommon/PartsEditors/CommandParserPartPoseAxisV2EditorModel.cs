/*
 * Editor model for the custom format pose axis part. It reuses every setting of the base model and
 * adds endianness, which the base ignores. Both conversions run through the base class and then
 * copy field by field into the V2 type, so the base's rules for nulls and defaults apply
 * unchanged.
 */
#region
using System.Windows.Controls;

using WelraLix;
#endregion

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartPoseAxisV2EditorModel : CommandParserPartPoseAxisEditorModel
    {
        public override string DisplayName => "Pose axis output (Custom format)";
        /// <summary>
        /// True turns on the byte preview in the editor control.
        /// </summary>
        public override bool SupportsCustomEndianness => true;
        public override Control EditControl => new CommandParserPartPoseAxisEditorUI { EditorModel = this };
        /// <summary>
        /// The legacy part is built first so the null rules for unit, clamp, map and string
        /// settings come from the base; every field is then copied into a V2 part and Endianness is
        /// added.
        /// </summary>
        public override ICommandParserPart ToCommandParserPart()
        {
            var part = (CommandParserPartPoseAxis)base.ToCommandParserPart();
            return new CommandParserPartPoseAxisV2
            {
                Owner = part.Owner,
                Target = part.Target,
                Axis = part.Axis,
                ReverseDirection = part.ReverseDirection,
                TargetUnit = part.TargetUnit,
                ClampMin = part.ClampMin,
                ClampMax = part.ClampMax,
                MapSrcMin = part.MapSrcMin,
                MapSrcMax = part.MapSrcMax,
                MapDstMin = part.MapDstMin,
                MapDstMax = part.MapDstMax,
                PartFormat = part.PartFormat,
                StringFormat = part.StringFormat,
                RoundingDigits = part.RoundingDigits,
                Endianness = Endianness
            };
        }
        /// <summary>
        /// Hides the base factory rather than overriding it. The base factory supplies the
        /// defaults, and ConvertTo is listed after Axis so the Axis setter's unit check cannot
        /// replace it. Endianness is read from the part because the base factory does not load it.
        /// </summary>
        public static new CommandParserPartPoseAxisV2EditorModel FromCommandParserPartPoseAxis(CommandParserPartPoseAxisV2 part)
        {
            var model = CommandParserPartPoseAxisEditorModel.FromCommandParserPartPoseAxis(part);
            return new CommandParserPartPoseAxisV2EditorModel
            {
                Owner = model.Owner,
                Target = model.Target,
                Axis = model.Axis,
                ConvertTo = model.ConvertTo,
                ReverseDirection = model.ReverseDirection,
                Clamp = model.Clamp,
                ClampMin = model.ClampMin,
                ClampMax = model.ClampMax,
                MapValue = model.MapValue,
                MapSrcMin = model.MapSrcMin,
                MapSrcMax = model.MapSrcMax,
                MapDstMin = model.MapDstMin,
                MapDstMax = model.MapDstMax,
                PartFormat = model.PartFormat,
                StringFormat = model.StringFormat,
                RoundingDigits = model.RoundingDigits,
                Endianness = part.Endianness
            };
        }
    }
}
