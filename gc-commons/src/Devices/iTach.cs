/*
 * Describes units on TCP port 4998 whose product type is the DeviceID part of the firmware text.
 * Populate sends getversion and getmac on one connection, the Version setter splits the reply, and
 * DeviceID picks the Model from defaultModel. Capability checks compare DeviceID with the code
 * constants, while validity and upgrade checks also read MajorVersion, MinorVersion, Model and
 * PKG. SetBrand opens its own connection for a single command.
 */
using gc_commons.Learners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace gc_commons.Devices
{
    public class iTach : Device
    {
        /// <summary>
        /// GC100PLUS counts as both IR and serial.
        /// </summary>
        const string WF2IR = "1001";
        const string IP2IR = "1005";
        const string WF2SL = "1007";
        const string IP2SL = "1009";
        const string WF2CC = "1010";
        const string IP2CC = "1008";
        const string GC100PLUS = "1003";

        ILookup<string, string> error_codes_lookup = error_codes.ToLookup(x => x.Key, x => x.Value);
        public override ILookup<string, string> Error_Codes { get { return error_codes_lookup; } }

        public static Dictionary<string, string> error_codes = new Dictionary<string, string>
        {
            { "ERR_001", "Invalid command syntax" },
            { "ERR_003", "Invalid connector address" },
            { "ERR_005", "Invalid frequency value" },
            { "ERR_007", "Invalid offset value" },
            { "ERR_008", "Invalid IR pulse count" },
            { "ERR_009", "Invalid IR pulse value" },
            { "ERR_010", "Uneven number of IR transitions" },
            { "ERR_011", "No carriage return found" },
            { "ERR_013", "IR command sent to sensor" },
            { "ERR_015", "No carriage return found" },
            { "ERR_016", "No carriage return found" },
            { "ERR_017", "Bad command syntax" },
            { "ERR_018", "Sensor command sent to IR connector" },
            { "ERR_020", "Exceeds max IR length" },
            { "ERR_024", "Invalid baud rate" },
            { "ERR_025", "Invalid flow control setting" },
            { "ERR_026", "Invalid parity setting" },
            { "ERR_027", "Settings are locked" },
        };

        /// <summary>
        /// E.g. "710-1001-05" gives major 710, DeviceID 1001, minor 05 and an empty suffix; the
        /// match is unanchored, so leading text is skipped.
        /// </summary>
        private Regex VersionRegex = new Regex(@"(\d+)-(\d+)-(\d+)([^\s]*)");

        private Dictionary<string, string> defaultModel = new Dictionary<string, string>
        {
            { IP2IR, "iTach IP2IR" },
            { IP2SL, "iTach IP2SL" },
            { IP2CC, "iTach IP2CC" },
            { WF2IR, "iTach WF2IR" },
            { WF2SL, "iTach WF2SL" },
            { WF2CC, "iTach WF2CC" },
            { GC100PLUS, "GC-100 Plus" },
        };

        public override string Version
        {
            get
            {
                return MajorVersion + "-" + DeviceID + "-" + MinorVersion + BuildSuffix;
            }
            set
            {
                Match match = VersionRegex.Match(value);
                if (match.Success)
                {
                    MajorVersion = match.Groups[1].Value;
                    DeviceID = match.Groups[2].Value;
                    MinorVersion = match.Groups[3].Value;
                    BuildSuffix = match.Groups[4].Value;
                }
                else
                {
                    throw new FormatException();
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
                // Substring(11) drops the first 11 characters, the length of "MACaddress,", and
                // Trim removes the trailing carriage return; a shorter reply throws.
                MAC_Address = connection.RunCommand("getmac\r", "MACaddress").Substring(11).Trim();
                // A DeviceID outside defaultModel throws KeyNotFoundException after Version and
                // MAC_Address are set; the finally still disconnects.
                Model = defaultModel[DeviceID];
            }
            finally
            {
                connection.DisconnectTcp();
            }
        }

        public override bool IsSerialDevice()
        {
            return DeviceID == WF2SL || DeviceID == IP2SL || DeviceID == GC100PLUS;
        }

        public override bool IsRelayDevice()
        {
            return DeviceID == WF2CC || DeviceID == IP2CC;
        }

        public override bool IsIRDevice()
        {
            return DeviceID == WF2IR || DeviceID == IP2IR || DeviceID == GC100PLUS;
        }

        public override bool IsDevBuild()
        {
            return false;
        }

        public override bool IsWifi()
        {
            return DeviceID == WF2IR || DeviceID == WF2SL || DeviceID == WF2CC;
        }

        public override bool isValidVersion()
        {
            // Only majors 700, 701 and 710 count as valid.
            return MajorVersion == "700" || MajorVersion == "701" || MajorVersion == "710";
        }

        public override bool HasPOEOption()
        {
            // Wired models only, excluding GC100PLUS.
            return !IsWifi() && !(DeviceID == GC100PLUS);
        }

        public override bool NeedsUpgrade()
        {
            if (MajorVersion == "710")
            {
                // On 710, an IR device whose PKG contains GCPK001 needs an upgrade whatever its
                // minor version.
                if (IsIRDevice() && PKG.Contains("GCPK001"))
                {
                    return true;
                }
                // This is a string comparison, so "5" differs from "05": "710-1009-04" needs an
                // upgrade and "710-1009-05" does not.
                if (MinorVersion != "05")
                {
                    return true;
                }
            }
            else if (MajorVersion == "700" && !Model.Contains("Audio") && DeviceID == GC100PLUS)
            {
                // Applies to major-700 GC100PLUS units whose Model lacks "Audio"; other 700 units
                // and all 701 units get false.
                return true;
            }
            return false;
        }

        public override bool CanUpgrade()
        {
            if (DeviceID == GC100PLUS)
            {
                return false;
            }
            // "700-1001-04" cannot upgrade, "700-1001-05" can, and every other non-GC100PLUS unit
            // can.
            return !(MajorVersion == "700" &&
                DeviceID == WF2IR &&
                int.Parse(MinorVersion) < 5);
        }

        public void SetBrand(string make, string model, string host)
        {
            var connection = new GCConnect();
            connection.ConnectTcp(Address, 4998);
            // make, model and host are joined by commas into one command ending in a carriage
            // return.
            connection.RunCommand($"setbrand,{make},{model},{host}\r", "setbrand");
            connection.DisconnectTcp();
        }

        public override Learner GetNewLearner()
        {
            var learner = new iTachLearner();
            // Returns null when Connect fails.
            if (!learner.Connect(this))
            {
                return null;
            }
            return learner;
        }
    }
}
