using System;
using System.Net.Sockets;
using System.Text;

namespace gc_commons {
    /// <summary>
    /// Handles the network stream API for TCP Communication with the controller. 
    /// </summary>
    class TcpStream {
        private TcpClient tcpConn;
        private NetworkStream stream;
        private const int DEFAULTCONNECTTIMEOUT = 5000;
        private byte[] readBuffer = new byte[255];

        /// <summary>
        /// Creates a new TCP stream instance.
        /// </summary>
        public TcpStream() {
            OutputBuffer = "";
            LastCommandSent = "";
        }

        /// <summary>
        /// Clears the output buffer.
        /// </summary>
        public void ClearBuffer() {
            OutputBuffer = "";
        }

        /// <summary>
        /// Try to Connect to a remote controller. 
        /// </summary>
        /// <param name="ipAddress">The target IP address.</param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Connect(string ipAddress, int port) {
            // No timeout is applied here; this blocks until the connect succeeds or fails.
            tcpConn = new TcpClient(ipAddress, port);
            stream = tcpConn.GetStream();
            // Starts the read loop that fills OutputBuffer.
            stream.BeginRead(readBuffer, 0, readBuffer.Length, DoRead, null);
            return true;
        }

        /// <summary>
        /// Connect with timeout.
        /// This blocks until it connects or times out.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="timeoutMillis"></param>
        /// <returns></returns>
        public bool Connect(string ipAddress, int port, int timeoutMillis) {
            tcpConn = new TcpClient();
            IAsyncResult result = tcpConn.BeginConnect(ipAddress, port, null, null);
            // Values of 0 or less become 5000 ms.
            if (timeoutMillis <= 0) {
                timeoutMillis = DEFAULTCONNECTTIMEOUT;
                    //No such thing as infinite connection timeouts.
            }
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeoutMillis));
            if (!success) {
                // A timeout closes the pending connect and throws, while a refused or failed
                // connect returns false.
                tcpConn.Close();
                throw new TimeoutException();
            }
            try {
                tcpConn.EndConnect(result);
                stream = tcpConn.GetStream();
                stream.BeginRead(readBuffer, 0, readBuffer.Length, DoRead, null);
                return true;
            } catch (SocketException) {
                return false;
            }
        }

        /// <summary>
        /// Async network stream read operation that registers itself repeatedly.
        /// </summary>
        /// <param name="ar"></param>
        private void DoRead(IAsyncResult ar) {
            try {
                int bytesRead = stream.EndRead(ar);
                // A zero-byte read means the controller closed the connection, which ends the read
                // loop.
                if (bytesRead < 1) {
                    return;
                }
                // Bytes above 127 become '?'. A reply may arrive split across several callbacks.
                string received = Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
                // Written on the callback thread, while other threads read and clear it.
                OutputBuffer = OutputBuffer + received;
                stream.BeginRead(readBuffer, 0, readBuffer.Length, DoRead, null);
            } catch (Exception) {
                //Connection dropped, just eat it.
            }
        }

        /// <summary>
        /// Send data in string format to the controller. 
        /// </summary>
        /// <param name="message">The message to Send</param>
        public void Send(string message) {
            Send(Encoding.ASCII.GetBytes(message));
            // Set only after the write returns without throwing.
            LastCommandSent = message;
        }

        /// <summary>
        /// Send data in a byte [] form to the controller.
        /// </summary>
        /// <param name="data">The data to send</param>
        public void Send(byte[] data) {
            // Synchronous write. Throws if the connection was never opened.
            tcpConn.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Close the connection and clean up resources.
        /// </summary>
        public void Close() {
            tcpConn.Close();
        }

        /// <summary>
        /// Get a byte array of the data.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes() {
            // Returns the shared read buffer, which holds whatever the latest read left in it.
            return readBuffer;
        }

        /// <summary>
        /// Get the raw string buffer.
        /// </summary>
        public string OutputBuffer { get; set; }

        /// <summary>
        /// Last command sent to the controller.
        /// </summary>
        public string LastCommandSent { get; set; }
    }
}
