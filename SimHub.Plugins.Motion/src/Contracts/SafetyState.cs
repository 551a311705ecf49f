namespace SimHub.Plugins.Motion.Contracts;

/// <summary>
/// All states that can put actuators in a safe state
/// </summary>
public enum SafetyState
{
    None, 
    EStopped
}
