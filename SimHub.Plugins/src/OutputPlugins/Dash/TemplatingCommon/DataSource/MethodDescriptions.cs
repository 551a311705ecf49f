/*
 * Descriptors that pair a property name and description with a delegate that computes that
 * property from an Opponent.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.DataSource;

using System;
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

public class MethodDescriptionOpponent
{
    public string PropertyDescription { get; internal set; }
    public string PropertyName { get; internal set; }
    public Func<NCalcEngineBase, Opponent, object> Method { get; internal set; }
    public bool Deprecated { get; internal set; } = false;
}

public class MethodDescriptionOpponentSector
{
    public string PropertyDescription { get; internal set; }
    public string PropertyName { get; internal set; }
    /// <summary>
    /// This delegate takes an Opponent, an int and a bool, while the opponent variant also receives
    /// the NCalcEngineBase.
    /// </summary>
    public Func<Opponent, int, bool, object> Method { get; internal set; }
}
