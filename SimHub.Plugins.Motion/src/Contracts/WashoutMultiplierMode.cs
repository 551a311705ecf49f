/*
 * Three washout multiplier modes; Soft is the default value.
 */
namespace SimHub.Plugins.Motion.Contracts;

public enum WashoutMultiplierMode { Soft, Strong, Extreme }
