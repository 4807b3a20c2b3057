/*
 * Names a product and stores a copied array of its environments, from which the environment
 * selection draws.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class Product
    {
        public Product(string name, IEnumerable<Environment> environments)
        {
            Name = name;
            Environments = environments.ToArray();
        }

        public string Name { get; }

        public Environment[] Environments { get; }
    }
}
