/*
 * Builds a string ResourceDictionary from an XML file, with one entry per direct child string
 * element of the root, keyed by its package and id attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace JalviBex.Latebound
{
    /// <summary>
    /// Loads Xml files.
    /// </summary>
    internal class XmlLoader : IResourceLoader
    {
        public ResourceDictionary Load(string fileName)
        {
            var resourceDictionary = new ResourceDictionary();
            XElement xmlDocument = XElement.Load(fileName);

            var stringElementList = xmlDocument.Elements("string").ToList();
            LoadStrings(stringElementList, resourceDictionary);

            return resourceDictionary;
        }

        protected void LoadStrings(List<XElement> elements, ResourceDictionary resourceDictionary)
        {
            foreach (XElement element in elements)
            {
                string id = GenerateId(element);
                var value = element.Value;
                // Absolute URIs are kept verbatim; other values have backslashes and colons turned
                // into dots and @ removed, so a\b@c becomes a.bc.
                if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))
                {
                    value = element.Value.Replace('\\', '.').Replace(':', '.').Replace("@", string.Empty);
                }

                // A later element with the same key overwrites an earlier one.
                resourceDictionary[id] = value;
            }
        }

        /// <summary>
        /// Package a\b with id c gives a.b.c; a missing attribute throws NullReferenceException.
        /// </summary>
        protected string GenerateId(XElement element)
        {
            string package = element.Attribute("package").Value.Replace('\\', '.');
            string id = element.Attribute("id").Value;
            return package + "." + id;
        }
    }
}
