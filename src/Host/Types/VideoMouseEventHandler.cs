/*
 * Generic event handler shape whose argument can be any type T.
 */
namespace libmpv.Host.Types
{
    public delegate void VideoMouseEventHandler<T>(object sender, T e);
}
