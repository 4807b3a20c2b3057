/*
 * Wraps one resource URI, assigned after construction through UriSource.
 */
using System;

namespace JalviBex.Latebound
{
    public class ResourcePath
    {
        public ResourcePath()
        {
        }

        public Uri UriSource { get; set; }
    }
}
