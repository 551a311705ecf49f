namespace SimHubFS.DataDefinition
{
    /// <summary>
    /// The simulator's data types a variable can be requested as, in the simulator's numbering.
    /// </summary>
    public enum SIMCONNECT_DATATYPE
    {
        INT32 = 1,
        FLOAT32 = 3,
        FLOAT64 = 4,
        STRING256 = 9
    }
}
