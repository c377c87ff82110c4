/*
 * Names the mouse buttons, with None for no button.
 */
namespace libmpv.Host.Types
{
    public enum MouseInput
    {
        None,
        LeftButton,
        RightButton,
        MiddleButton,
        XButton1,
        XButton2
    }
}
