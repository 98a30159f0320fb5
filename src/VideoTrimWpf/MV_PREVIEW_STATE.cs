/*
 * Integer-backed playback states for a preview, where zero means no state yet.
 */
namespace VideoTrimWpf
{
    public enum MV_PREVIEW_STATE : int
    {
        NULL = 0,
        PLAYING = 1,
        PAUSED = 2,
        STOPPED = 3,
    }
}
