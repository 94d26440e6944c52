/*
 * Modes for a paused script (wait or repeat) and kinds of pause condition.
 */
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.Scripting
{
    enum PAUSEEXEC
    {
        WAIT_FOR,
        REPEAT_UNTIL,
        REPEAT_WHILE,
        WAIT_FOR_VOICE
    }

    enum PAUSETYPE
    {
        TIMEOUT,
        EVENT,
        RPN
    }
}
