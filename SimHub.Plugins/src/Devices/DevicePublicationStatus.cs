/*
 * Where a device definition stands: none, embedded draft or published, user draft or definition,
 * or installed.
 */
namespace SimHub.Plugins.Devices
{
    public enum DevicePublicationStatus
    {
        None,

        EmbeddedDraft,

        EmbeddedPublished,

        UserDefinitionDraft,

        UserDefinition,

        InstalledDefinition

    }
}
