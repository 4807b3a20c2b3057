/*
 * Carries a read-only UIEvent list with Total, Count and Offset integers; only this assembly can
 * set Data.
 */
using System.Collections.Generic;

namespace JalviBex.Api
{
    public class UIEventList
    {
        public int Total { get; set; }

        public int Count { get; set; }

        public int Offset { get; set; }

        public IReadOnlyList<UIEvent> Data { get; internal set; }
    }
}
