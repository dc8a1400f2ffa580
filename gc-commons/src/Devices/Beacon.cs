using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace gc_commons.Devices
{
    /// <summary>
    /// One discovery beacon: AMXB followed by &lt;-Tag=value&gt; pairs, such as
    /// AMXB&lt;-UUID=Unit_0A1B2C3D4E5F&gt;&lt;-Model=iTachWF2IR&gt;&lt;-Revision=710-1001-05&gt;.
    /// </summary>
    public class Beacon
    {
        private static Regex TagRegex = new Regex(@"<-([^=>]+)=([^>]*)>");
        private static Regex MacRegex = new Regex(@"[0-9A-Fa-f]{12}");

        /// <summary>
        /// The unit that sent the beacon, picked and versioned from its Revision tag.
        /// </summary>
        public Device Device { get; set; }

        /// <summary>
        /// Returns null for text that is no beacon. A missing Revision, or one the picked class
        /// can't parse, throws FormatException.
        /// </summary>
        public static Beacon MakeBeacon(string text)
        {
            if (!text.StartsWith("AMXB"))
            {
                return null;
            }
            var tags = new Dictionary<string, string>();
            foreach (Match match in TagRegex.Matches(text))
            {
                tags[match.Groups[1].Value] = match.Groups[2].Value;
            }
            string revision;
            if (!tags.TryGetValue("Revision", out revision))
            {
                throw new FormatException("The beacon has no Revision.");
            }
            Device device = DeviceFactory.buildDeviceFromVersion(revision);
            device.Make = Tag(tags, "Make");
            device.Model = Tag(tags, "Model");
            device.SDK = Tag(tags, "SDKClass");
            device.PKG = Tag(tags, "Pkg_Level");
            device.PCB = Tag(tags, "PCB_PN");
            device.Status = Tag(tags, "Status");
            device.ConfigName = Tag(tags, "Config-Name");
            Match mac = MacRegex.Match(Tag(tags, "UUID") ?? "");
            device.MAC_Address = mac.Success ? mac.Value : null;
            return new Beacon { Device = device };
        }

        private static string Tag(Dictionary<string, string> tags, string name)
        {
            string value;
            return tags.TryGetValue(name, out value) ? value : null;
        }
    }
}
