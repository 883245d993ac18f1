/*
 * Exercises the MCLIB_NET wrapper against the simulated CANopen drive through the CiA 402 objects
 * it reads and writes. Node() rescans the adapter, resets any fault on node 1 and waits for the
 * motor to stop, so each test starts from Switch on disabled whatever the previous test left. Read
 * fails the test on any unsuccessful read, and WaitFor polls a condition until a deadline. The
 * tests cover scanning, the enable sequence with a profile position move, a following-error fault
 * and its history, monitoring, and the commissioning tests' proposals and errors.
 */
using System;
using System.Diagnostics;
using System.Linq;
using SimMotor = MCLIB.SimMotor;
using MCLIB_NET;
using Xunit;

namespace Tests
{
    /// <summary>MCLIB_NET against the simulated drive (stubs/MCLIB). Tests that drive node 1 share this collection.</summary>
    [Collection("SimulatedDrive")]
    public class DriveTests
    {
        /// <summary>Node 1 of the scanned adapter, brought to Switch on disabled.</summary>
        private static INode Node()
        {
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();
            INode node = MCLIB_NET.MCLIB_NET.Instance.DevicesGet()[0].Instance.ChannelsGet()[0].GetNodeByID(1);
            // Controlword 0x00, 0x80, 0x00 gives the fault-reset bit a rising edge, which clears a
            // fault, then drops it so a later reset can rise again.
            foreach (Int64 controlword in new Int64[] { 0x00, 0x80, 0x00 }) node.WriteObject(0x6040, 0, 2, controlword);
            // Velocity actual value (0x606C) at 0 means the motor has stopped before the caller
            // goes on.
            WaitFor(() => Read(node, 0x606C) == 0);
            return node;
        }

        private static Int64 Read(INode node, UInt32 index, Byte sub = 0)
        {
            Int64 value;
            // A non-zero return code fails the test here, so callers never get a value from a
            // failed read.
            Assert.Equal(0u, node.ReadObject(index, sub, out value));
            return value;
        }

        private static void WaitFor(Func<Boolean> condition, Int32 ms = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The deadline is checked before each 5 ms sleep, so a condition that never holds
            // fails after about ms milliseconds instead of hanging.
            while (!condition()) { Assert.True(watch.ElapsedMilliseconds < ms, "timed out"); System.Threading.Thread.Sleep(5); }
        }

        [Fact]
        public void ScanFindsTheAdapterAndItsNode()
        {
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();
            Device device = MCLIB_NET.MCLIB_NET.Instance.DevicesGet().Single();
            Assert.Contains("usb-to-can", device.DeviceInfoGet().strFriendlyName.ToLowerInvariant());
            Channel channel = device.Instance.ChannelsGet()[0];
            INode node = channel.GetNodeByID(1);
            // GetNodeByID must hand back the same instance the channel lists, not a new one.
            Assert.Same(node, channel.NodesGet().Single());
            Assert.Equal(ENodeTypeManaged.CAN, node.NodeTypeGet());
            Assert.Null(channel.GetNodeByID(2));
            Assert.True(MCLIB_NET.MCLIB_NET.Instance.IsValidVersion((UInt32)Read(node, 0x1018, 2), 14403, (UInt32)Read(node, 0x1018, 3), 1, false, 0, false, 0, false, 0));
        }

        [Fact]
        public void StateMachineEnablesAndAProfilePositionMoveReachesItsTarget()
        {
            INode node = Node();
            // Shutdown (0x06), switch on (0x07) and enable operation (0x0F) in CiA 402 order;
            // skipping a step leaves the drive short of Operation enabled.
            foreach (Int64 controlword in new Int64[] { 0x06, 0x07, 0x0F }) node.WriteObject(0x6040, 0, 2, controlword);
            // Under mask 0x6F, 0x27 is Operation enabled; 0x23 after DisableMotor is Switched on.
            Assert.Equal(0x27, Read(node, 0x6041) & 0x6F);
            // Mode 1 is profile position; 0x6081, 0x6083 and 0x6084 set its velocity, acceleration
            // and deceleration.
            node.WriteObject(0x6060, 0, 1, 1);
            node.WriteObject(0x6081, 0, 4, 20000);
            node.WriteObject(0x6083, 0, 4, 200000);
            node.WriteObject(0x6084, 0, 4, 200000);
            Int64 target = Read(node, 0x6064) + 3000;
            node.WriteObject(0x607A, 0, 4, target);
            // 0x1F raises the new-set-point bit to start the move, and 0x0F clears it again.
            node.WriteObject(0x6040, 0, 2, 0x1F);
            node.WriteObject(0x6040, 0, 2, 0x0F);
            // Statusword bit 10 (0x400) is target reached.
            WaitFor(() => (Read(node, 0x6041) & 0x400) != 0);
            Assert.Equal(target, Read(node, 0x6064));
            node.MotionController.DisableMotor();
            Assert.Equal(0x23, Read(node, 0x6041) & 0x6F);
        }

        [Fact]
        public void AFollowingErrorFaultsTheDriveAndIsKeptInTheFaultHistory()
        {
            INode node = Node();
            // Writing 0 to sub 0 empties the error history, so the count read later holds only
            // this test's fault.
            node.WriteObject(0x1003, 0, 1, 0);
            node.MotionController.EnableMotor();
            node.WriteObject(0x6060, 0, 1, 1);
            // A torque limit of 20 with a following error window of 100 on a 50000 move lets the
            // position fall behind until the drive faults.
            node.WriteObject(0x6072, 0, 2, 20);
            node.WriteObject(0x6065, 0, 4, 100);
            node.WriteObject(0x607A, 0, 4, 50000);
            node.WriteObject(0x6040, 0, 2, 0x1F);
            // 0x08 under mask 0x4F is the Fault state.
            WaitFor(() => (Read(node, 0x6041) & 0x4F) == 0x08);
            Assert.Equal(1, Read(node, 0x1003, 0));
            // 0x8611 is the CiA 402 following error code.
            Assert.Equal(0x8611, Read(node, 0x1003, 1));
            // A faulted drive cannot be enabled, and the wrapper reports that as an exception with
            // this message.
            Assert.Equal("STATE_MACHINE_UNABLE_TO_REACH_STATE", Assert.Throws<Exception>(() => node.MotionController.EnableMotor()).Message);
            // The limits are restored before the reset so later moves do not fault again.
            node.WriteObject(0x6072, 0, 2, 3000);
            node.WriteObject(0x6065, 0, 4, 10000);
            // Node() performs the fault reset on node 1, which node already refers to, so its
            // return value is not needed.
            Node();
            // 0x40 under mask 0x4F is Switch on disabled, showing the fault has cleared.
            Assert.Equal(0x40, Read(node, 0x6041) & 0x4F);
        }

        [Fact]
        public void MonitoringRecordsAMappedObject()
        {
            INode node = Node();
            Monitoring monitoring = node.Monitoring;
            monitoring.Init();
            // RunAsync refuses to start while no register is mapped.
            Assert.Equal("MONITORING_NO_ENTRIES", Assert.Throws<Exception>(() => monitoring.RunAsync()).Message);
            monitoring.MapRegisterToEntry(1, new Register { address = new Address { index = 0x6064, subIndex = 0 }, dataSize = EDataSizeManaged.INT32 });
            monitoring.SamplingRate = 10;
            monitoring.Duration = 20;
            Int32 events = 0;
            monitoring.AttachNewSamplesCollectedEventHandler(() => events++);
            monitoring.RunAsync();
            Assert.Equal(EMonitoringStateManaged.Preparing, monitoring.State);
            WaitFor(() => monitoring.State == EMonitoringStateManaged.Complete);
            // Sampling rate 10 over duration 20 must give 20 time values whose last is 19.0, to 6
            // decimal places.
            Assert.Equal(20, monitoring.GetTimeValues().Count);
            Assert.Equal(19.0, monitoring.GetTimeValues().Last(), 6);
            // The motor is idle, so each sample of the position actual value equals the value read
            // afterwards.
            Assert.All(monitoring.GetSamplesForEntry(1), sample => Assert.Equal(Read(node, 0x6064), sample));
            Assert.True(events > 0);
        }

        [Fact]
        public void WizardTestsProposeWhatTheyMeasureOnTheMotor()
        {
            INode node = Node();
            node.DigitalHallsTest.SetTestDuration(200);
            node.DigitalHallsTest.SetRatedVoltagePercentageUsed(10);
            node.DigitalHallsTest.Run();
            Assert.Equal(new Int64[] { 0, 1 }, node.DigitalHallsTest.ProposedObjects.Select(o => o.i64ObjectValue));
            node.EncoderPolarityTest.SetTestDuration(100);
            node.EncoderPolarityTest.Run();
            Assert.Equal(1, node.EncoderPolarityTest.ProposedObjects.Single().i64ObjectValue);
            node.ResolverCommutationTest.SetTestDuration(100);
            node.ResolverCommutationTest.Run();
            // The proposal is the resolver offset in radians scaled to 65536 counts per turn,
            // within 2 counts; an offset of π/2 would give 16384.
            Assert.InRange(node.ResolverCommutationTest.ProposedObjects.Single().i64ObjectValue, SimMotor.ResolverOffset / (2 * Math.PI) * 65536 - 2, SimMotor.ResolverOffset / (2 * Math.PI) * 65536 + 2);
            node.SinCosCalibrationTest.SetTestDuration(200);
            node.SinCosCalibrationTest.Run();
            Int64[] sincos = node.SinCosCalibrationTest.ProposedObjects.Select(o => o.i64ObjectValue).ToArray();
            // The second proposal must lie within 1 % of full scale 65535.
            Assert.InRange(sincos[1], 65535 * 0.99, 65535);
            // The first proposal over 65535 must match the cosine-to-sine amplitude ratio within 3
            // %.
            Assert.InRange(sincos[0] / 65535.0, 0.97 * SimMotor.CosAmplitude / SimMotor.SinAmplitude, 1.03 * SimMotor.CosAmplitude / SimMotor.SinAmplitude);
        }

        [Fact]
        public void AFailingTestRunReportsItsError()
        {
            DigitalHallsTest test = Node().DigitalHallsTest;
            // A duration of 1 is rejected when set, before any run.
            Assert.Equal("MCLIB_VALUE_LESS_THAN_MINIMUM", Assert.Throws<Exception>(() => test.SetTestDuration(1)).Message);
            test.SetTestDuration(100);
            // At 1 % of rated voltage the halls do not give a valid sequence, so Run fails.
            test.SetRatedVoltagePercentageUsed(1);
            Assert.Equal("DIGITAL_HALLS_TEST_HALL_SEQUENCE_ERROR", Assert.Throws<Exception>(() => test.Run()).Message);
            test.SetRatedVoltagePercentageUsed(10);
            test.SetTestDuration(5000);
            var running = new System.Threading.ManualResetEventSlim();
            // The first status event shows the long run is under way, so Stop lands mid-run.
            test.AttachTestStatusEventHandler(status => running.Set());
            System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() => test.Run());
            Assert.True(running.Wait(5000));
            test.Stop();
            // Task.Wait wraps what Run throws in an AggregateException, so the message is read
            // from InnerException.
            Assert.Equal("TEST_STOPPED_BY_USER", Assert.Throws<AggregateException>(() => run.Wait()).InnerException.Message);
        }
    }
}
