/*
 * Static helpers for building and editing System.Xml nodes. AddXmlNode creates and appends a child
 * element whose attributes come from an object's public properties, and the extension methods read
 * or write attributes while matching names case-insensitively. The setters reuse an existing
 * attribute's own spelling, so setting "id" on a node that has "ID" updates "ID" instead of adding
 * a second attribute.
 */
namespace LorvoTro
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    /// <summary>
    /// Provides easier handling for XML data with lots of children
    /// </summary>
    public static class XmldocumentHelper
    {
        /// <summary>
        /// Adds the specifies node.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="Name">The name.</param>
        /// <param name="xmlattributes">The optional xmlattributes.</param>
        /// <returns>
        /// The newly created node.
        /// </returns>
        public static XmlNode AddXmlNode(XmlNode parent, string Name, dynamic xmlattributes)
        {
            // A document's OwnerDocument is null, so when the parent is the XmlDocument itself the
            // parent is used to create the element.
            var childnode = (parent.OwnerDocument ?? parent as XmlDocument).CreateNode(
                XmlNodeType.Element,
                Name,
                null);
            parent.AppendChild(childnode);
            //add the xmlattributes if not null
            if (xmlattributes != null)
            {
                // Attributes come from the object's public properties via reflection; for example
                // new { id = "1" } adds id="1", and each value is assigned to Value through
                // dynamic binding.
                foreach (var xmlattribute in xmlattributes.GetType().GetProperties())
                {
                    var attribute = childnode.OwnerDocument.CreateAttribute(xmlattribute.Name);
                    childnode.Attributes.Append(attribute);
                    attribute.Value = xmlattribute.GetValue(xmlattributes, null);
                }
            }

            return childnode;
        }

        /// <summary>
        /// If several attributes match when case is ignored, the loop keeps the last one's name;
        /// with no match a new attribute is created under the name as given.
        /// </summary>
        public static void SetAttribute(this XmlNode node, string name, string value)
        {
            // Find a case insensitive version
            foreach (XmlAttribute attr in (node.Attributes).OfType<XmlAttribute>())
            {
                if (attr.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    name = attr.Name;
                }
            }

            if (node.Attributes[name] == null)
            {
                node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            }

            node.Attributes[name].Value = value;
        }

        public static string GetAttributeValue(this XmlNode node, string name)
        {
            // Find a case insensitive version
            foreach (XmlAttribute attr in (node.Attributes).OfType<XmlAttribute>())
            {
                if (attr.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    name = attr.Name;
                }
            }

            // Returns null, not an empty string, when no attribute matches in any case.
            if (node.Attributes[name] == null)
            {
                return null;
            }

            return node.Attributes[name].Value;
        }

        public static void SetAttribute(this XmlNode node, string name, object value)
        {
            // Find a case insensitive version
            foreach (XmlAttribute attr in (node.Attributes).OfType<XmlAttribute>())
            {
                if (attr.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    name = attr.Name;
                }
            }

            if (node.Attributes[name] == null)
            {
                node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            }
            
            // Interpolation formats the value with its ToString, and a null value becomes an empty
            // string.
            node.Attributes[name].Value = $"{value}";
        }
    }
}
