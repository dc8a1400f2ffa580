/*
 * Describes an IR-only device that Populate leaves untouched. Version is stored exactly as
 * assigned and copied into MajorVersion with no parsing. The error table is empty, every
 * capability except IR and every upgrade question answers false, and learning goes through a
 * SerialLearner.
 */
using gc_commons.Learners;
using System.Collections.Generic;
using System.Linq;

namespace gc_commons.Devices
{
    public class GCIRL : Device
    {
        public static Dictionary<string, string> error_codes = new Dictionary<string, string>
        {
        };

        /// <summary>
        /// Built from the empty table above, so Error_Codes has no entries.
        /// </summary>
        ILookup<string, string> error_codes_lookup = error_codes.ToLookup(x => x.Key, x => x.Value);
        public override ILookup<string, string> Error_Codes { get { return error_codes_lookup; } }
        public override string Version
        {
            get
            {
                return version;
            }
            set
            {
                // DeviceID is not set here and keeps whatever it held.
                version = value;
                MajorVersion = value;
            }
        }

        /// <summary>
        /// Stays empty until Version is assigned, since Populate does nothing.
        /// </summary>
        private string version = "";

        public override bool IsIRDevice()
        {
            return true;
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

        public override bool IsWifi()
        {
            return false;
        }

        public override Learner GetNewLearner()
        {
            var learner = new SerialLearner();
            // Returns null when the serial Connect fails.
            if (!learner.Connect(this))
            {
                return null;
            }
            return learner;
        }

        public override bool IsSerialDevice()
        {
            return false;
        }

        public override bool IsRelayDevice()
        {
            return false;
        }

        internal override void Populate()
        {
        }
    }
}
