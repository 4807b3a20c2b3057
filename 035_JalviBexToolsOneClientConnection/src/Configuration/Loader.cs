/*
 * Builds the product model by reading the embedded JSON configuration, deserializing it and
 * resolving endpoints against the given settings.
 */
using System.Collections.Generic;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Configuration
{
    static class Loader
    {
        public static IEnumerable<Product> Load(ISettings settings) => LoaderImpl.Load(LoaderImpl.ParseConfigurationJson(LoaderImpl.LoadConfigurationResource()), settings);
    }
}
