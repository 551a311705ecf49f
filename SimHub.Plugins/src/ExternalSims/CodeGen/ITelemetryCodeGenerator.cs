/*
 * Turns an external sim manifest into source text for the language it reports.
 */
namespace SimHub.Plugins.ExternalSims.CodeGen
{
    public interface ITelemetryCodeGenerator
    {
        string Language { get; }

        string Generate(ExternalSimManifest manifest);
    }
}
