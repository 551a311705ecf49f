/*
 * Builds a physical mapper by recording, for each physical position, which logical button or LED
 * drives it, then laying these out as an array indexed by physical position. The Add methods
 * return the builder for chaining, and entries added after Build do not reach a mapper it already
 * returned.
 */
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace LanleLio.Mapper
{
    public class ReverseMapBuilder
    {
        Dictionary<int, IMap> mapping = new Dictionary<int, IMap>();


        public ReverseMapBuilder AddButton(int logicalPosition, params int[] physicalPositions)
        {
            foreach (var physicalPosition in physicalPositions)
            {
                // A physical position may be claimed only once across buttons and LEDs, and the
                // exception leaves any positions added earlier in the same call in place.
                if (mapping.ContainsKey(physicalPosition)) throw new Exception("Duplicate position");
                mapping[physicalPosition] = new ButtonMap(logicalPosition);
            }
            return this;
        }
        public ReverseMapBuilder AddButtonRange(int logicalPosition, int physicalPositionStart, int physicalPositionEnd)
        {
            foreach (var physicalPosition in MathExtensions.EnumerateRange(physicalPositionStart, physicalPositionEnd))
            {
                AddButton(logicalPosition, physicalPosition);
            }
            return this;
        }
        public ReverseMapBuilder AddLed(int logicalPosition, params int[] physicalPositions)
        {
            foreach (var physicalPosition in physicalPositions)
            {
                if (mapping.ContainsKey(physicalPosition)) throw new Exception("Duplicate position");
                mapping[physicalPosition] = new LedMap(logicalPosition);
            }
            return this;
        }
        /// <summary>
        /// Logical indices rise by one per physical position, in the order the range yields them: a
        /// start of 0 over positions 5 then 6 maps 5 to LED 0 and 6 to LED 1.
        /// </summary>
        public ReverseMapBuilder AddTelemetryRow(int logicalPositionStart, int physicalPositionStart, int physicalPositionEnd)
        {
            foreach (var physicalPosition in MathExtensions.EnumerateRange(physicalPositionStart, physicalPositionEnd))
            {
                AddLed(logicalPositionStart, physicalPosition);
                logicalPositionStart++;
            }
            return this;
        }


        public IPhysicalMapper Build()
        {
            // The array reaches the highest physical position plus one, with gaps filled by
            // IgnoreMap: positions 0 and 3 give four slots, with 1 and 2 ignored.
            var numberOfPositions = mapping.MaxOrDefault(i => i.Key + 1);
            var items = new IMap[numberOfPositions];
            for (int i = 0; i < numberOfPositions; i++)
            {
                items[i] = mapping.GetValueOrBuildDefault(i, () => new IgnoreMap());
            }
            return new PhysicalMapper(items);
        }

    }
}
