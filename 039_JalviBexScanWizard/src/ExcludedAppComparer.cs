/*
 * Treats two excluded apps as equal when Name and Type match, ignoring the file name. The hash of
 * the concatenated pair agrees with that rule.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace JalviBex.ScanWizard
{
    internal class ExcludedAppComparer : IEqualityComparer<ExcludedApp>
    {
        public bool Equals(ExcludedApp app1, ExcludedApp app2)
        {
            return app1.Name == app2.Name && app1.Type == app2.Type;
        }

        public int GetHashCode(ExcludedApp app)
        {
            return (app.Name + app.Type).GetHashCode();
        }
    }
}
