/*
 * Holds a lower-cased domain name and tests whether a host is that domain or one of its
 * subdomains. It also compares domains so that LoaderImpl can sort its domain rules.
 */
using System;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Configuration
{
    class Domain : IComparable<Domain>
    {
        public Domain(string domain)
        {
            this.Name = domain.ToLowerInvariant();
        }

        public string Name { get; }

        public bool IsParentOf(string domain)
        {
            if (domain.Length >= this.Name.Length)
            {
                // Compares characters from the end, and the appended dot forces a label boundary.
                // With Name "a.b", "x.a.b" matches and "xa.b" fails at the dot. "a.b" itself
                // matches because Zip stops before the dot.
                return domain.Reverse().Zip(this.Name.Reverse().Append('.'), (x, y) => (char.ToLowerInvariant(x) == y)).All(b => b);
            }
            return false;
        }

        public bool IsParentOf(Domain domain)
        {
            if (domain.Name.Length >= this.Name.Length)
            {
                return domain.Name.Reverse().Zip(this.Name.Reverse().Append('.'), (x, y) => (x == y)).All(b => b);
            }
            return false;
        }

        /// <summary>
        /// A domain compares greater than any of its subdomains and less than an unrelated domain.
        /// </summary>
        public int CompareTo(Domain other)
        {
            if (string.Compare(this.Name, other.Name, StringComparison.Ordinal) == 0)
            {
                return 0;
            }
            if (!this.IsParentOf(other))
            {
                return -1;
            }
            return 1;
        }
    }
}
