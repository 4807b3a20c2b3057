using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace JalviBex.Latebound
{
    /// <summary>
    /// Loads Xaml files.
    /// </summary>
    internal class XamlLoader : IResourceLoader
    {
        public ResourceDictionary Load(string fileName)
        {
            using (var stream = File.OpenText(fileName))
            {
                // An absolute BaseUri lets relative references inside the XAML resolve against the
                // file's own location.
                var parserContext = new ParserContext { BaseUri = new Uri(fileName, UriKind.Absolute) };
                // The stream is disposed when the using block ends, so it is read completely
                // before returning.
                return (ResourceDictionary) XamlReader.Load(stream.BaseStream, parserContext);
            }
        }
    }
}
