/*
 * Holds one nullable relative file path for a process detection file check.
 */
namespace SimHub.Plugins.ExternalSims
{
    public class ExternalGameProcessDetectionFileCheck
    {
        public string? FileRelativePath { get; set; }
    }
}
