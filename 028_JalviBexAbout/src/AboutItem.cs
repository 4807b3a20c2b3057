/*
 * Represents one third-party license entry: its priority, display name, file path and format flag.
 * Load reads the file with the default encoding and passes it through a format-specific
 * preprocessor into a list of lines. WriteContent then turns those lines into WPF inlines. A line
 * containing an anchor becomes a clickable Hyperlink; every other line becomes a Run. Load must
 * run before WriteContent, otherwise nothing but a single line break is emitted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

using NLog;

namespace JalviBex.About
{
    internal class AboutItem
    {
        private static readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        public readonly string FileName;
        public readonly int Priority;
        public readonly string Name;

        private readonly FileType _fileType;

        private List<string> _content = new List<string>();

        public AboutItem(int priority, string name, string fileName, string type)
        {
            Priority = priority;
            Name = name;
            FileName = fileName;

            // Only "f" selects Text; any other value leaves the field at its default, Html (the
            // first enum member), so such files use HtmlPreProcessor.
            if (type == "f")
            {
                _fileType = FileType.Text;
            }
        }

        public virtual void Load()
        {
            _logger.Debug("Trying to load " + FileName);
            // A missing file leaves _content unchanged, which is empty on first load.
            if (File.Exists(FileName))
            {
                var bytes = File.ReadAllBytes(FileName);
                var content = System.Text.Encoding.Default.GetString(bytes);
                var processor = GetPreProcessorByType();
                _content = processor.Process(content);
            }
        }

        protected PreProcessor GetPreProcessorByType()
        {
            switch (_fileType)
            {
                case FileType.Html:
                    return new HtmlPreProcessor();
                default:
                    return new TextPreProcessor();
            }
        }

        private enum FileType
        {
            Html,
            Text,
        }

        /// <summary>
        /// Captures the href in either quote style and the lazily matched anchor text up to the
        /// first closing tag; only the first anchor on a line is used.
        /// </summary>
        private static readonly Regex _hyperlinkRegex = new Regex("<a.*?href=(\"|')(?<href>.*?)(\"|').*?>(?<value>.*?)</a>",
            RegexOptions.Compiled);

        public void WriteContent(ObservableCollection<Inline> outData)
        {
            // A leading break separates this item from the previous one in the shared collection.
            outData.Add(new LineBreak());

            foreach (string line in _content)
            {
                Match mRes = _hyperlinkRegex.Match(line);
                if (mRes.Success)
                {
                    string url = mRes.Groups["href"].Value;
                    string val = mRes.Groups["value"].Value;

                    Hyperlink link = new Hyperlink();
                    link.Inlines.Add(val);
                    // The Uri is built at click time, so an href that does not form a valid
                    // absolute Uri fails only when clicked.
                    link.Click += (sender, e) => JalviBex.Tools.ExplorerShell.LaunchUrl(new Uri(FixPath(url)));
                    outData.Add(link);
                }
                else
                {
                    // Only the anchor text is shown for linked lines; text outside the anchor on
                    // such a line is not added.
                    outData.Add(new Run(line));
                }
                outData.Add(new LineBreak());
            }
        }

        protected string FixPath(string path)
        {
            string PWD = Path.GetDirectoryName(FileName);
            // For example, with FileName "C:\lic\a.txt", the href "%PWD%\b.html" becomes
            // "C:/lic/b.html".
            path = path.Replace("%PWD%", PWD);
            path = path.Replace("\\", "/");
            return path;
        }
    }
}
