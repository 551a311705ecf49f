/*
 * Axis movement directions: none, min to max, max to min, or from center toward either end; None
 * is 0.
 */
using CircularGauge;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.UI.Axis
{
    public enum AxisMovement
    {
        None,
        MinToMax,
        MaxToMin,
        CenterToMinimum,
        CenterToMax
    }
}
