/*
 * Finds each appName.json file in a root folder and in its direct subfolders, reads each as a map
 * from key to a list of ConfigItem entries, and merges all of them into Items. Initialize must run
 * before Items holds anything. Each entry is stamped with the folder of the file it came from. A
 * file that is empty, missing or fails to parse is skipped, so it does not stop the remaining
 * files from loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Latebound
{
    class LateboundConfig
    {
        private readonly string _rootPath;
        private readonly string _appName;

        public LateboundConfig(string rootPath, string appName)
        {
            _rootPath = rootPath;
            _appName = appName;
            Items = new Dictionary<string, List<ConfigItem>>();
        }

        /// <summary>
        /// Returns false only when no candidate file exists; it returns true even if every file was
        /// skipped and Items stayed empty.
        /// </summary>
        public bool Initialize()
        {
            var configFiles = CollectConfigFiles();

            if (configFiles.Count == 0)
            {
                _logger.Warn("No config files founds");
                return false;
            }

            foreach (var fullPath in configFiles)
            {
                // Folder of the file, e.g. root/Plugin for root/Plugin/App.json; copied onto every
                // entry below.
                var parentPath = Path.GetDirectoryName(fullPath);

                var text = LoadConfig(fullPath);
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                // Deserialize
                Dictionary<string, List<ConfigItem>> items;
                try
                {
                    items = JsonConvert.DeserializeObject<Dictionary<string, List<ConfigItem>>>(text);
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to deserialize " + fullPath + " : " + e.Message);
                    continue;
                }

                // The JSON text null deserializes to null, so it is skipped like an empty file.
                if (items == null)
                {
                    continue;
                }

                // Add parent info
                foreach (var configItem in items)
                {
                    foreach (var value in configItem.Value)
                    {
                        value.ParentPath = parentPath;
                    }
                }

                // Merge
                foreach (var keyValuePair in items)
                {
                    // Lists under the same key from several files are joined in file order with no
                    // duplicate removal, e.g. two files each holding one "x" entry give Items["x"]
                    // two entries.
                    if (Items.ContainsKey(keyValuePair.Key))
                        Items[keyValuePair.Key].AddRange(keyValuePair.Value);
                    else
                        Items.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Searches the root and one level of subfolders only, with root matches first; virtual so
        /// the file source can be replaced.
        /// </summary>
        protected virtual List<string> CollectConfigFiles()
        {
            var configFiles = new List<string>();
            // The pattern is the exact file name, e.g. appName "Tool" matches Tool.json.
            var paths = Directory.GetFiles(_rootPath, _appName + ".json");
            configFiles.AddRange(paths);
            var directories = Directory.GetDirectories(_rootPath);
            foreach (var directory in directories)
            {
                var directoryPaths = Directory.GetFiles(directory, _appName + ".json");
                configFiles.AddRange(directoryPaths);
            }
            return configFiles;
        }

        /// <summary>
        /// Only a missing file is caught and logged; any other read error propagates to the caller
        /// of Initialize.
        /// </summary>
        protected virtual string LoadConfig(string fileName)
        {
            try
            {

                return File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (FileNotFoundException e)
            {
                _logger.Warn(e, fileName + " not found");
            }
            return string.Empty;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public Dictionary<string, List<ConfigItem>> Items { get; private set; }

    }
}
