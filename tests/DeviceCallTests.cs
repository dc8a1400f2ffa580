/*
 * Runs the device classes against units at fixed addresses and checks that each call changes what
 * the unit later reports. The calls covered are iTach branding seen in its beacon, the Flex brand,
 * MAC, version and network models, GC200 MAC changes behind a password, LED, web files, format and
 * reboot, a code posted to a Flex, and the iTach network form. Brand and MAC changes are put back
 * in finally blocks or at the end of a fact. Calls whose effect can't be read back are checked
 * through the request log that units keeps.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using gc_commons;
using gc_commons.Devices;
using gc_commons.HttpModels;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.StandInUnits;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection share its fixture and don't run in parallel with each other,
    /// which matters because these facts change the same units.
    /// </summary>
    [Collection("units")]
    public class DeviceCallTests
    {
        private readonly StandInUnits units;

        public DeviceCallTests(StandInUnits units)
        {
            this.units = units;
        }

        [Fact]
        public void ITachSetBrandShowsInItsBeacon()
        {
            var itach = (iTach)DeviceFactory.buildDevice(ITACH_IP);
            // The brand is set before listening starts; the loop below then waits for a beacon
            // from this address.
            itach.SetBrand("Acme", "AcmeIR", "acme-ir");
            try
            {
                var heard = new BlockingCollection<Device>();
                var listener = new BeaconListener();
                listener.Start(beacon => heard.Add(beacon.Device));
                Device branded = null;
                // Takes beacons until one comes from ITACH_IP, waiting up to three seconds for
                // each. If none arrives, TryTake returns false, branded is left null and the
                // assertion fails.
                while (heard.TryTake(out branded, 3000) && branded.Address != ITACH_IP) { }
                listener.Stop();
                Assert.Equal(new[] { "Acme", "AcmeIR", "acme-ir" }, new[] { branded.Make, branded.Model, branded.ConfigName });
            }
            finally
            {
                // Kept in finally so the unit's beacon names are reset even when the assertion
                // throws.
                itach.SetBrand("StandIn", "iTachWF2IR", "itach-standin");
            }
        }

        [Fact]
        public void FlexSetBrandAndSetMac()
        {
            var flex = (Flex)DeviceFactory.buildDevice(FLEX_IP);
            try
            {
                flex.SetBrand("Acme", "Acme Flex", "acme-flex");
                var read = DeviceFactory.buildDevice(FLEX_IP);
                Assert.Equal(new[] { "Acme", "Acme Flex" }, new[] { read.Make, read.Model });

                flex.SetMac("020000000B01");
                Assert.Equal("020000000B01", DeviceFactory.buildDevice(FLEX_IP).MAC_Address);

                // This overload sets the MAC, make, model and host in one call, as the read that
                // follows shows.
                flex.SetMac("020000000B02", "Other", "Other Flex", "other-flex");
                read = DeviceFactory.buildDevice(FLEX_IP);
                Assert.Equal(new[] { "020000000B02", "Other", "Other Flex" }, new[] { read.MAC_Address, read.Make, read.Model });
            }
            finally
            {
                // Resets the MAC and the brand together, because the fact changed both.
                flex.SetMac("02000000A003", "StandIn", "Flex WiFi", "flex-standin");
            }
        }

        [Fact]
        public void FlexVersionAndNetworkModels()
        {
            var flex = (Flex)DeviceFactory.buildDevice(FLEX_IP);
            try
            {
                flex.SetBrand("Acme", "Acme Flex", "acme-flex");
                // Host is the host given to SetBrand; FirmwareVersion stays the unit's own
                // 710-2000-21.
                var version = new gc_commons.HttpModels.Flex.Version().Get<gc_commons.HttpModels.Flex.Version>(FLEX_IP);
                Assert.Equal(new[] { "Acme", "Acme Flex", "acme-flex", "710-2000-21" }, new[] { version.Make, version.Model, version.Host, version.FirmwareVersion });
            }
            finally
            {
                flex.SetBrand("StandIn", "Flex WiFi", "flex-standin");
            }

            var sent = new gc_commons.HttpModels.Flex.Network { DHCP = false, IpAddress = "127.0.0.30", SubnetMask = "255.0.0.0", Ssid = "Home Net",
                SecurityMode = gc_commons.HttpModels.Flex.Network.SECURITY_WPA2, SecurityKey = "secret" };
            // The POST sets every network field, and the Get below reads all of them back.
            Assert.True(sent.Post(FLEX_IP).Success);
            var read = sent.Get<gc_commons.HttpModels.Flex.Network>(FLEX_IP);
            // SECURITY_WPA2 reads back as 3.
            Assert.Equal(new object[] { false, "127.0.0.30", "255.0.0.0", "Home Net", 3, "secret" },
                new object[] { read.DHCP, read.IpAddress, read.SubnetMask, read.Ssid, read.SecurityMode, read.SecurityKey });
            // A PUT carrying only DHCP = true still succeeds, and the next read shows DHCP on.
            Assert.True(new gc_commons.HttpModels.Flex.Network { DHCP = true }.Put(FLEX_IP).Success);
            Assert.True(sent.Get<gc_commons.HttpModels.Flex.Network>(FLEX_IP).DHCP);
        }

        [Fact]
        public void GC200SetMacNeedsThePassword()
        {
            GC200 gc200 = DeviceFactory.buildGC200Device(GC200_IP);
            // A wrong password gives 401 with Success false, and the MAC read afterwards is
            // unchanged.
            Response refused = gc200.SetMac(new gc_commons.HttpModels.GC200.Id { MACaddress = "020000000C01" }, "wrong");
            Assert.False(refused.Success);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal("02000000A004", DeviceFactory.buildGC200Device(GC200_IP).MAC_Address);

            Assert.True(gc200.SetMac(new gc_commons.HttpModels.GC200.Id { MACaddress = "020000000C01" }, GC200_PASSWORD).Success);
            Assert.Equal("020000000C01", DeviceFactory.buildGC200Device(GC200_IP).MAC_Address);
            // Puts the MAC back; the result isn't checked.
            gc200.SetMac(new gc_commons.HttpModels.GC200.Id { MACaddress = "02000000A004" }, GC200_PASSWORD);
        }

        [Fact]
        public void GC200AndFlexUpkeep()
        {
            GC200 gc200 = DeviceFactory.buildGC200Device(GC200_IP);
            // The response Message is JSON whose sequence field holds the pattern that was sent.
            Response led = gc200.SetLEDPattern(GC200.BLINK_PATTERN);
            Assert.True(led.Success);
            Assert.Equal(GC200.BLINK_PATTERN, (string)JObject.Parse(led.Message)["sequence"]);

            // WebpageVersion is filled by this call. GC200_IR_1.2 counts as not current and as
            // needing an upgrade, which matches the rules in DeviceRulesTests.
            gc200.GetWebVersionFromFile();
            Assert.Equal("GC200_IR_1.2", gc200.WebpageVersion);
            Assert.False(gc200.WebpagesAreCurrent());
            Assert.True(gc200.WebNeedsUpgrade());
            Assert.True(gc200.ManifestIsValid());

            // Format makes the manifest invalid, and reading the version file afterwards gives an
            // empty string.
            gc200.Format();
            Assert.False(gc200.ManifestIsValid());
            gc200.GetWebVersionFromFile();
            Assert.Equal("", gc200.WebpageVersion);

            // Reboot and the Flex format can't be read back, so the exact request lines, each with
            // an empty JSON body, are looked for in the units log.
            gc200.Reboot();
            ((Flex)DeviceFactory.buildDevice(FLEX_IP)).Format();
            Assert.Contains("gc200 POST /api/host/reset/ {}", units.LogWith("gc200 POST /api/host/reset/ {}"));
            Assert.Contains("flex POST /api/v1/disk/format/ {}", units.LogWith("flex POST /api/v1/disk/format/ {}"));
        }

        [Fact]
        public void CodePostedToTheFlex()
        {
            // Connector 2 becomes the port, and offset 5 gives a preamble of 4 values, so the
            // first four values go to preamble and the rest to irCode.
            Code code = CodeFactory.BuildFromGCFormat("sendir,1:2,5,38000,2,5,343,171,21,64,21,21,21,1500");
            Response response = code.toHttpModel().Post(FLEX_IP);
            Assert.True(response.Success);
            JObject sent = JObject.Parse(response.Message);
            Assert.Equal(2, (int)sent["port"]);
            Assert.Equal(38000, (int)sent["frequency"]);
            Assert.Equal(2, (int)sent["repeat"]);
            Assert.Equal("343,171,21,64", (string)sent["preamble"]);
            Assert.Equal("21,21,21,1500", (string)sent["irCode"]);

            // A unit that drops the connection without answering gives a failed Response.
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            // The listener took port 0, so the system chose a free port. The thread reads one
            // request, waits 200 ms and closes the connection without replying.
            dropping.Start();
            var drop = new Thread(() =>
            {
                using (TcpClient client = dropping.AcceptTcpClient())
                {
                    client.GetStream().Read(new byte[4096], 0, 4096);
                    Thread.Sleep(200);
                }
            });
            drop.Start();
            // Post reports the dropped connection as Success false instead of throwing.
            Assert.False(code.toHttpModel().Post("127.0.0.1:" + ((IPEndPoint)dropping.LocalEndpoint).Port).Success);
            // The thread is joined before the listener stops, so the accepted connection is closed
            // first.
            drop.Join();
            dropping.Stop();
        }

        [Fact]
        public void ITachNetworkConfiguration()
        {
            // In the posted form, the space in the SSID goes out as + and SecurityMethod 1 becomes
            // Security=2.
            var config = new iTachNetworkConfig { locked = true, IPAddress = "127.0.0.20", SubnetMask = "255.0.0.0", SSID = "Home Net", SecurityMethod = 1, Passphrase = "secret" };
            iTachNetworkConfigurator.Configure(ITACH_IP, "02000000A002", config);
            string posted = "itach POST /config.htm LOCK=on&MAC=02000000A002&IP=127.0.0.20&MASK=255.0.0.0&NetType=0&SSID=Home+Net&Security=2"
                + "&WEPAUTH=0&WEPINDEX=0&Key1=&Key2=&Key3=&Key4=&PASSPHRASE=secret&clksubmit=Save";
            Assert.Contains(posted, units.LogWith(posted));
            // The settings page holds the decoded values one per line, so Home Net keeps its space
            // and DHCP false shows as DHCP=off.
            string settings = new WebClient().DownloadString("http://" + ITACH_IP + "/config.htm");
            Assert.Contains("DHCP=off\nIP=127.0.0.20\nKey1=\n", settings);
            Assert.Contains("LOCK=on\nMAC=02000000A002\nMASK=255.0.0.0\n", settings);
            Assert.Contains("SSID=Home Net\nSecurity=2\n", settings);

            // Second call: DHCP on, empty SSID, SecurityMethod 0 and locked unset. The page then
            // shows an empty IP, LOCK=off, Security=0 and the passphrase's &, = and + unchanged.
            config = new iTachNetworkConfig { DHCP = true, SSID = "", SecurityMethod = 0, Passphrase = "a&b=c+d" };
            iTachNetworkConfigurator.Configure(ITACH_IP, "02000000A002", config);
            settings = new WebClient().DownloadString("http://" + ITACH_IP + "/config.htm");
            Assert.Contains("PASSPHRASE=a&b=c+d\n", settings);
            Assert.Contains("DHCP=on\nIP=\n", settings);
            Assert.Contains("LOCK=off\n", settings);
            Assert.Contains("Security=0\n", settings);
        }
    }
}
