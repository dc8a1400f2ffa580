/*
 * Gathers the beacons heard in three seconds, then rebuilds each unit from its address and handles
 * it by class. Flex units get the OEM make, a model chosen by Wi-Fi or PoE, and the OEM host, and
 * are read back through the HTTP Version and Network models; GC200 units print their web page
 * version and the OEM page set for their product line. The iTach, Flex and GC100 met last in
 * address order are kept in locals for the later steps. Those steps learn a code on the iTach and
 * post it to the Flex, learn one through the GC100, and then set up the iTach's network.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using gc_commons;
using gc_commons.Devices;
using OEMConfigurator;
using FlexHttp = gc_commons.HttpModels.Flex;

namespace Example
{
    /// <summary>
    /// Finds the units on the network by their beacons, identifies each one, brands each Flex
    /// with the OEM's names and reads back its names and network settings through the Flex's HTTP
    /// models, picks the OEM web pages for each Flex and GC200, learns one IR code from the iTach
    /// and sends it on the Flex, learns one through the GC-100's serial connector, and sets up the
    /// iTach's network.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // Keyed by address: TryAdd keeps the first device heard for an address and drops later
            // beacons from it, so each unit is handled once.
            var heard = new ConcurrentDictionary<string, Device>();
            var listener = new BeaconListener();
            listener.Start(beacon => heard.TryAdd(beacon.Device.Address, beacon.Device));
            // Units are gathered only in this window; a unit that sends no beacon during it takes
            // no part in any later step.
            Thread.Sleep(3000);
            listener.Stop();

            OEMConfig oem = OEMConfig.fetch();
            iTach itach = null;
            Flex flexUnit = null;
            GC100 gc100Unit = null;
            foreach (Device beacon in heard.Values.OrderBy(device => device.Address))
            {
                // These values come from the beacon's tags, before the unit is contacted.
                Console.WriteLine("{0} at {1}: {2}, version {3}, MAC {4}, needs upgrade: {5}",
                    beacon.GetType().Name, beacon.Address, beacon.Model, beacon.Version, beacon.MAC_Address, beacon.NeedsUpgrade());
                // A second object is built from the address alone, so its model, version and MAC
                // can be printed beside the beacon's.
                Device unit = DeviceFactory.buildDevice(beacon.Address);
                Console.WriteLine("  read from the unit: {0}, version {1}, MAC {2}", unit.Model, unit.Version, unit.MAC_Address);
                if (unit is Flex flex)
                {
                    // Wi-Fi is tested before PoE, so a unit reporting both gets the Wi-Fi model; a
                    // unit reporting neither gets the plain IP model.
                    string model = flex.IsWifi() ? oem.FlexWifiModel : flex.IsPOE() ? oem.FlexIPPOEModel : oem.FlexIPModel;
                    flex.SetBrand(oem.Make, model, oem.Host);
                    // Read back after SetBrand, so the printed make, model and host show what the
                    // unit now reports.
                    var version = new FlexHttp.Version().Get<FlexHttp.Version>(flex.Address);
                    Console.WriteLine("  branded: {0} {1}, host {2}, firmware {3}", version.Make, version.Model, version.Host, version.FirmwareVersion);
                    Console.WriteLine("  network: DHCP {0}", new FlexHttp.Network().Get<FlexHttp.Network>(flex.Address).DHCP);
                    PrintPages(oem.GetFlexWebFiles(flex.IsWifi()));
                    flexUnit = flex;
                }
                else if (unit is GC200 gc200)
                {
                    Console.WriteLine("  web pages {0}, need upgrade: {1}", gc200.WebpageVersion, gc200.WebNeedsUpgrade());
                    // The product line is tested in the order IR, HDMI, relay; anything else falls
                    // through to SL.
                    PrintPages(oem.GetGC200WebFiles(gc200.IsIR() ? OEMConfig.IR : gc200.IsHDMI() ? OEMConfig.HDMI : gc200.IsRelay() ? OEMConfig.RELAY : OEMConfig.SL));
                }
                else if (unit is iTach)
                {
                    itach = (iTach)unit;
                }
                else if (unit is GC100 gc100)
                {
                    gc100Unit = gc100;
                }
            }

            // From here on an iTach, a Flex and a GC100 must have been found above.
            Console.WriteLine("Learning from the iTach at {0}...", itach.Address);
            Code code = Learn(itach.GetNewLearner());
            Console.WriteLine("  GC:            {0}", code.ToStringGC());
            Console.WriteLine("  GC compressed: {0}", code.ToStringGCCompressed());
            Console.WriteLine("  hex:           {0}", code.ToStringHex());
            Console.WriteLine("  JSON:          {0}", code.ToStringJson());
            // The iTach-learned code goes to the Flex as its HTTP model; Success reports whether
            // the post succeeded.
            Console.WriteLine("  sent on the Flex at {0}: {1}", flexUnit.Address, code.toHttpModel().Post(flexUnit.Address).Success);

            Console.WriteLine("Learning through serial connector 1 of the GC-100 at {0}...", gc100Unit.Address);
            Console.WriteLine("  GC:            {0}", Learn(gc100Unit.GetNewLearner()).ToStringGC());

            // SecurityMethod 1 is posted as Security=2. The &, = and + in the passphrase must
            // survive the form encoding; the iTach network test in DeviceCallTests reads such a
            // passphrase back unchanged.
            var network = new iTachNetworkConfig { DHCP = true, SSID = "Home Net", SecurityMethod = 1, Passphrase = "a&b=c+d" };
            iTachNetworkConfigurator.Configure(itach.Address, itach.MAC_Address, network);
            Console.WriteLine("Set up the iTach's network: DHCP, SSID {0}, WPA passphrase {1}", network.SSID, network.Passphrase);
        }

        /// <summary>
        /// Learns the first code the learner hears, then stops and disconnects it.
        /// </summary>
        static Code Learn(gc_commons.Learners.Learner learner)
        {
            // The queue hands the learned text from the learner's callback to this thread. Take
            // has no time limit, so this call waits until the learner reports something.
            var learned = new BlockingCollection<string>();
            learner.StartLearn(text => learned.Add(text));
            // Only the first text is converted. CodeFromLearnedCommand gives null for lines that
            // carry no code, such as completeir, and that null is returned.
            Code code = CodeFormatter.CodeFromLearnedCommand(learned.Take());
            // Learning is stopped and then the learner is disconnected, both only after a text has
            // arrived.
            learner.StopLearn();
            learner.Disconnect();
            return code;
        }

        static void PrintPages(WebFile[] pages)
        {
            Console.WriteLine("  OEM web pages: {0}", string.Join(", ", pages.Select(page => page.Filename)));
        }
    }
}
