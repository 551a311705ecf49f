/*
 * Bit flags named Local, Global and Embedded, each its own bit, so any mix combines with bitwise
 * OR; None is zero.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    [Flags]
    public enum  JsExtensionsLoading
    {
        None = 0,
        Local = 0x01,
        Global = 0x02,
        Embedded = 0x04,
    }
}
