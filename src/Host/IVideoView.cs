/*
 * Lets a view expose the player it shows, settable from outside.
 */
using libmpv.Player;

namespace libmpv.Host
{
    public interface IVideoView
    {
        MpvPlayerBase Player { get; set; }
    }
}
