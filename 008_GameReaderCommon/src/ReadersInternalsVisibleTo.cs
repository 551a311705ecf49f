// Written for the game readers (issue 8): the readers set members that GameReaderCommon keeps
// internal (StatusDataBase.CurrentLapTime, FeedbackCapabilities.SuspensionVelocityPartial).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RfactorReader")]
