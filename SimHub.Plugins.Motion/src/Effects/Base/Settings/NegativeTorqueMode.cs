/*
 * Disabled, Limited or Absolute; Disabled is the default value.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public enum NegativeTorqueMode { Disabled, Limited, Absolute }
