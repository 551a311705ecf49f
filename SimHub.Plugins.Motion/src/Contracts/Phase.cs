/*
 * Three-state enum; None is the default value, ahead of ExitPark and BeforePark.
 */
namespace SimHub.Plugins.Motion.Contracts;

public enum Phase { None, ExitPark, BeforePark }
