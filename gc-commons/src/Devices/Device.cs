/*
 * Describes a device as plain string properties plus abstract version, capability, upgrade and
 * learner members that each concrete model fills in. DeviceFactory picks the subclass, sets
 * Address and, when the device answers over TCP, Version, then calls Populate.
 */
using System;
using System.Linq;

namespace gc_commons.Devices
{
    public abstract class Device
    {
        public string MajorVersion { get; set; }
        public string DeviceID { get; set; }
        public string MinorVersion { get; set; }
        public string BuildSuffix { get; set; }
        /// <summary>
        /// Holds the IP text: DeviceFactory copies the address it was given, and BeaconListener the
        /// beacon sender's address.
        /// </summary>
        public string Address { get; set; }
        public string Model { get; set; }
        public string MAC_Address { get; set; }
        public string SDK { get; set; }
        public string Make { get; set; }
        public string Status { get; set; }
        public string PKG { get; set; }
        public string PCB { get; set; }
        public string ConfigName { get; set; }
        public abstract System.Linq.ILookup<string, string> Error_Codes { get; }
        public abstract string Version { get; set;}
        public abstract bool isValidVersion();
        public abstract bool IsIRDevice();
        public abstract bool IsSerialDevice();
        public abstract bool IsRelayDevice();
        public abstract bool IsDevBuild();
        public abstract bool NeedsUpgrade();
        public abstract bool CanUpgrade();
        public abstract bool HasPOEOption();
        public abstract bool IsWifi();
        /// <summary>
        /// Runs after Address is set; a WebException it throws makes DeviceFactory return null.
        /// Being internal, only this assembly can call it.
        /// </summary>
        abstract internal void Populate();
        public abstract gc_commons.Learners.Learner GetNewLearner();
    }
}
