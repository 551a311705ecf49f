/*
 * String-valued field; GetStringOrDefault reads it and treats blank text as missing.
 */
namespace SimHub.Plugins.ExternalSims.Parser
{
    public class StringField : Field<string>
    {
    }
}
