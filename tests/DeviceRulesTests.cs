/*
 * Checks device rules that need no unit on the network: building a Device from beacon text or a
 * version string, and splitting versions into parts. It also covers spotting development builds,
 * each class's upgrade, Wi-Fi and PoE rules, and reading GC200 web page versions as decimals. Each
 * fact sets fields directly and reads back the results.
 */
using System;
using System.Globalization;
using System.Threading;
using gc_commons.Devices;
using Xunit;

namespace Tests
{
    public class DeviceRulesTests
    {
        [Fact]
        public void BeaconsMakeDevices()
        {
            // The MAC is the twelve hex digits inside the UUID. Tags are matched by pattern, so
            // the trailing carriage return is ignored.
            Beacon itach = Beacon.MakeBeacon("AMXB<-UUID=Unit_02000A0B0C0D><-SDKClass=Utility><-Make=StandIn><-Model=iTachWF2IR>"
                + "<-Revision=710-1001-05><-Pkg_Level=GCPK002><-Config-Name=iTach><-Config-URL=http://127.0.0.2><-PCB_PN=025-0026-06><-Status=Ready>\r");
            var device = Assert.IsType<iTach>(itach.Device);
            Assert.Equal("iTachWF2IR", device.Model);
            // 710-1001-05 splits into major 710, device ID 1001 and minor 05, which keeps its
            // leading zero as text.
            Assert.Equal(new[] { "710", "1001", "05" }, new[] { device.MajorVersion, device.DeviceID, device.MinorVersion });
            Assert.Equal("02000A0B0C0D", device.MAC_Address);
            Assert.Equal("GCPK002", device.PKG);
            Assert.Equal("025-0026-06", device.PCB);
            Assert.Equal("Utility", device.SDK);
            Assert.Equal("iTach", device.ConfigName);

            // Revision 3.0-12 picks GC100 with device ID 12, and the MAC is found between the
            // UUID's underscores.
            Beacon gc100 = Beacon.MakeBeacon("AMXB<-UUID=GC100_02000D0E0F10_Unit><-SDKClass=Utility><-Make=StandIn><-Model=GC-100-12><-Revision=3.0-12>\r");
            Assert.IsType<GC100>(gc100.Device);
            Assert.Equal("12", gc100.Device.DeviceID);
            Assert.Equal("02000D0E0F10", gc100.Device.MAC_Address);

            // Text not starting with AMXB gives null, while an AMXB beacon without a Revision
            // throws.
            Assert.Null(Beacon.MakeBeacon("NOTIFY * HTTP/1.1\r\n"));
            Assert.Throws<FormatException>(() => Beacon.MakeBeacon("AMXB<-UUID=Unit_02000A0B0C0D><-Model=Flex>\r"));
        }

        [Fact]
        public void FactoryPicksTheClassByVersion()
        {
            // From these versions: 4001 builds a GC200, 2000 and 3000 a Flex, 1005 an iTach, and
            // the 3.0-06 form a GC100. An xx before the minor marks a development build and still
            // picks the same class.
            Assert.IsType<GC200>(DeviceFactory.buildDeviceFromVersion("710-4001-03"));
            Assert.IsType<Flex>(DeviceFactory.buildDeviceFromVersion("710-2000-21"));
            Assert.IsType<Flex>(DeviceFactory.buildDeviceFromVersion("710-3000-20"));
            Assert.IsType<iTach>(DeviceFactory.buildDeviceFromVersion("710-1005-05"));
            Assert.IsType<GC100>(DeviceFactory.buildDeviceFromVersion("3.0-06"));
            Assert.True(Assert.IsType<Flex>(DeviceFactory.buildDeviceFromVersion("710-2000-xx21")).IsDevBuild());
            Assert.True(Assert.IsType<GC200>(DeviceFactory.buildDeviceFromVersion("710-4001-xx3")).IsDevBuild());
        }

        [Fact]
        public void VersionsAndTheDevMark()
        {
            // xx is dropped from Version and sets the development mark; 21 becomes the minor and b
            // the build suffix.
            var flex = new Flex { Version = "710-2000-xx21b" };
            Assert.Equal(new[] { "710", "2000", "21", "b" }, new[] { flex.MajorVersion, flex.DeviceID, flex.MinorVersion, flex.BuildSuffix });
            Assert.Equal("710-2000-21b", flex.Version);
            Assert.True(flex.IsDevBuild());
            // This needs an upgrade although plain 710-2000-21 doesn't, as
            // FlexGC200AndGC100UpgradeRules shows.
            Assert.True(flex.NeedsUpgrade());
            // Each Version assignment recomputes the mark: suffix c3 is no development build,
            // while b is one even without xx.
            flex.Version = "710-2000-21c3";
            Assert.False(flex.IsDevBuild());
            flex.Version = "710-2000-21b";
            Assert.True(flex.IsDevBuild());
            // A bare 2000 is rejected for a Flex.
            Assert.Throws<FormatException>(() => flex.Version = "2000");

            var gc200 = new GC200 { Version = "710-4001-xx3" };
            Assert.True(gc200.IsDevBuild());
            Assert.True(gc200.NeedsUpgrade());
            // Without xx, minor 3 on a 4001 needs no upgrade.
            gc200.Version = "710-4001-3";
            Assert.False(gc200.NeedsUpgrade());
            Assert.Throws<FormatException>(() => new iTach { Version = "iTach" });

            // A six-port GC-100's dashless getversion reply, carriage return and all.
            var sixPort = new GC100 { Version = "version,0,3.0.06\r" };
            // The carriage return is dropped: the major version is 3.0.06 and the device ID is its
            // last part, 06.
            Assert.Equal(new[] { "3.0.06", "06" }, new[] { sixPort.MajorVersion, sixPort.DeviceID });
        }

        [Fact]
        public void ITachUpgradeRules()
        {
            // Minor 05 with package GCPK002 is current; GCPK001 on the same version needs an
            // upgrade, so the package counts as well as the version.
            var wf2ir = new iTach { Version = "710-1001-05", PKG = "GCPK002", Model = "iTach WF2IR" };
            Assert.False(wf2ir.NeedsUpgrade());
            Assert.True(wf2ir.IsWifi());
            Assert.False(wf2ir.HasPOEOption());
            wf2ir.PKG = "GCPK001";
            Assert.True(wf2ir.NeedsUpgrade());
            // A 1005 with minor 5 and an empty package needs an upgrade; a 1005 at 05 has a PoE
            // option.
            Assert.True(new iTach { Version = "710-1005-5", PKG = "" }.NeedsUpgrade());
            Assert.True(new iTach { Version = "710-1005-05" }.HasPOEOption());

            // On major 700, 1001 at 04 can't upgrade but 1001 at 05 can. A 1003 named GC-100 Plus
            // can't upgrade, still needs an upgrade, and has no PoE option.
            Assert.False(new iTach { Version = "700-1001-04" }.CanUpgrade());
            Assert.True(new iTach { Version = "700-1001-05" }.CanUpgrade());
            var plus = new iTach { Version = "700-1003-01", Model = "GC-100 Plus" };
            Assert.False(plus.CanUpgrade());
            Assert.True(plus.NeedsUpgrade());
            Assert.False(plus.HasPOEOption());
        }

        [Fact]
        public void FlexGC200AndGC100UpgradeRules()
        {
            // A 3000 Flex at 20 needs an upgrade, has PoE and no Wi-Fi. With no PCB it can't
            // upgrade; PCB xxx-xxxx-9 and 025-0035-0A allow it, and xxx-xxxx-8 doesn't.
            var flex = new Flex { Version = "710-3000-20" };
            Assert.True(flex.NeedsUpgrade());
            Assert.False(flex.IsWifi());
            Assert.True(flex.HasPOEOption());
            Assert.False(flex.CanUpgrade());
            flex.PCB = "xxx-xxxx-9";
            Assert.True(flex.CanUpgrade());
            flex.PCB = "xxx-xxxx-8";
            Assert.False(flex.CanUpgrade());
            flex.PCB = "025-0035-0A";
            Assert.True(flex.CanUpgrade());
            Assert.False(new Flex { Version = "710-2000-21" }.NeedsUpgrade());

            // 4003 at 02 needs no upgrade, 4002 at 01 and 4009 at 09 do, and 4004 has PoE.
            Assert.False(new GC200 { Version = "710-4003-02" }.NeedsUpgrade());
            Assert.True(new GC200 { Version = "710-4002-01" }.NeedsUpgrade());
            Assert.True(new GC200 { Version = "710-4009-09" }.NeedsUpgrade());
            Assert.True(new GC200 { Version = "710-4004-02" }.HasPOEOption());

            var gc100 = new GC100 { Version = "3.0-12" };
            // A GC100 gives false for every upgrade, Wi-Fi and PoE check.
            Assert.False(gc100.NeedsUpgrade() || gc100.CanUpgrade() || gc100.IsWifi() || gc100.HasPOEOption());
        }

        [Fact]
        public void WebpageVersions()
        {
            var gc200 = new GC200 { WebpageVersion = "GC200_IR_2" };
            // The number after the last underscore is read as a decimal: GC200_IR_2 gives 2 and
            // counts as current.
            Assert.Equal(2m, gc200.DecimalWebpageVersion());
            Assert.True(gc200.WebpagesAreCurrent());
            Assert.False(gc200.WebNeedsUpgrade());
            gc200.WebpageVersion = "GC200_IR_1.2";
            Assert.Equal(1.2m, gc200.DecimalWebpageVersion());
            // 1.2 and 2.5 need an upgrade, while 1.3 and 2 don't.
            Assert.True(gc200.WebNeedsUpgrade());
            gc200.WebpageVersion = "GC200_IR_1.3";
            Assert.False(gc200.WebNeedsUpgrade());
            gc200.WebpageVersion = "GC200_IR_2.5";
            Assert.True(gc200.WebNeedsUpgrade());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE the decimal separator is a comma, yet 2.5 still reads as 2.5, so the
                // parse doesn't follow the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2.5m, gc200.DecimalWebpageVersion());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // An empty string, a missing number or a non-number each give 0 and need an upgrade.
            foreach (string malformed in new[] { "", "GC200_IR", "GC200_IR_x" })
            {
                gc200.WebpageVersion = malformed;
                Assert.Equal(0m, gc200.DecimalWebpageVersion());
                Assert.True(gc200.WebNeedsUpgrade());
            }
        }
    }
}
