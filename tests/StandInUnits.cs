using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    [CollectionDefinition("units")]
    public class UnitsCollection : ICollectionFixture<StandInUnits> { }

    /// <summary>
    /// Runs stubs/gc_units.py once for every test in the "units" collection, learning the codes
    /// in tests/learn_codes.txt, and stops it at the end.
    /// </summary>
    public class StandInUnits : IDisposable
    {
        public const string ITACH_IP = "127.0.0.2", FLEX_IP = "127.0.0.3", GC200_IP = "127.0.0.4", GC100_IP = "127.0.0.5", NOBODY_IP = "127.0.0.9";
        public const string GC200_PASSWORD = "standin";

        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public StandInUnits()
        {
            // Each learner polls on a pool thread, and TcpLearner's and GCTcpCommLearner's go on
            // polling after StopLearn. On a two-core machine the pool then starves, socket reads
            // come late and two learned codes arrive as one; more workers keep the reads on time.
            ThreadPool.SetMinThreads(16, 16);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "gc_units.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string codes = Path.Combine(root, "tests", "learn_codes.txt");
            Codes = File.ReadAllLines(codes).Where(line => line.Trim() != "").ToArray();
            var ready = new ManualResetEventSlim();
            process = Process.Start(new ProcessStartInfo("python3", "-u \"" + Path.Combine(root, "stubs", "gc_units.py") + "\" \"" + codes + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (sender, line) =>
            {
                if (line.Data == null) return;
                lock (log) log.Add(line.Data);
                if (line.Data == "ready") ready.Set();
            };
            process.BeginOutputReadLine();
            if (!ready.Wait(15000))
            {
                throw new InvalidOperationException("The stand-in units did not start: " + string.Join("\n", Log));
            }
            SerialPort = Log.First(line => line.StartsWith("GC-IRL serial port: ")).Substring("GC-IRL serial port: ".Length);
        }

        /// <summary>The codes the units learn, in GC form.</summary>
        public string[] Codes { get; }

        /// <summary>The pseudo-terminal the stand-in GC-IRL sits on.</summary>
        public string SerialPort { get; }

        /// <summary>Every line the stand-in has logged so far.</summary>
        public string[] Log
        {
            get { lock (log) return log.ToArray(); }
        }

        /// <summary>
        /// Every line logged so far, once the given one is among them or two seconds have passed:
        /// a line reaches the log a little after the unit has answered.
        /// </summary>
        public string[] LogWith(string line)
        {
            for (int waited = 0; waited < 2000 && !Log.Contains(line); waited += 50)
            {
                Thread.Sleep(50);
            }
            return Log;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
