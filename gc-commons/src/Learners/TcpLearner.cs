/*
 * A Learner over TCP port 4998 that works through a GCConnect. Connect pings the device, opens the
 * socket and stores the replies to getversion and getdevices. StartLearn asks for the learner with
 * get_IRL, then a background task waits for each "sendir," reply and passes it to the callback.
 * StopLearn clears the flag and sends stop_IRL. SendIR is refused while learning.
 */
using gc_commons.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace gc_commons.Learners
{
    public class TcpLearner : Learner
    {

        protected GCConnect tcpConn;
        public const int TCP_PORT = 4998;
        private bool Learning;

        

        public TcpLearner()
        {
            // setConnection can replace this instance before Connect.
            tcpConn = new GCConnect();
        }

        public string SendIR(String command)
        {
            if (Learning)
                throw new SendWhileLearningException();
            // The command goes out on the same connection that the learn loop reads from, which is
            // why SendIR throws while Learning is set.
            return tcpConn.RunCommand(command);
        }

        protected static bool PingDevice(Device toPing)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // The ping waits up to 5000 ms; any status other than Success gives false.
                    return (ping.Send(toPing.Address, 5000).Status == IPStatus.Success);
                }
            }
            catch (PingException)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the GCConnect used by every later call, so call it before Connect.
        /// </summary>
        public void setConnection(GCConnect conn)
        {
            tcpConn = conn;
        }

        public override bool Connect(Device connectTo)
        {
            // An unreachable host throws TimeoutException instead of returning false.
            if (!PingDevice(connectTo))
            {
                throw new TimeoutException();
            }
            ConnectedTo = connectTo;
            // Timeout is set to 0 before the socket is opened.
            tcpConn.Timeout = 0;
            bool isConnected = tcpConn.ConnectTcp(ConnectedTo.Address, TCP_PORT);
            if (!isConnected)
                return false;
            // These two queries run only after a successful TCP connect.
            Version = tcpConn.RunCommand("getversion\r");
            Device = tcpConn.RunCommand("getdevices\r");
            return isConnected;
        }
        

        public override bool Disconnect()
        {
            tcpConn.DisconnectTcp();
            return true;

        }


        public override void StopLearn()
        {
            // The flag is cleared before stop_IRL is sent, so the reply to that command is not
            // passed to the callback as a code.
            Learning = false;
            tcpConn.RunCommand("stop_IRL\r");
        }

        public override bool StartLearn(Callback callback)
        {
            CodeLearnCallback = callback;

            // Learning starts unless the reply to get_IRL contains "IR Learner Unavailable".
            if (!tcpConn.RunCommand("get_IRL\r", new string[] { "IR.Learner", "IR Learner" }).Contains("IR Learner Unavailable"))
            {
                Learning = true;
                Task.Factory.StartNew(() =>
                {
                    while (Learning)
                    {
                        // The task blocks here until a reply containing "sendir," arrives.
                        String strBuff = tcpConn.WaitForResponseWith("sendir,");
                        // Checking Learning again keeps a reply that arrives after StopLearn from
                        // reaching the callback.
                        if (Learning)
                        {
                            CodeLearnCallback.Invoke(NormalizeCode(strBuff));
                        }

                    }
                });
                return true;
            }
            else 
                return false;
        }
        
        /// <summary>
        /// Keeps the text from the last "sendir," onward. For example, "x\rsendir,1:1,..." becomes
        /// "sendir,1:1,...". If the text lacks that marker, LastIndexOf gives -1 and Remove throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string NormalizeCode(string learnedCode){
            return learnedCode.Remove(0, learnedCode.LastIndexOf("sendir,"));
        }
    }
}
