/*
 * Names a service and stores a copied array of the endpoints checked for it.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class Service
    {
        public Service(string name, IEnumerable<EndPoint> endPoints)
        {
            Name = name;
            EndPoints = endPoints.ToArray();
        }

        public string Name { get; }

        public EndPoint[] EndPoints { get; }
    }
}
