/*
 * Constants holds three integer limits, and RennsportWrap bundles the six blocks that
 * RennsportSharedMemoryReader.GetData reads in one call, one field per block.
 */
namespace GSIReader.Rennsport.Models
{
    public class Constants
    {
        public const int RENNSPORT_API_MEMORY_MAX_CARS = 24;
        public const int RENNSPORT_API_MEMORY_MAX_PENALTIES = 15;
        public const int RENNSPORT_API_MEMORY_MAX_SECTORS = 9;
    }

    public class RennsportWrap
    {
        public FRennsportAPIMemoryStartSequenceUpdateData StartSequence;
        public FRennsportAPIMemoryEntryListUpdateData EntryList;
        public FRennsportAPIMemoryCarLiveUpdateData CarLive;
        public FRennsportAPIMemoryGameplayStageInfoUpdateData StageInfo;
        public FRennsportAPIMemoryGameplayStageLiveUpdateData StageLive;
        public FTelemetryPoint TelemetryPoint;
    }
}
