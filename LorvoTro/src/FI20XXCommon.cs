using System;
using System.Collections.Generic;

namespace LorvoTro
{
    public static class FI20XXCommon
    {
        /// <summary>
        /// Returns the names of enum members whose bits overlap buttonStatus, in Enum.GetValues
        /// order; e.g. members A = 1 and B = 4 with status 5 give ["A", "B"], and a zero-valued
        /// member never matches.
        /// </summary>
        public static List<string> GetGameReportedPressedButtons<T>(uint buttonStatus) where T : Enum
        {
            var list = new List<string>();
            foreach (var value in Enum.GetValues(typeof(T)))
                if ((Convert.ToUInt32(value) & buttonStatus) > 0)
                    list.Add(value.ToString());
            return list;
        }
    }

}
