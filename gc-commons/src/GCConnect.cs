using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace gc_commons {
    public class GCConnect {
        private static UTF8Encoding encoding = new UTF8Encoding();

        private const int READ_BUFFER_SIZE = 255;
        private const int DEFAULT_PORT = 4998;
        private const int UI_CONNECTED = 1;
        private const int UI_DISCONNECTED = 0;
        private const int DEFAULT_TIMEOUT = 3000;
        private bool interrupted;
        private TcpStream tcpStream;


        public void Interrupt() {
            interrupted = true;
        }

        /// <summary>
        /// Constructor. Also sets the default timeout.
        /// </summary>
        public GCConnect() {
            tcpStream = new TcpStream();
            Timeout = DEFAULT_TIMEOUT;
        }

        /// <summary>
        /// Timeout for connection and for awaiting responses.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Clears the output buffer.
        /// </summary>
        public void ClearOutputBuffer() {
            tcpStream.ClearBuffer();
        }

        /// <summary>
        /// Get the data in the buffer as hex
        /// </summary>
        /// <returns></returns>
        public string GetHexResponse() {
            // Output looks like "48 65". Characters outside ASCII become '?' before conversion.
            return BitConverter.ToString(Encoding.ASCII.GetBytes(tcpStream.OutputBuffer)).Replace('-', ' ');
        }

        /// <summary>
        /// Get the buffered response data
        /// </summary>
        /// <returns></returns>
        public string GetResponseData() {
            return tcpStream.OutputBuffer;
        }

        /// <summary>
        /// Get Last send command.
        /// </summary>
        /// <returns></returns>
        public string GetLastCommandSent() {
            return tcpStream.LastCommandSent;
        }

        /// <summary>
        /// Disconnect socket
        /// </summary>
        public void DisconnectTcp() {
            tcpStream.Close();
        }

        /// <summary>
        /// Connect to a controller with IP address
        /// </summary>
        /// <param name="ipAddress">The target IP address.</param>
        /// <param name="port">The connection port for the GC connect system.</param>
        /// <returns></returns>
        public bool ConnectTcp(string ipAddress, int port = DEFAULT_PORT) {
            // Clears the buffer before connecting so stale data from an earlier session can't be
            // read as a reply.
            tcpStream.ClearBuffer();
            return tcpStream.Connect(ipAddress, port, Timeout);
        }

        /// <summary>
        /// Blocks waiting input must match a token from an array of tokens. This will block, if your expected response might change to an alternative value..
        /// </summary>
        /// <param name="message"></param>
        /// <param name="responseTokenOptions"></param>
        /// <returns></returns>
        public String RunCommand(String message, string[] responseTokenOptions) {
            // Clears the buffer before sending so an earlier reply can't satisfy the match.
            ClearOutputBuffer();
            SendData(message);
            return WaitForResponseWith(responseTokenOptions);
        }

        /// <summary>
        /// Blocks waiting input must match token. This will block, if your expected response might change to an alternative value.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="responseToken"></param>
        /// <returns></returns>
        public string RunCommand(string message, string responseToken) {
            return RunCommand(message, new []{ responseToken });
        }

        /// <summary>
        /// Blocks waiting for any input. This will block for the timeout if you do not know what the response will be.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string RunCommand(string message) {
            ClearOutputBuffer();
            SendData(message);
            return WaitForResponse();
        }

        /// <summary>
        /// Blocks waiting for any input. This will block for the timeout if you do not know what the response will be.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string RunCommandAnyResponse(string message) {
            ClearOutputBuffer();
            SendData(message);
            return WaitForAnyResponse();
        }

        /// <summary>
        /// Send data to controller
        /// </summary>
        /// <param name="message"></param>
        public void SendData(string message) {
            tcpStream.Send(message);
        }

        /// <summary>
        /// Send a message constructed from a hex encoded string. 
        /// </summary>
        /// <param name="message"></param>
        public void SendHex(string message) {
            SendBytes(HexStringToByteArray(message));
        }

        /// <summary>
        /// Send a byte array of commands.
        /// </summary>
        /// <param name="data"></param>
        public void SendBytes(byte[] data) {
            tcpStream.Send(data);
        }

        /// <summary>
        /// Blocks waiting for any response. 
        /// </summary>
        /// <returns></returns>
        public string WaitForAnyResponse() {
            // Polls every 100 ms. A Timeout of 0 or less waits with no limit. Interrupt ends the
            // wait, and the flag resets afterwards.
            var sw = new Stopwatch();
            sw.Start();
            string data;
            do {
                Thread.Sleep(100);
                data = GetResponseData();            
            } while (String.IsNullOrEmpty(data) && ((interrupted == false) && (Timeout <= 0 || sw.ElapsedMilliseconds < Timeout)));
            // The buffer is cleared after reading, so each reply is returned once.
            ClearOutputBuffer();
            interrupted = false;
            // The check uses elapsed time, so data arriving right at the limit still throws.
            if (Timeout > 0 && sw.ElapsedMilliseconds >= Timeout) {
                throw new TimeoutException();
            }
            return data;
        }
        /// <summary>
        /// Blocks waiting command output response pairing (from the controller.)
        /// </summary>
        /// <returns>Returns the final output string. DO NOT BLOCK THE UI THREAD.</returns>
        public string WaitForResponse() {
            return WaitForResponseWith(new string[] {});
        }

        /// <summary>
        /// Blocks waiting command output response pairing with a controller response is given to verify conversation outcome.
        /// </summary>
        /// <param name="matchToken"></param>
        /// <returns></returns>
        public string WaitForResponseWith(string matchToken) {
            return WaitForResponseWith(new []{ matchToken });
        }

        /// <summary>
        /// Phase one waits for a token, or for any non-blank data when no tokens are given. Phase
        /// two keeps polling until a carriage return appears, so a partial reply gets completed.
        /// </summary>
        public string WaitForResponseWith(string[] matchTokens) {
            var sw = new Stopwatch();
            sw.Start();
            string data;
            do {
                Thread.Sleep(100);
                data = GetResponseData();
                if (matchTokens.Length > 0) {
                    if (ContainsOneOf(data, matchTokens)) break;
                } else if (!string.IsNullOrWhiteSpace(data)) {
                    break;
                }
                if (interrupted)
                    break;
            } while (Timeout <= 0 || sw.ElapsedMilliseconds < Timeout);
            // Runs even after a timeout in phase one, but then exits at once.
            while (data.Contains("\r") == false && ((!interrupted) && (Timeout <= 0 || sw.ElapsedMilliseconds < Timeout))) {
                Thread.Sleep(100);
                data = GetResponseData();
            }
            ClearOutputBuffer();
            interrupted = false;
            // A reply that completes after the limit still throws, and the buffer has already been
            // cleared.
            if (Timeout > 0 && (sw.ElapsedMilliseconds >= Timeout)) {
                throw new TimeoutException();
            }
            return data;
        }

        private bool ContainsOneOf(string test, string[] tokens) {
            foreach (var token in tokens) {
                // Ordinal, case-sensitive substring match.
                if (test.Contains(token)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Convert a string into a byte array. For sending if needed.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] StrToByteArray(String str) {
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Takes hex bytes separated by single spaces, so "0A FF" becomes {0x0A, 0xFF}. The array
        /// is sized by token count, so each empty token from a double space leaves a zero byte.
        /// </summary>
        public static byte[] HexStringToByteArray(string str) {
            string[] tokens = str.Split(new[] { ' ' });
            byte[] bytes = new byte[tokens.Length];
            for (int i = 0; i < tokens.Length; i++) {
                if (tokens[i] == "") {
                    continue;
                }
                bytes[i] = Convert.ToByte(tokens[i], 16);
            }
            return bytes;
        }
    }
}
