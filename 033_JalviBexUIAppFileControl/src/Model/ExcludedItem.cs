/*
 * Pairs an excluded item's string with its exclusion type, both fixed at construction.
 */
namespace JalviBex.UI.AppFileControl.Model
{
    internal class ExcludedItem
    {
        public ExcludedItem(string item, ExcludedItemType type)
        {
            Item = item;
            Type = type;
        }

        public string Item { get; }
        public ExcludedItemType Type { get; }
    }
}
