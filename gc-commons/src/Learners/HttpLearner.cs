/*
 * A Learner over HTTP that keeps a listener field and a Learning flag. In this class Connect,
 * Disconnect and StartLearn return false, and StopLearn and setConnection do nothing. SendIR
 * returns an empty string unless Learning is set.
 */
using gc_commons.Devices;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace gc_commons.Learners
{
    public class HttpLearner : Learner
    {
        HttpListener listener;
        private bool Learning;

        public HttpLearner() { }

        public string SendIR(String command){
            // Sending is refused while Learning is true.
            if (Learning)
                throw new SendWhileLearningException();
            return "";
        }

        protected static bool PingDevice(Device toPing)
        {
            Ping ping;
            try
            {
                ping = new Ping();
                // The ping waits up to 5000 ms, and any status other than Success gives false.
                return (ping.Send(toPing.Address, 5000).Status == IPStatus.Success);
            }
            catch (PingException)
            {
                // A PingException, such as one caused by a host name that cannot be resolved, is
                // reported as unreachable rather than thrown.
                return false;
            }
        }
        

        public void setConnection(){

        }
        
        public override bool Connect(Device connectTo)
        {
            return false;
        }


        public override bool Disconnect()
        {
            return false;

        }


        public override void StopLearn()
        {
        }

        public override bool StartLearn(Callback callback)
        {
            
            return false;
           
        }
        
        private string NormalizeCode(string learnedCode){
            return "";
        }
    }
}
