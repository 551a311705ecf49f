/*
 * Two traction loss modes; TractionLoss is the default value.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public enum TractionLossMode { TractionLoss, LateralVelocity }
