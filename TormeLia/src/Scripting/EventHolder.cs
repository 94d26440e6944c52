/*
 * Pairs a ScriptHandlerWorker.EVENTS identifier with an unsigned value; the constructor only
 * stores both.
 */
namespace TormeLia.Scripting
{
    class EventHolder
    {
        public ScriptHandlerWorker.EVENTS eventId;
        public uint eventValue;

        public EventHolder(ScriptHandlerWorker.EVENTS id, uint val)
        {
            this.eventId = id;
            this.eventValue = val;
        }
    }
}
