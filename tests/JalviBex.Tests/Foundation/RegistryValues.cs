using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace JalviBex.Tests.Foundation
{
    /// <summary>
    /// Sets registry values for a test; Dispose puts back the old values and deletes the keys it created.
    /// </summary>
    sealed class RegistryValues : IDisposable
    {
        public const string Root = @"SOFTWARE\JalviBex\NS\default";
        private readonly List<Action> _undo = new List<Action>();

        /// <summary>
        /// Defaults to HKLM in the 32-bit view; pass view explicitly for keys read from the 64-bit
        /// view.
        /// </summary>
        public RegistryValues Set(string path, string name, object value,
            RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Registry32)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, view))
            {
                string current = null;
                // Each missing segment is created on its own so that undo deletes exactly the keys
                // this call added.
                foreach (var part in path.Split('\\'))
                {
                    current = current == null ? part : current + "\\" + part;
                    using (var existing = root.OpenSubKey(current))
                    {
                        if (existing != null) continue;
                    }
                    // The lambda needs its own copy, as current keeps changing after this
                    // iteration.
                    var created = current;
                    root.CreateSubKey(created).Dispose();
                    _undo.Add(() => Open(hive, view, r => r.DeleteSubKeyTree(created, false)));
                }

                using (var key = root.OpenSubKey(path, true))
                {
                    var old = key.GetValue(name);
                    // The old kind is kept so restoring does not change, say, a DWORD into a
                    // string.
                    var oldKind = old == null ? RegistryValueKind.Unknown : key.GetValueKind(name);
                    // The kind follows the CLR type: an int is written as DWORD, a string as
                    // REG_SZ.
                    key.SetValue(name, value);
                    _undo.Add(() => Open(hive, view, r =>
                    {
                        using (var k = r.OpenSubKey(path, true))
                        {
                            // The key may already be gone when a later Set created it and its tree
                            // was deleted first.
                            if (k == null) return;
                            if (old == null) k.DeleteValue(name, false);
                            else k.SetValue(name, old, oldKind);
                        }
                    }));
                }
            }

            return this;
        }

        private static void Open(RegistryHive hive, RegistryView view, Action<RegistryKey> action)
        {
            using (var root = RegistryKey.OpenBaseKey(hive, view)) action(root);
        }

        public void Dispose()
        {
            // Undo runs in reverse: values are restored before their keys are deleted, and child
            // keys before parents.
            for (var i = _undo.Count - 1; i >= 0; i--) _undo[i]();
            // Clearing makes a second Dispose a no-op.
            _undo.Clear();
        }
    }
}
