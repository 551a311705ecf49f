/*
 * Attribute describing a simulator variable: its name, unit, SimConnect data type, an epsilon and
 * an optional datum id.
 */
using System;

namespace SimHubFS.DataDefinition
{
    public class SimVarDescriptionAttribute : Attribute
    {
        /// <summary>
        /// DatumID defaults to uint.MaxValue both here and in the property initializer, so the
        /// parameterless constructor also leaves it at that value.
        /// </summary>
        public SimVarDescriptionAttribute(string Name, string Unit, SIMCONNECT_DATATYPE type, float fEpsilon =0, uint DatumID = uint.MaxValue)
        {
            this.Name = Name;
            this.Unit = Unit;
            this.Type = type;
            this.FEpsilon = fEpsilon;
            this.DatumID = DatumID;
        }

        public uint DatumID { get; set; } = uint.MaxValue;

        public SimVarDescriptionAttribute()
        {
        }


        public String Name { get; set; }

        public String Unit { get; set; }

        public SIMCONNECT_DATATYPE Type { get; set; }

        public float FEpsilon { get; set; }
    }
}
