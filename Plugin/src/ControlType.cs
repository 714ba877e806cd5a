/*
 * Kinds of plugin page control, each pinned to an explicit integer.
 */
namespace Plugin
{
    public enum ControlType : int
    {
        TEXT = 0,
        INPUTBOX = 1,
        LINK = 2,
        DO_POSTBACK = 3,
        HIDDEN = 4,
        PLUGIN_LINK = 5,
        POSTED_DATA= 6,
    }
}
