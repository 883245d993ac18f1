using System;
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
        /// The halls, encoder polarity, SinCos and resolver wizards and the torque tuning's identification take their test
        /// from the controller's node, look each proposal up in the controller by its decimal index and sub-index, show
        /// its name and value, and hand it to the page or (resolver, resistance, inductance) write it to the drive.
        /// </summary>
        [Fact]
        public void WizardProposalsAreObjectsOfTheControllerAndReachTheDrive()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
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
                        obj.Value = proposed.i64ObjectValue.ToString();
                        Assert.False(mc.writeMCObjectToNetworkConfirmed(obj).ErrorFound, obj.Name);
                        Int64 value;
                        node.ReadObject(proposed.u32ObjectIndex, proposed.u8ObjectSubindex, out value);
                        Assert.Equal(proposed.i64ObjectValue, value);
                    }
                }
            }
            finally
            {
                manager.removeAllControllers();
            }
        }
    }
}
