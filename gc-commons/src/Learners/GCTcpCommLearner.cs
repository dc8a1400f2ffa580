/*
 * Learns IR codes from a device over two TCP links. The inherited command link reads the version
 * and switches serial port 1:1 to 9600 baud. A second link, on port 4999 or 5000, receives the
 * learned codes. Connect must succeed before StartLearn. StartLearn starts a background loop that
 * waits for GC-IRL or GC-IRE replies and passes each one, normalized, to the callback until
 * StopLearn clears the shared Learning flag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using gc_commons.Devices;

namespace gc_commons.Learners
{
    //*************************************************************************
    public class GCTcpCommLearner : TcpLearner
    {
        private GCConnect tcpSerialConn = new GCConnect();
        private int learnerPort = TCP_SERIAL_PORT_1;
        private Boolean Learning = false;
        public const int TCP_SERIAL_PORT_1 = 4999;
        public const int TCP_SERIAL_PORT_2 = 5000;

        //=========================================================================
        public GCTcpCommLearner() : base ()
        {
            this.tcpSerialConn.Timeout = 0;
        }


        //=========================================================================
        public GCTcpCommLearner(int serialConnector) : this()
        {
            // Maps connector 1 to 4999 and connector 2 to 5000; any other value throws before the
            // learner can be used.
            if (serialConnector == 1) { learnerPort = TCP_SERIAL_PORT_1; }
            else if (serialConnector == 2) { learnerPort = TCP_SERIAL_PORT_2; }
            else throw new ArgumentException("Serial Connector must be 1 or 2.  Value found: " + serialConnector);
        }


        //=========================================================================
        public override Boolean Connect(Device connectTo)
        {
            
            this.ConnectedTo = connectTo;

            // This check sits outside the try block, so an unreachable device throws a
            // TimeoutException to the caller instead of returning false.
            if (!PingDevice(connectTo))
                throw new System.TimeoutException();

            try
            {
                if (!this.tcpConn.ConnectTcp(this.ConnectedTo.Address, TCP_PORT))
                    return false;

                System.Threading.Thread.Sleep(500);

                // Keeps the text between "version,0," and the carriage return in the getversion
                // reply.
                this.Version = trimResponseBetween(this.tcpConn.RunCommand("getversion\r", "version"), "version,0,", "\r");
                // The serial settings must be applied on the command link before the serial port
                // link is opened.
                if (!this.toSerial())
                    return false;

                System.Threading.Thread.Sleep(500);

                if (!this.tcpSerialConn.ConnectTcp(this.ConnectedTo.Address, this.learnerPort))
                    return false;
            }
            catch (TimeoutException) { return false; } // connection fail, connectTcp throws exception
            return true;
        }
        public int getModuleNum()
        { 
          // Needs a connected device. DeviceID "06" gives 2; any other ID gives 4.
          if(this.ConnectedTo.DeviceID == "06")
              return 2;
          else
              return 4;
        }
        //=========================================================================
        private Boolean toSerial()
        {
            // Success requires the reply to echo the requested settings: port 1:1, 9600 baud, no
            // flow control, no parity.
            if (this.tcpConn.RunCommand("set_SERIAL,1:1,9600,FLOW_NONE,PARITY_NO\r").Contains("SERIAL,1:1,9600,FLOW_NONE,PARITY_NO") == false)
                return false;

            return true;
        }


        //=========================================================================
        public override bool Disconnect()
        {
            // Closes the serial link, then the command link, then clears ConnectedTo, so
            // getModuleNum needs a new Connect after this.
            this.tcpSerialConn.DisconnectTcp();
            this.tcpConn.DisconnectTcp();
            this.ConnectedTo = null;
            return true;
        }

        public override void StopLearn()
        {
            // Only clears the flag. The loop exits once its current wait returns.
            this.Learning = false;
        }
        //=========================================================================
        public override Boolean StartLearn(Learner.Callback callback)
        {
            this.CodeLearnCallback = callback;
            this.Learning = true;

            Task.Factory.StartNew(() =>
            {
                while (this.Learning)
                {
                    // Blocks until a reply containing GC-IRL or GC-IRE arrives.
                    String learned = this.tcpSerialConn.WaitForResponseWith(new String[] { "GC-IRL", "GC-IRE" });

                    // Checked again so a code that arrives after StopLearn is dropped, not
                    // delivered.
                    if (this.Learning)
                        this.CodeLearnCallback(this.NormalizeCode(learned));
                }

            });
            
            // Returns at once; codes arrive later from the background task.
            return true;
        }

        private String NormalizeCode(String learnedCode)
        {
            // Parses the compressed GC format and prints it back in the standard GC string form.
            return gc_commons.CodeFactory.BuildFromGCCompressedFormat(learnedCode).ToStringGC();
        }
    }
}
