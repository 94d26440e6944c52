/*
 * Holds a script's pending code with what resumes it: a timeout deadline, an RPN condition string
 * or a bound event, depending on which constructor builds it; equality compares only a
 * per-instance Guid.
 */
using System;

namespace TormeLia.Scripting
{
    class PausedScript : IEquatable<PausedScript>
    {
        /// <summary>
        /// A new Guid is set in every constructor, so two instances with identical fields still
        /// differ under Equals.
        /// </summary>
        Guid guid;
        public PAUSETYPE type;
        public PAUSEEXEC exec;

        public long triggerAtTicks;
        public int milliseconds;

        public ScriptHandlerWorker.EVENTS boundEvent;

        public string rPNCondition = "";
        public bool continuous;

        public string code = "";

        public bool debug;
        public string remoteId = "";

        public RPNParser parser;

        public PausedScript(PAUSEEXEC exc, int milliseconds, string code)
        {
            this.guid = Guid.NewGuid();
            this.exec = exc;
            this.type = PAUSETYPE.TIMEOUT;
            this.milliseconds = milliseconds;
            // The deadline is local wall-clock ticks at construction plus the delay, so 500
            // milliseconds adds 5,000,000 ticks.
            this.triggerAtTicks = DateTime.Now.AddMilliseconds(milliseconds).Ticks;
            this.code = code;
        }

        public PausedScript(PAUSEEXEC exc, string rpn, string code, bool continuous)
        {
            this.guid = Guid.NewGuid();
            this.exec = exc;
            this.type = PAUSETYPE.RPN;
            this.rPNCondition = rpn;
            this.code = code;
            this.continuous = continuous;
        }

        public PausedScript(PAUSEEXEC exc, ScriptHandlerWorker.EVENTS evt, string code)
        {
            this.guid = Guid.NewGuid();
            this.exec = exc;
            this.type = PAUSETYPE.EVENT;
            this.boundEvent = evt;
            this.code = code;
        }

        public bool Equals(PausedScript other)
        {
            // A null other throws NullReferenceException here.
            return guid.Equals(other.guid);
        }
    }
}
