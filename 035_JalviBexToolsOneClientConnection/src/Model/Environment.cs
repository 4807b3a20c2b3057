/*
 * Names an environment and stores a copied array of the services it offers for checking.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class Environment
    {
        public Environment(string name, IEnumerable<Service> services)
        {
            Name = name;
            Services = services.ToArray();
        }

        public string Name { get; }
        public Service[] Services { get; }
    }
}
