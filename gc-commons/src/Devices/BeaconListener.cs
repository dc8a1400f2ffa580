using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace gc_commons.Devices
{
    public class BeaconListener
    {

        public class BeaconPortBusyException : Exception
        {
            public BeaconPortBusyException() : base ("Only one piece of software is capable of listening to this multicast port at a time. Make sure that all others are closed before trying again.")
            {

            }
        }
        public delegate void BeaconCallback(Beacon beacon);

        private bool closed = true;
        private byte[] udpBeaconBuffer;
        public BeaconCallback Callback;
        private UdpClient client;

        

        private void BeaconReceivedCallback(IAsyncResult result)
        {
            // A callback that finds the listener stopped, before or after its Callback call (Stop
            // may run inside Callback, or on another thread meanwhile), ends quietly: the closed
            // client's ObjectDisposedException must not end the caller's program.
            try
            {
                ReceiveBeacon(result);
            }
            catch (ObjectDisposedException) when (closed) { }
        }

        private void ReceiveBeacon(IAsyncResult result)
        {
            // Stop sets closed before closing the socket, so the receive it cancels returns here;
            // one it closes while this runs, even from inside Callback, ends in
            // BeaconReceivedCallback's catch.
            if (closed)
            {
                return;
            }
            // The UdpClient that started the receive is passed as the async state, so this works
            // for whichever client is current.
            UdpClient udpClient = result.AsyncState as UdpClient;
            if (result != null)
            {

                // Placeholder only; EndReceive overwrites it with the sender, whose address
                // becomes the device address.
                IPEndPoint endpoint = new IPEndPoint(0, 0);
                udpBeaconBuffer = udpClient.EndReceive(result, ref endpoint);
                if (udpBeaconBuffer != null)
                {
                    var beaconResponse = Encoding.ASCII.GetString(udpBeaconBuffer, 0, udpBeaconBuffer.Length);
                    try
                    {
                        Beacon beacon = Beacon.MakeBeacon(beaconResponse);
                        if (beacon != null)
                        { 
                            beacon.Device.Address = endpoint.Address.ToString();
                            // Callback is invoked on a thread-pool thread, not the caller of
                            // Start.
                            Callback(beacon);
                        }
                    }
                    catch (System.FormatException) { }
                }
            }
            // Re-arms the receive after every datagram, including ignored ones; without it only
            // one beacon would ever be seen.
            udpClient.BeginReceive(new AsyncCallback(BeaconReceivedCallback), udpClient);
        }

        public void Start(BeaconCallback callback)
        {
            
            Callback = callback;
            var ipAddresses = new List<IPAddress>();
            foreach (var i in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (i.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var info in i.GetIPProperties().UnicastAddresses)
                    {
                        // Only up, non-loopback IPv4 addresses join the group, one join per
                        // interface so beacons arrive on every network.
                        if (!IPAddress.IsLoopback(info.Address) && info.Address.AddressFamily == AddressFamily.InterNetwork && info.Address != IPAddress.None)
                        {
                            ipAddresses.Add(info.Address);
                        }
                    }
                }
            }
            UdpClient bound = null;
            try
            {
                // Binding the fixed beacon port fails if another program already holds it, which
                // is reported as BeaconPortBusyException.
                client = bound = new UdpClient(9131, AddressFamily.InterNetwork);
                foreach (var ip in ipAddresses)
                {
                    client.JoinMulticastGroup(IPAddress.Parse("239.255.250.250"), ip);
                }
                // Cleared before the receive starts, so a beacon that arrives at once is not taken
                // for one after Stop.
                closed = false;
                client.BeginReceive(new AsyncCallback(BeaconReceivedCallback), client);
            }
            catch (Exception)
            {
                // A client that bound before the failure is closed, so the port stays free.
                bound?.Close();
                throw new BeaconPortBusyException();
            }
            udpBeaconBuffer = new byte[1024];
        }

        public void Stop()
        {
            closed = true;
            client.Close();
        }
    }
}
