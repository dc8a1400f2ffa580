/*
 * A Learner over a serial port. Connect opens the port named by the device address at 9600 baud,
 * 8N1, and sends two query commands whose replies fill Version and Device. StartLearn sends a
 * command and then runs a background task that collects serial text into lines. Each line that
 * begins with a GC-IRL or GC-IRE prefix is passed to the callback in normalized form. StopLearn
 * clears Learning to end that loop, and Disconnect stops learning before it closes the port.
 */
using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

using gc_commons.Devices;

namespace gc_commons.Learners
{
    public class SerialLearner : Learner
    {
        private bool Learning;
        private SerialPort ComPort;
        char[] delims = { '\r', '\n' };

        public SerialLearner() { }
         
        
        private bool InitializeComPort(string port, int baud)
        {
          
            ComPort = new SerialPort();
            ComPort.PortName = port;
            ComPort.BaudRate = baud;
            ComPort.Parity = Parity.None;
            ComPort.StopBits = StopBits.One;
            ComPort.DataBits = 8;
            ComPort.Handshake = Handshake.None;
            ComPort.RtsEnable = true;


            // Read and write buffers are 4096 bytes each.
            ComPort.ReadBufferSize = 4096;
            ComPort.WriteBufferSize = 4096;

            // Open throws if the port does not exist or is already in use; Connect catches this
            // and returns false.
            ComPort.Open();
            return ComPort.IsOpen;
        }

        public override bool Connect(Device connectTo)
        {
            bool isConnected = false;
            // ConnectedTo is set even when opening the port then fails.
            ConnectedTo = connectTo;

            try
            {
                // The device address is used as the port name.
                isConnected = InitializeComPort(connectTo.Address, 9600);
            }
            catch (Exception)
            {
                return false;
            }
                // These writes run whenever InitializeComPort returned without throwing.
                ComPort.Write("gv\r\n");
                // Learning is false while connecting, so each GetResponse reads once, after about
                // 200 ms. Version and Device hold whatever arrived by then, whether or not it
                // contains the token.
                Version = GetResponse("ver,");
                ComPort.Write("id\r\n");
                Device = GetResponse("device,");
            
            return isConnected;
        }

        public override bool Disconnect()
        {
            // Learning is cleared before Close, so the background loop leaves on its next check
            // instead of reading on.
            StopLearn();
            ComPort.Close();
            return true;
        }

        private string GetResponse(string matchToken)
        { 
            string response;
            // While learning, this loop polls every 100 ms until the text read contains
            // matchToken. Otherwise it makes a single pass.
            do 
            {
                Thread.Sleep(100);
                response = GetResponse();
            }
            while (Learning && !response.Contains(matchToken));
            return response;
        }

        /// <summary>
        /// Returns whatever the port has buffered. While learning it polls every 100 ms until
        /// something arrives; otherwise it reads once and may return an empty string.
        /// </summary>
        private string GetResponse()
        {
            string response;
            do
            {
                response = ComPort.ReadExisting();
                Thread.Sleep(100);
            }
            while (Learning && response.Length <= 0);

            return response;
        }
        public override void StopLearn()
        {
            Learning = false;
        }
        public override bool StartLearn(Callback callback)
        {
            CodeLearnCallback = callback;
            try
            {
                // If this write throws, for example because the port is closed, learning is not
                // started and false is returned.
                ComPort.Write("e4\r\n");
                
            }
            catch (Exception)
            {
                return false;
            }
            // The flag is set before the task starts, so the loop runs at least once.
            Learning = true;
            Task.Factory.StartNew(() =>
            {
                String strBuff = "";
                while (Learning)
                {
                    strBuff += GetResponse();
                    
                    // This check is repeated after the blocking read, so text that arrives after
                    // StopLearn is discarded instead of being delivered.
                    if (Learning)
                    {
                        if (strBuff.Contains("\r") || strBuff.Contains("\n")) //Code Found
                        {
                            // LastIndexOf == 0 means the prefix appears only at the start. So
                            // "GC-IRL..." followed by a line end is delivered, but a buffer with
                            // noise before the prefix, where LastIndexOf gives 2 or more, is
                            // dropped.
                            if (strBuff.LastIndexOf("GC-IRL") == 0 ||
                                strBuff.LastIndexOf("GC-IRE") == 0) //make sure the IR code came from the learning protocol
                            {
                                CodeLearnCallback.Invoke(NormalizeCode(strBuff));
                            }
                            // The whole buffer is cleared, including any text read after the line
                            // end.
                            strBuff = ""; //clear the buffer after detection
                        }
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// Rebuilds the learned text through CodeFactory.BuildFromGCCompressedFormat and returns
        /// its ToStringGC form.
        /// </summary>
        private string NormalizeCode(string learnedCode)
        {
            return CodeFactory.BuildFromGCCompressedFormat(learnedCode).ToStringGC();
        }
    }
}
