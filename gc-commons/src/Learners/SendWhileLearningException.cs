/*
 * The exception that TcpLearner and HttpLearner throw from SendIR while learning is active. Its
 * message is fixed.
 */
using System;

namespace gc_commons.Learners
{
    public class SendWhileLearningException : Exception
    {
        public override string Message
        {
            get
            {
                return "IR Learning must be stopped before sending an IR Code.";
            }
        }
    }
}
