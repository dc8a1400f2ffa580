using System.Net;
using System.Text.RegularExpressions;
using System;

namespace gc_commons.Devices
{
    public class DeviceFactory
    {
        public static Device buildDevice(string ipAddress)
        {
            Device dev;
            GCConnect gcConnect = new GCConnect();
            bool connected = false;
            try
            {
                connected = gcConnect.ConnectTcp(ipAddress, 4998);
            }
            catch (TimeoutException) { connected = false; }
            // A failed connection on port 4998 is taken to mean the unit only speaks Telnet, so
            // the version query is skipped.
            if (connected)
            {
                string resp = gcConnect.RunCommandAnyResponse("getversion\r");
                gcConnect.DisconnectTcp();
                // The reply is trimmed so trailing carriage returns do not reach the version
                // pattern.
                dev = buildDeviceFromVersion(resp.Trim());
                dev.Address = ipAddress;
                try
                {
                    dev.Populate();
                }
                catch (WebException)
                {
                    // Returns null when the device's web details cannot be fetched; callers must
                    // handle null.
                    return null;
                }
            }
            else
            {
                dev = new GC200();//If it won't connect, it's Telnet only and that means GC200.
                dev.Address = ipAddress;
                try
                {
                    dev.Populate();
                }
                catch (WebException)
                {
                    return null;
                }
            }
            return dev;
        }
        public static GC200 buildGC200Device(string IPAddress)
        {
            GC200 gc200 = new GC200();
            gc200.Address = IPAddress;
            try
            {
                gc200.Populate();
            }
            catch (WebException)
            {
                return null;
            }
            return gc200;
        }

        public static Device buildDeviceFromVersion(string version)
        {
            Device dev;
            //Make sure we're dealing with a new style version,
            //Which will always start with the model number, then a dash
            //(a dev build marks its minor version with "xx", as in 710-2000-xx21)
            if (Regex.IsMatch(version, @"\d{3}-\d{4}-(xx)?\d+.*"))
            {
                // The 710-4 check must come before the 2000/3000 check, since a GC200 version
                // could also contain those digits.
                if (version.Contains("710-4"))
                {
                    dev = new GC200();
                }
                else if (version.Contains("2000") || version.Contains("3000"))//Flex makes up 2000 and 3000 products
                {
                    dev = new Flex();
                }
                else
                {
                    dev = new iTach();
                }
            }
            else//otherwise, it's a GC100
            {
                dev = new GC100();
            }
            dev.Version = version;
            return dev;
        }
    }
}
