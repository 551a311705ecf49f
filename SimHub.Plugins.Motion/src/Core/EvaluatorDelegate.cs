/*
 * Delegate mapping a candidate double, named guess, to a double result.
 */
namespace SimHub.Plugins.Motion.Core;

public delegate double EvaluatorDelegate(double guess);
