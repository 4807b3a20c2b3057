/*
 * Gathers license entries listed as registry values and turns them into AboutItem objects. It then
 * loads and writes them in order into one inline collection. Each value name must have the form
 * "priority;type;name" and its data is the file path. GetAboutFiles reads the About key under the
 * root registry path from both the 32- and 64-bit views. The company path is added only in the
 * "default" namespace. CollectItems drops malformed names and duplicate paths before CollectData
 * sorts and emits the items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Documents;
using JalviBex.OneClient;
using Microsoft.Win32;

namespace JalviBex.About
{
    internal class AboutItems
    {
        private readonly List<AboutItem> _items = new List<AboutItem>();

        public AboutItems()
        {

        }

        public void CollectData(ObservableCollection<Inline> outData)
        {
            CollectItems();
            // The sort is by numeric priority, with ties broken by name using the default string
            // comparison.
            foreach (var item in _items.OrderBy(i => i.Priority).ThenBy(i => i.Name))
            {
                item.Load();
                item.WriteContent(outData);
            }
        }

        /// <summary>
        /// It is virtual so tests can supply items without the registry. Entries whose file path
        /// was already seen are skipped, so the first occurrence wins, which matters when both
        /// registry views list the same file.
        /// </summary>
        protected virtual void CollectItems()
        {
            // Populate list of third-party license names and their locations
            var configItems = GetAboutFiles();
            foreach (var configItem in configItems)
            {
                var key = configItem.Item1;
                // For example, the value name "10;f;Library" gives priority 10, type "f" and
                // display name "Library".
                var aboutData = key.Split(';');
                if (aboutData.Length != 3)
                {
                    continue;
                }

                if (_items.FindIndex(n => n.FileName == configItem.Item2) == -1)
                {
                    // A non-numeric priority throws a FormatException here, which propagates out
                    // of CollectData and the Portions getter.
                    var priority = Convert.ToInt32(aboutData[0], CultureInfo.InvariantCulture);
                    var aboutItem = new AboutItem(priority, aboutData[2], configItem.Item2, aboutData[1]);
                    _items.Add(aboutItem);
                }
            }
        }

        /// <summary>
        /// Method to get all the third party license file paths, that are listed in registry.
        /// </summary>
        /// <returns>List of tuples, where Item1 is the registry value name and Item2 is the full path to the file.</returns>
        protected virtual List<Tuple<string, string>> GetAboutFiles()
        {
            List<Tuple<string, string>> configItems = new List<Tuple<string, string>>();

            var registryViews = new[] { RegistryView.Registry32, RegistryView.Registry64 };
            foreach (var registryView in registryViews)
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var aboutKey = hklm.OpenSubKey(Resolvers.RootRegistry + "\\" + "About"))
                    {
                        configItems.AddRange(GetFilesFromRegistry(aboutKey));
                    }

                    // In any namespace other than "default", only the root About key is read for
                    // this view.
                    if (Resolvers.CurrentNamespace != "default")
                    {
                        continue;
                    }

                    using (var aboutKey = hklm.OpenSubKey(Resolvers.CompanyRegistry + "\\" + "About"))
                    {
                        configItems.AddRange(GetFilesFromRegistry(aboutKey));
                    }
                }
            }

            return configItems;
        }

        private static List<Tuple<string, string>> GetFilesFromRegistry(RegistryKey regKey)
        {
            var configItems = new List<Tuple<string, string>>();

            // A missing key yields an empty list, so either registry view or path may be absent.
            if (regKey == null)
            {
                return configItems;
            }

            var names = regKey.GetValueNames();
            foreach (var name in names)
            {
                // A value that is not a string gives a null path; File.Exists then returns false
                // for it and the item shows no content.
                var value = regKey.GetValue(name) as string;
                configItems.Add(new Tuple<string, string>(name, value));
            }

            return configItems;
        }
    }
}
