using System;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// A settings source that re-reads itself on Refresh and raises Refreshed when what it holds
    /// has changed.
    /// </summary>
    internal interface IRefreshable
    {
        event Action Refreshed;

        void Refresh();
    }
}
