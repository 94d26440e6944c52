/*
 * Input event identified by a caller-supplied string id, which EventId returns; the second
 * constructor also sets the inherited valueToSet member to the given value.
 */
namespace TormeLia
{
    public class AaoVirtualEvent : InputEvent
    {
        private string aaoVirtualEvent;

        public AaoVirtualEvent(string evId)
        {
            aaoVirtualEvent = evId;
        }
        public AaoVirtualEvent(string evId, double valueToSet)
        {
            aaoVirtualEvent = evId;
            this.valueToSet = valueToSet;
        }

        public override string EventId()
        {
            return aaoVirtualEvent;
        }
    }
}
