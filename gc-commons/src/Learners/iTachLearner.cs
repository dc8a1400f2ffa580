/*
 * A TcpLearner that adds nothing of its own, so it connects and learns over TCP port 4998.
 */
namespace gc_commons.Learners
{
    public class iTachLearner : TcpLearner
    {

        /// <summary>
        /// The base TcpLearner constructor still runs here and creates the GCConnect.
        /// </summary>
        public iTachLearner() { }
    }
}
