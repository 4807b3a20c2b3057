/*
 * Runs a given action when disposed, so cleanup can be tied to a using block.
 */
using System;

namespace JalviBex.Tools
{
    public sealed class ScopeGuard : IDisposable
    {
        private readonly Action _action;

        public ScopeGuard(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action.Invoke();
        }
    }
}
