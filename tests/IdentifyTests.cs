/*
 * Checks how the library identifies the units that the shared fixture serves on loopback
 * addresses. DeviceFactory builds each unit's device type and reads its model, version and MAC.
 * GCConnect runs a command session, and BeaconListener hears each unit's beacon. When a check must
 * run apart from the test host, RunProgram feeds a short script to Mono's csharp and the test
 * parses what it printed. That is needed to measure CPU time free of other tests, or to see an
 * exception the host would outlive.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using gc_commons;
using gc_commons.Devices;
using Xunit;
using static Tests.StandInUnits;

namespace Tests
{
    /// <summary>
    /// Joining the "units" collection gives this class the shared fixture, so the units are already
    /// running, and xUnit does not run it alongside the other classes in that collection.
    /// </summary>
    [Collection("units")]
    public class IdentifyTests
    {
        [Fact]
        public void BuildDeviceIdentifiesEachUnit()
        {
            var itach = Assert.IsType<iTach>(DeviceFactory.buildDevice(ITACH_IP));
            Assert.Equal(new[] { "iTach WF2IR", "710-1001-05", "02000000A002" }, new[] { itach.Model, itach.Version, itach.MAC_Address });

            var flex = Assert.IsType<Flex>(DeviceFactory.buildDevice(FLEX_IP));
            Assert.Equal(new[] { "Flex WiFi", "710-2000-21", "02000000A003", "xxx-xxxx-10" }, new[] { flex.Model, flex.Version, flex.MAC_Address, flex.PCB });

            var gc200 = Assert.IsType<GC200>(DeviceFactory.buildDevice(GC200_IP));
            Assert.Equal(new[] { "GC200 IR", "710-4001-03", "02000000A004", "IR" }, new[] { gc200.Model, gc200.Version, gc200.MAC_Address, gc200.Line });
            GC200 direct = DeviceFactory.buildGC200Device(GC200_IP);
            Assert.Equal(new[] { "SI0004", GC200_IP, "710-4001-03" }, new[] { direct.SerialNumber, direct.UnitAddress, direct.Version });

            // An address where no unit answers yields null from both factory methods.
            Assert.Null(DeviceFactory.buildDevice(NOBODY_IP));
            Assert.Null(DeviceFactory.buildGC200Device(NOBODY_IP));
        }

        [Fact]
        public void BuildDeviceReadsTheGC100sMacWithSendARP()
        {
            var gc100 = Assert.IsType<GC100>(DeviceFactory.buildDevice(GC100_IP));
            Assert.Equal("GC-100-12", gc100.Model);
            // The version "3.0-12" splits at its dash into the major version "3.0" and the device
            // ID "12".
            Assert.Equal(new[] { "3.0-12", "3.0", "12" }, new[] { gc100.Version, gc100.MajorVersion, gc100.DeviceID });
            // 127.0.0.5 belongs to lo, so the MAC is lo's hardware address.
            string lo = File.ReadAllText("/sys/class/net/lo/address").Trim().Replace(":", "").ToUpperInvariant();
            Assert.Equal(lo, gc100.MAC_Address);
        }

        [Fact]
        public void CommandSession()
        {
            var conn = new GCConnect();
            Assert.True(conn.ConnectTcp(ITACH_IP));
            Assert.Equal("710-1001-05\r", conn.RunCommand("getversion\r"));
            // Each reply keeps its trailing carriage return; the second argument names the reply
            // to wait for, and an array lists several acceptable ones.
            Assert.Equal("MACaddress,02000000A002\r", conn.RunCommand("getmac\r", "MACaddress"));
            Assert.Equal("IR Learner Disabled\r", conn.RunCommand("stop_IRL\r", new[] { "IR Learner Enabled", "IR Learner Disabled" }));
            // An unknown command gets an error reply, which after trimming must be one of the
            // codes a new iTach lists.
            Assert.True(new iTach().Error_Codes.Contains(conn.RunCommandAnyResponse("bogus\r").Trim()));

            // SendHex takes bytes written as space-separated hex pairs; the loop gives the reply
            // up to three seconds, in 100 ms steps, to end with a carriage return before it is
            // read back in the same hex form.
            conn.SendHex("67 65 74 76 65 72 73 69 6F 6E 0D");
            for (int wait = 0; wait < 30 && !conn.GetResponseData().EndsWith("\r"); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("37 31 30 2D 31 30 30 31 2D 30 35 0D", conn.GetHexResponse());

            // With the timeout lowered to 500, waiting for a reply that never comes raises
            // TimeoutException instead of blocking.
            conn.Timeout = 500;
            Assert.Throws<TimeoutException>(() => conn.RunCommand("getversion\r", "never sent"));
            conn.DisconnectTcp();

            // A unit that closes the session leaves the read loop idle. A program of its own measures
            // its CPU time for a second, free of the other tests' work.
            string[] closed = RunProgram("var unit = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); unit.Start();\n"
                + "bool connected = new gc_commons.GCConnect().ConnectTcp(\"127.0.0.1\", ((System.Net.IPEndPoint)unit.LocalEndpoint).Port);\n"
                + "unit.AcceptTcpClient().Close(); System.Threading.Thread.Sleep(300);\n"
                + "var self = System.Diagnostics.Process.GetCurrentProcess(); var before = self.TotalProcessorTime;\n"
                + "System.Threading.Thread.Sleep(1000); self.Refresh();\n"
                + "System.Console.WriteLine(connected + \" \" + (int)(self.TotalProcessorTime - before).TotalMilliseconds);\n").Split(' ');
            // The script prints whether it connected and the milliseconds of CPU its process used
            // during a one-second sleep after the unit closed; more than 300 fails the test.
            Assert.Equal("True", closed[0]);
            Assert.InRange(int.Parse(closed[1]), 0, 300);
        }

        [Fact]
        public void BeaconListenerHearsEveryUnit()
        {
            // Mono's own sockets share the port (it sets SO_REUSEADDR), so another program holds it.
            var holder = Process.Start(new ProcessStartInfo("python3", "-c \"import socket,sys; s=socket.socket(socket.AF_INET,socket.SOCK_DGRAM); s.bind(('',9131)); print('held',flush=True); sys.stdin.read()\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Reading "held" first ensures the port is bound before Start tries it, so Start must
            // raise BeaconPortBusyException.
            Assert.Equal("held", holder.StandardOutput.ReadLine());
            Assert.Throws<BeaconListener.BeaconPortBusyException>(() => new BeaconListener().Start(beacon => { }));
            // Closing its input ends the script's read, so it exits and frees the port for the
            // listener below.
            holder.StandardInput.Close();
            holder.WaitForExit();

            var heard = new ConcurrentDictionary<string, Beacon>();
            var listener = new BeaconListener();
            // Beacons are keyed by address, so repeats from one unit overwrite each other; the
            // loop waits up to three seconds for all four.
            listener.Start(beacon => heard[beacon.Device.Address] = beacon);
            for (int wait = 0; wait < 30 && heard.Count < 4; wait++)
            {
                Thread.Sleep(100);
            }
            listener.Stop();

            Assert.IsType<iTach>(heard[ITACH_IP].Device);
            // These values come from the beacon, whose model has no space, unlike the one
            // buildDevice read.
            Assert.Equal(new[] { "iTachWF2IR", "02000000A002", "710-1001-05" }, new[] { heard[ITACH_IP].Device.Model, heard[ITACH_IP].Device.MAC_Address, heard[ITACH_IP].Device.Version });
            Assert.IsType<Flex>(heard[FLEX_IP].Device);
            Assert.IsType<GC200>(heard[GC200_IP].Device);
            Assert.Equal("GC-100-12", Assert.IsType<GC100>(heard[GC100_IP].Device).Model);

            // After Stop no callback may fire, so the cleared dictionary must stay empty for 1.5
            // seconds.
            heard.Clear();
            Thread.Sleep(1500);
            Assert.Empty(heard);

            // Stopped from inside its own callback, the listener ends quietly and hears no more. The
            // test host outlives exceptions that would end a program, so a program of its own tries it.
            Assert.Equal("heard 1\n", RunProgram("int calls = 0; var listener = new gc_commons.Devices.BeaconListener();\n"
                + "listener.Start(beacon => { System.Threading.Interlocked.Increment(ref calls); listener.Stop(); });\n"
                + "System.Threading.Thread.Sleep(2500); System.Console.WriteLine(\"heard \" + calls);\n"));
        }

        /// <summary>
        /// Runs a short program through Mono's csharp with gc-commons.dll, checks that it exits
        /// cleanly and returns what it printed.
        /// </summary>
        private static string RunProgram(string program)
        {
            // The csharp shell reads the program from standard input with the library referenced
            // by its path, and closing that input ends the script.
            var caller = Process.Start(new ProcessStartInfo("csharp", "-r:\"" + typeof(BeaconListener).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            caller.StandardInput.Write(program);
            caller.StandardInput.Close();
            // Standard error is appended after standard output, so an error message shows up in a
            // failed comparison.
            string output = caller.StandardOutput.ReadToEnd() + caller.StandardError.ReadToEnd();
            caller.WaitForExit();
            Assert.Equal(0, caller.ExitCode);
            return output;
        }
    }
}
