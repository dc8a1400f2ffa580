/*
 * Checks that each kind of learner reports its version and learns the fixture's codes in order.
 * The learners come from units run by the shared fixture or from a GCIRL on its serial port.
 */
using System;
using System.Collections.Concurrent;
using gc_commons.Devices;
using gc_commons.Learners;
using Xunit;
using static Tests.StandInUnits;

namespace Tests
{
    [Collection("units")]
    public class LearnerTests
    {
        private readonly StandInUnits units;

        public LearnerTests(StandInUnits units)
        {
            this.units = units;
        }

        /// <summary>Starts learning and checks that the unit's two codes come back in GC form.</summary>
        private void LearnsBothCodes(Learner learner, Action whileLearning = null)
        {
            // Codes arrive through the learner's callback; the blocking collection hands them to
            // this thread, and each TryTake waits up to five seconds so a silent learner fails the
            // test instead of hanging it.
            var learned = new BlockingCollection<string>();
            Assert.True(learner.StartLearn(code => learned.Add(code)));
            whileLearning?.Invoke();
            foreach (string expected in units.Codes)
            {
                string code;
                Assert.True(learned.TryTake(out code, 5000), "no code learned");
                // A learned code may end in a carriage return, which the expected lines read from
                // the file lack.
                Assert.Equal(expected, code.TrimEnd('\r'));
            }
            learner.StopLearn();
        }

        [Fact]
        public void TcpLearnerOnTheITach()
        {
            var learner = (TcpLearner)DeviceFactory.buildDevice(ITACH_IP).GetNewLearner();
            Assert.Equal("710-1001-05\r", learner.Version);
            // Runs while learning is on: sending then must throw, and after StopLearn the same
            // code sends and gets a completeir reply.
            LearnsBothCodes(learner, () => Assert.Throws<SendWhileLearningException>(() => learner.SendIR(units.Codes[0] + "\r")));
            Assert.Equal("completeir,1:1,1\r", learner.SendIR(units.Codes[0] + "\r"));
            learner.Disconnect();
        }

        [Fact]
        public void NoLearnerFromAUnitWithoutTcp4998()
        {
            // A GC200 gives no learner, so GetNewLearner returns null.
            Assert.Null(DeviceFactory.buildGC200Device(GC200_IP).GetNewLearner());
        }

        [Fact]
        public void GCTcpCommLearnerOnTheGC100SerialConnector()
        {
            var gc100 = (GC100)DeviceFactory.buildDevice(GC100_IP);
            // Connector 3 is refused with ArgumentException, while the call without an argument
            // returns a learner.
            Assert.Throws<ArgumentException>(() => gc100.GetNewLearner(3));
            Learner learner = gc100.GetNewLearner();
            Assert.Equal("3.0-12", learner.Version);
            LearnsBothCodes(learner);
            learner.Disconnect();
        }

        [Fact]
        public void SerialLearnerOnAGCIRL()
        {
            Learner learner = new GCIRL { Address = units.SerialPort }.GetNewLearner();
            Assert.NotNull(learner);
            Assert.StartsWith("ver,", learner.Version);
            LearnsBothCodes(learner);
            learner.Disconnect();
        }
    }
}
