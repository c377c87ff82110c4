/*
 * Three vertical bands: top, middle and bottom, valued 0 to 2.
 */
namespace libmpv.Interactivity.Internal
{
    internal enum RelativeVerticalMousePosition
    {
        Top,
        Middle,
        Bottom
    }
}
