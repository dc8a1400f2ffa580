/*
 * Holds one CSV row describing a downloadable firmware asset. The constants are the values that
 * FirmwareDownloader.DownloadFile compares against Device, Asset and Type, and Location is the
 * address it downloads from.
 */
using System;

namespace gc_commons.Firmware
{
    class FirmwareRecord
    {
        public const string DEVICE_FLEX = "flex";
        public const string DEVICE_ITACH = "itach";
        public const string DEVICE_GC100 = "gc100";

        public const string ASSET_WEB = "web";
        public const string ASSET_FIRMWARE = "firmware";
        public const string ASSET_INTERMEDIATEFIRMWARE = "firmwareintermediate";

        public const string TYPE_WIFI = "wifi";
        public const string TYPE_ETHERNET = "ethernet";

        public String Device { get; set; }
        public String Type { get; set; }
        public String Asset { get; set; }
        public String Oem { get; set; }
        public String Version { get; set; }
        public String Location { get; set; }

    }
}
