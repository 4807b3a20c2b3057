using System.Xml;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class XmlExtensions
    {
        /// <summary>
        /// Returns the appended element so that its children and attributes can be added in a
        /// chain.
        /// </summary>
        public static XmlElement AppendElement(this XmlDocument document, string name)
        {
            return (XmlElement)document.AppendChild(document.CreateElement(name));
        }

        public static XmlElement AppendElement(this XmlElement parent, string name)
        {
            // The new element is created by the parent's owner document, because AppendChild
            // rejects a node that belongs to another document.
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        /// <summary>
        /// Returns the same element, so calls can be chained.
        /// </summary>
        public static XmlElement AppendAttribute(this XmlElement element, string name, string value)
        {
            element.SetAttribute(name, value);
            return element;
        }
    }
}
