using System;
using System.Linq;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Enums;
using Xunit;

namespace Tests
{
    /// <summary>005 wizards against the simulated drive. Their view models build WPF brushes and use the WPF dispatcher,
    /// so they cannot load under Mono: the tests take the path the wizards join, from the drive test to the controller.</summary>
    [Collection("SimulatedDrive")]
    public class WizardsTests
    {
        /// <summary>
        /// The halls, encoder polarity, SinCos and resolver wizards and the torque tuning's identification look each
        /// proposal up in the controller by its decimal index and sub-index, show its name and value, and hand it to the
        /// page or write it to the drive: each must be an object of the controller that can be written.
        /// </summary>
        [Fact]
        public void WizardProposalsAreWritableObjectsOfTheController()
        {
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();
            INode node = MCLIB_NET.MCLIB_NET.Instance.DevicesGet()[0].Instance.ChannelsGet()[0].GetNodeByID(1);
            foreach (Int64 controlword in new Int64[] { 0x00, 0x80, 0x00 }) node.WriteObject(0x6040, 0, 2, controlword);
            MotionController mc = new MotionController("Wizards drive", MotionControllerType.Online, true);
            node.DigitalHallsTest.SetTestDuration(200);
            node.DigitalHallsTest.SetRatedVoltagePercentageUsed(10);
            node.EncoderPolarityTest.SetTestDuration(100);
            node.ResolverCommutationTest.SetTestDuration(100);
            node.SinCosCalibrationTest.SetTestDuration(200);
            foreach (IObjectsTest test in new IObjectsTest[] { node.DigitalHallsTest, node.EncoderPolarityTest, node.SinCosCalibrationTest,
                node.ResolverCommutationTest, node.OnlineIdentificationMultisinusTest })
            {
                test.Run();
                Assert.NotEmpty(test.ProposedObjects);
                foreach (tProposedObjectManaged proposed in test.ProposedObjects)
                {
                    MCObject obj = mc.getObjectByIndex(proposed.u32ObjectIndex.ToString(), proposed.u8ObjectSubindex.ToString());
                    Assert.True(obj != null, test.GetType().Name + " proposes 0x" + proposed.u32ObjectIndex.ToString("X4") + ", unknown to the controller");
                    Assert.Equal(AccessTypeValue.ReadWrite, obj.AccessType);
                }
            }
        }
    }
}
