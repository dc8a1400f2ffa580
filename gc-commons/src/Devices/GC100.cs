/*
 * Describes a unit reached by TCP on port 4998. Populate sends getversion, the Version setter
 * splits the reply into MajorVersion and DeviceID, DeviceID picks the Model from defaultModel, and
 * a Windows ARP request for Address supplies MAC_Address. The connection is closed in a finally
 * block whether these steps succeed or throw. Capabilities are fixed answers rather than values
 * read from the unit, and learners are opened on a serial connector over TCP.
 */
using gc_commons.Learners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace gc_commons.Devices
{
    public class GC100 : Device
    {
        /// <summary>
        /// SendARP comes from the Windows iphlpapi library, so Populate can only obtain a MAC
        /// address where that library loads.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int destIp, int srcIP, byte[] macAddr, ref uint physicalAddrLen);

        /// <summary>
        /// Built at construction from the static table, which is already initialized by then, so it
        /// holds every entry; later edits to error_codes are not seen by existing instances.
        /// </summary>
        ILookup<string, string> error_codes_lookup = error_codes.ToLookup(x => x.Key, x => x.Value);
        public override ILookup<string, string> Error_Codes { get { return error_codes_lookup; } }

        public static Dictionary<string, string> error_codes = new Dictionary<string, string>
        {
            {"Unknown Command 1", "Invalid command syntax" },
            {"Unknown Command 2", "Invalid module address" },
            {"Unknown Command 3", "Invalid module address" },
            {"Unknown Command 4", "Invalid connector address" },
            {"Unknown Command 5", "IR command sent to sensor" },
            {"Unknown Command 6", "IR command sent to sensor" },
            {"Unknown Command 7", "IR command sent to sensor" },
            {"Unknown Command 8", "Offset set to an even value" },
            {"Unknown Command 9", "Exceeds max IR length" },
            {"Unknown Command 10", "Uneven number of IR transitions" },
            {"Unknown Command 11", "Module does not support relay cmd" },
            {"Unknown Command 12", "Carriage return not received" },
            {"Unknown Command 13", "Connector not configured as sensor" },
            {"Unknown Command 14", "Command not supported" },
            {"Unknown Command 15", "Exceeds max IR length" },
            {"Unknown Command 16", "Invalid number of IR transitions" },
            {"Unknown Command 21", "Module does not support IR" },
            {"Unknown Command 23", "Module soes not support this command" },
        };

        public override string Version
        {
            get
            {
                // Without a DeviceID the getter gives just "3.0"; with one it gives "3.0-12".
                if (string.IsNullOrWhiteSpace(DeviceID))
                {
                    return MajorVersion;
                }
                else
                {
                    return MajorVersion + "-" + DeviceID;
                }
            }
            // The unit's getversion reply, "version,0,3.0-12\r", is read from after its last comma
            // and trimmed. A value with a dash gives "major-device", and any further parts are
            // ignored. A value without a dash takes the device from its ending: "06" gives "06",
            // anything else gives "12".
            set
            {
                // LastIndexOf gives -1 when there is no comma, so the +1 makes the whole text the
                // value.
                value = value.Substring(value.LastIndexOf(',') + 1).Trim();
                if (value.Contains("-"))
                {
                    string[] versionStrings = value.Split('-');
                    MajorVersion = versionStrings[0];
                    DeviceID = versionStrings[1];
                }
                else
                {
                    // MajorVersion keeps the full value, ending included: "1.06" gives
                    // MajorVersion "1.06" and DeviceID "06".
                    MajorVersion = value;
                    if (value.EndsWith("06"))
                    {
                        DeviceID = "06";
                    }
                    else
                    {
                        DeviceID = "12";
                    }
                }
            }
        }

        internal override void Populate()
        {
            var connection = new GCConnect();
            connection.ConnectTcp(Address, 4998);
            try
            {
                Version = connection.RunCommandAnyResponse("getversion\r");
                // defaultModel has only "06" and "12", so any other DeviceID from a dash value
                // throws KeyNotFoundException after Version is already set.
                Model = defaultModel[DeviceID];

                // IPAddress.Parse needs a literal IPv4 address and throws on a host name.
                // BitConverter.ToInt32 keeps the four bytes in memory order, so SendARP receives
                // them in network order; srcIP 0 leaves the source unspecified.
                byte[] ipv4bytes = IPAddress.Parse(Address).GetAddressBytes();
                byte[] macAddrBytes = new byte[6];

                // The length goes in as the buffer size, 6, and comes back as the count of bytes
                // written, which bounds the loop below.
                uint macAddrLen = (uint)macAddrBytes.Length;
                if (SendARP(BitConverter.ToInt32(ipv4bytes, 0), 0, macAddrBytes, ref macAddrLen) != 0)
                    throw new InvalidOperationException("SendARP failed.");

                string macAddr = "";
                for (int i = 0; i < macAddrLen; i++)
                {
                    // Two lowercase hex digits per byte with no separators, uppercased afterwards:
                    // bytes 0x00, 0x0c, 0x1e give "000C1E".
                    macAddr += macAddrBytes[i].ToString("x2");
                }

                MAC_Address = macAddr.ToUpperInvariant();
            }
            finally
            {
                connection.DisconnectTcp();
            }
        }

        /// <summary>
        /// IR, serial and relay are reported whatever Version or DeviceID hold.
        /// </summary>
        public override bool IsIRDevice()
        {
            return true;
        }

        public override bool IsSerialDevice()
        {
            return true;
        }

        public override bool IsRelayDevice()
        {
            return true;
        }

        public override bool IsWifi()
        {
            return false;
        }

        public override bool IsDevBuild()
        {
            return false;
        }

        public override bool isValidVersion()
        {
            return false;
        }

        public override bool NeedsUpgrade()
        {
            return false;
        }

        public override bool CanUpgrade()
        {
            return false;
        }

        public override bool HasPOEOption()
        {
            return false;
        }

        /// <summary>
        /// Returns null when Connect fails, so callers must check the result.
        /// </summary>
        public Learner GetNewLearner(int serialConnector)
        {
            var learner = new GCTcpCommLearner(serialConnector);
            if (!learner.Connect(this))
            {
                return null;
            }
            return learner;
        }

        private Dictionary<string, string> defaultModel = new Dictionary<string, string>
        {
            {"06", "GC-100-06" },
            {"12", "GC-100-12" },
        };

        public override Learner GetNewLearner()
        {
            return GetNewLearner(1);
        }
    }
}
