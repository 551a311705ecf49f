/*
 * Runs RDS The Official Drift Video Game on the unchanged Furidashi manager and reader.
 */
namespace GSIReader.Furidashi
{
    public class RDSTheOfficialDriftVideoGame : FuridashiManager
    {
        public RDSTheOfficialDriftVideoGame() { }
    }
}
