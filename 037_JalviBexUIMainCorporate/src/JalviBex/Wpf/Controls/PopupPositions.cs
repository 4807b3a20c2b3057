/*
 * Two enums naming popup sides; only the arrow enum also has None.
 */
namespace JalviBex.Wpf.Controls
{
    public enum PlacementPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public enum PopupArrowPosition
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }
}
