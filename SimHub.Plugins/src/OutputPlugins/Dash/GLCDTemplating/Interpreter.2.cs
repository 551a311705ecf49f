namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Indicate the type of interpreter for expressions
    /// </summary>
    public enum Interpreter
    {
        /// <summary>
        /// Enum names may be persisted, so renaming a member can break stored templates.
        /// </summary>
        NCalc,
        Javascript
    }
}
