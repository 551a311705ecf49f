// Stand-in for the outside library ICSharpCode.AvalonEdit (namespaces ICSharpCode.AvalonEdit.Highlighting
// and .Highlighting.Xshd): a syntax colouring read from an XSHD document, as the formula editor loads it.
// Only the definition's name and its named colours are read; nothing draws them here.
using System.Collections.Generic;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }

    internal class XshdHighlightingDefinition : IHighlightingDefinition
    {
        public string Name { get; set; }
        public Dictionary<string, string> NamedColors { get; } = new Dictionary<string, string>();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>
        /// Reads the SyntaxDefinition name and each Color element (name, foreground).
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            var definition = new XshdHighlightingDefinition();
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (reader.LocalName == "SyntaxDefinition")
                {
                    definition.Name = reader.GetAttribute("name");
                }
                else if (reader.LocalName == "Color" && reader.GetAttribute("name") != null)
                {
                    definition.NamedColors[reader.GetAttribute("name")] = reader.GetAttribute("foreground");
                }
            }

            return definition;
        }
    }
}
