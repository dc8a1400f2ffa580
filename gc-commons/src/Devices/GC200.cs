/*
 * Models a unit managed over HTTP. Populate fetches identity and unit records through the Id and
 * Unit models, stores their fields, and passes the firmware text to the Version setter. That
 * setter fills MajorVersion, DeviceID, MinorVersion, BuildSuffix and the dev-build flag, and a GET
 * of version.csv then supplies WebpageVersion. DeviceID selects the product type. NeedsUpgrade
 * compares MinorVersion with that type's CURRENT constant, and WebNeedsUpgrade compares the page
 * version with CURRENT_WEBPAGE_VERSION. The remaining methods each send one request to Address.
 */
using gc_commons.HttpModels;
using gc_commons.HttpModels.GC200;
using gc_commons.Learners;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace gc_commons.Devices
{
    public class GC200 : Device
    {
        /// <summary>
        /// Sequences for SetLEDPattern; DETECTED_PATTERN and BLINK_PATTERN hold the same text.
        /// </summary>
        public const string READY_TO_MAC_PATTERN = "-1,1,500";
        public const string READY_PATTERN = "0,1,500,500";
        public const string DETECTED_PATTERN = "-1,1,50,1";
        public const string FAILED_PATTERN = "0,1,20,20";
        public const string BLINK_PATTERN = "-1,1,50,1";
        /// <summary>
        /// Per-type MinorVersion thresholds used by NeedsUpgrade; the webpage one is compared with
        /// DecimalWebpageVersion.
        /// </summary>
        public static readonly decimal CURRENT_IR_VERSION = 3;
        public static readonly decimal CURRENT_RS232_VERSION = 2;
        public static readonly decimal CURRENT_RELAY_VERSION = 2;
        public static readonly decimal CURRENT_HDMI_VERSION = 2;
        public static readonly decimal CURRENT_WEBPAGE_VERSION = 1.3M;
        public string Host { get; set; }
        public string Line { get; set; }
        public string SerialNumber { get; set; }
        public string UnitAddress { get; set; }
        public string Password { get; set; }
        public string WebpageVersion { get; set; }
        ILookup<string, string> error_codes_lookup = error_codes.ToLookup(x => x.Key, x => x.Value);
        public override ILookup<string, string> Error_Codes { get { return error_codes_lookup; } }

        public static Dictionary<string, string> error_codes = new Dictionary<string, string>
        {
            {"ERR 001", "Unknown Command"},
            {"ERR 002", "Bad Syntax"},
            {"ERR 003", "Invalid Address"},
            {"ERR 004", "Missing Carriage Return"},
            {"ERR 005", "Not Supported"},
            {"ERR 007", "Internal Error"},
            {"ERR IR001", "IR Error"},
            {"ERR IR002", "invalid frequency"},
            {"ERR IR003", "invalid repeat"},
            {"ERR IR004", "invalid offset"},
            {"ERR IR005", "invalid pulse"},
            {"ERR IR006", "invalid pairs"},
            {"ERR IR008", "port unavailable/busy"},
            {"ERR IR020", "IR-in busy"},
            {"ERR IR021", "IR-in overflow"},
            {"ERR SL001", "Invalid 'baudrate' value"},
            {"ERR SL004", "Invalid 'databits' value"},
            {"ERR SL003", "Invalid 'parity' value"},
            {"ERR SL005", "Invalid 'stopbits' value"},
            {"ERR SL002", "Invalid 'flowcontrol' value"},
            {"ERR SL006", "Invalid 'duplex' value"},
            {"ERR SL007", "Invalid 'gender' value"},
            {"ERR RO001", "Invalid 'type'"},
            {"ERR RO002", "Invalid 'state'"},
            {"ERR SW001", "Invalid 'state'"},
            {"ERR SW010", "Frame Too Large"},
            {"ERR SW011", "Initiator TX Failure"},
            {"ERR SI001", "Unavailable port"},
            {"ERR SI002", "Invalid 'port' value"},
            {"ERR SI003", "Invalid 'timer' value"},
        };

        /// <summary>
        /// Starts true, so a unit whose Version was never set counts as a dev build; each
        /// successful Version set overwrites it.
        /// </summary>
        bool devBuildMarked = true;

        /// <summary>
        /// E.g. "1-4001-xx3b" gives major 1, DeviceID 4001, the xx marker, minor 3 and suffix "b".
        /// The match is unanchored, so leading text is skipped.
        /// </summary>
        private Regex VersionRegex = new Regex(@"(\d+)-(\d+)-(xx)?(\d+)([^\s]*)");

        public override string Version {
            get
            {
                // The xx marker is not written back, so "1-4001-xx3b" reads back as "1-4001-3b".
                return MajorVersion + "-" + DeviceID + "-" + MinorVersion + BuildSuffix;
            }
            set
            {
                Match match = VersionRegex.Match(value);
                if (match.Success)
                {
                    MajorVersion = match.Groups[1].Value;
                    DeviceID = match.Groups[2].Value;
                    devBuildMarked = !string.IsNullOrEmpty(match.Groups[3].Value);
                    MinorVersion = match.Groups[4].Value;
                    BuildSuffix = match.Groups[5].Value;
                }
                else
                {
                    // Throws before any field changes, so the previous version stays.
                    throw new FormatException();
                }
            }
        }

        /// <summary>
        /// Public entry point to the internal Populate.
        /// </summary>
        public void PopulateHttp()
        {
            Populate();
        }

        internal override void Populate()
        {
            Id ident = new Id().Get<Id>(Address);
            Make = ident.make;
            Model = ident.model;
            PCB = ident.board;
            // A firmware text that fails the pattern stops Populate here. Make, Model and PCB are
            // then already updated, while MAC_Address, Line, Host, the Unit fields and
            // WebpageVersion keep their old values.
            Version = ident.firmware;
            MAC_Address = ident.MACaddress;
            Line = ident.line;
            Host = ident.host;

            Unit unit = new Unit().Get<Unit>(Address);
            SerialNumber = unit.SN;
            UnitAddress = unit.address;

            // Runs last; a web error there only clears WebpageVersion and undoes nothing above.
            GetWebVersionFromFile();
        }

        public void GetWebVersionFromFile()
        {
            WebRequest request = WebRequest.Create(new Uri("http://" + Address + "/version.csv", UriKind.Absolute));
            request.ContentType = "application/text";
            // A timeout after 1000 ms surfaces as the WebException caught below.
            request.Timeout = 1000;
            request.Method = "GET";

            try
            {
                string versionString;
                using (var webResponse = request.GetResponse())
                using (var reader = new System.IO.StreamReader(webResponse.GetResponseStream()))
                {
                    versionString = reader.ReadToEnd();
                }

                // Only the first comma-separated field is kept; text without a comma is kept
                // whole.
                var versionStrings = versionString.Split(',');
                WebpageVersion = versionStrings[0];
            }
            catch (WebException)
            {
                // Empty text makes DecimalWebpageVersion return 0, which WebNeedsUpgrade counts as
                // needing an upgrade.
                WebpageVersion = "";
            }
        }

        public bool ManifestIsValid()
        {
            return new Manifest().Post(Address).Success;
        }

        public override bool IsIRDevice()
        {
            return IsIR();
        }

        public bool IsIR()
        {
            // DeviceID codes: 4001 IR, 4002 RS232, 4003 relay, 4004 HDMI.
            return DeviceID == "4001";
        }

        public override bool IsSerialDevice()
        {
            return IsRS232();
        }

        public bool IsRS232()
        {
            return DeviceID == "4002";
        }

        public override bool IsRelayDevice()
        {
            return IsRelay();
        }

        public bool IsRelay()
        {
            return DeviceID == "4003";
        }

        public bool IsHDMI()
        {
            return DeviceID == "4004";
        }

        public override bool IsDevBuild()
        {
            // Either the xx marker or any suffix marks a dev build: "1-4001-3b" is dev, "1-4001-3"
            // is not.
            return devBuildMarked || !string.IsNullOrWhiteSpace(BuildSuffix);
        }

        /// <summary>
        /// Parses the third underscore-separated piece, so "a_b_2" gives 2. Empty text, fewer than
        /// three pieces, or text that does not parse all give 0. The dot is the decimal point in
        /// every culture.
        /// </summary>
        public decimal DecimalWebpageVersion()
        {
            if (string.IsNullOrWhiteSpace(WebpageVersion))
            {
                return 0;
            }
            var pieces = WebpageVersion.Split('_');
            if (pieces.Length < 3)
            {
                return 0;
            }
            decimal version;
            if (decimal.TryParse(pieces[2], NumberStyles.Number, CultureInfo.InvariantCulture, out version))
            {
                return version;
            }
            return 0;
        }

        public bool WebpagesAreDev()
        {
            decimal pageVersion = DecimalWebpageVersion();
            // Any non-zero fractional part, such as 2.5, marks the pages as dev, except the current
            // release's own. 0 means unknown and is never dev.
            return pageVersion != 0 && (pageVersion % 1) != 0 && pageVersion != CURRENT_WEBPAGE_VERSION;
        }

        public bool WebpagesAreCurrent()
        {
            decimal pageVersion = DecimalWebpageVersion();
            // 0 (unknown) is never current; 1.3 and 2 are current, 1.2 is not.
            return pageVersion != 0 && pageVersion >= CURRENT_WEBPAGE_VERSION;
        }

        public override bool isValidVersion()
        {
            return true;
        }

        public override bool NeedsUpgrade()
        {
            // After a successful Version set MinorVersion holds digits only, so the parse
            // succeeds. IR minor "2" is below 3 and needs an upgrade; "3" needs one only as a dev
            // build.
            if (IsIR())
            {
                return decimal.Parse(MinorVersion) < CURRENT_IR_VERSION || IsDevBuild();
            }
            else if (IsRS232())
            {
                return decimal.Parse(MinorVersion) < CURRENT_RS232_VERSION || IsDevBuild();
            }
            else if (IsRelay())
            {
                return decimal.Parse(MinorVersion) < CURRENT_RELAY_VERSION || IsDevBuild();
            }
            else if (IsHDMI())
            {
                return decimal.Parse(MinorVersion) < CURRENT_HDMI_VERSION || IsDevBuild();
            }
            else
            {
                // An unrecognized DeviceID counts as needing an upgrade.
                return true;
            }
        }

        public bool WebNeedsUpgrade()
        {
            // 0 and 1.2 give true, 1.3 and 2 give false, and 2.5 gives true because it is current
            // but dev.
            return !WebpagesAreCurrent() || WebpagesAreDev();
        }

        public override bool CanUpgrade()
        {
            return true;
        }

        public Response SetMac(Id id, string password)
        {
            return id.Put(Address, password);
        }

        public Response SetLEDPattern(string sequence)
        {
            // The sequence, usually one of the *_PATTERN constants, is set on an LEDPattern and
            // sent by PUT.
            return new LEDPattern { sequence = sequence }.Put(Address);
        }

        public override bool IsWifi()
        {
            return false;
        }

        public bool IsEthernet()
        {
            return true;
        }

        public bool IsPOE()
        {
            // A missing PCB reads as not PoE; otherwise the board text must contain 025-0035
            // anywhere.
            if (string.IsNullOrWhiteSpace(PCB))
            {
                return false;
            }
            return PCB.Contains("025-0035");
        }

        public override bool HasPOEOption()
        {
            // IsEthernet is constant true, so every unit reports the option; IsPOE tells whether
            // the board itself has it.
            return IsEthernet();
        }

        public void Format()
        {
            new Format().Post(Address);
        }

        public void Reboot()
        {
            new Reset().Post(Address);
        }

        public override Learner GetNewLearner()
        {
            // Returns null when Connect fails.
            var learner = new iTachLearner();
            if (!learner.Connect(this))
            {
                return null;
            }
            return learner;
        }
    }
}
