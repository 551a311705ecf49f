// Written for the game readers: the readers set members that GameReaderCommon keeps
// internal (StatusDataBase.CurrentLapTime, FeedbackCapabilities.SuspensionVelocityPartial, and
// FeedbackData.GroundSpeed/TCActive/ABSActive, which the manager sets again after GD_FeedbackData).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RfactorReader")]
[assembly: InternalsVisibleTo("PCarsSharedMemory")]
