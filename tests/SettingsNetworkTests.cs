/*
 * Runs a settings category against the simulated drive in both directions: a value written on the
 * node is read into the models, and a model edit is pushed to the object dictionary and then
 * written to the node. Both tests use the first scanned node, which is why they share the
 * SimulatedDrive collection.
 */
using MCLIB_NET;
using MCManager.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Categories read from and written to the simulated drive.
    /// </summary>
    [Collection("SimulatedDrive")]
    public class SettingsNetworkTests
    {
        /// <summary>
        /// Takes the first scanned device and that device's first channel's first node; OnlineInfo
        /// ties the controller to that node.
        /// </summary>
        private static MotionController Connect(out INode node)
        {
            MCLIB_NET.MCLIB_NET.Instance.ScanDevices();
            Device device = MCLIB_NET.MCLIB_NET.Instance.DevicesGet()[0];
            node = device.ChannelsGet()[0].NodesGet()[0];
            return new MotionController("Drive N", MotionControllerType.MC7X, true) { OnlineInfo = new OnlineInfo { Device = device, NodeID = node.u8NodeID } };
        }

        [Fact]
        public void ReadingACategoryFillsBothModelsWithTheDrivesValues()
        {
            INode node;
            MotionController mc = Connect(out node);
            Assert.Equal(0u, node.WriteObject(0x6081, 0, 4, 12345));

            // Reading a category fills both ConfigHelper and ConfigHelperSync.
            CategoryHelper.ReadParametersFromCategory(Category.Profiler, mc);
            Assert.Equal(12345.0, mc.ConfigHelper.ProfilerSettings.ProfileVelocity);
            Assert.Equal(12345.0, mc.ConfigHelperSync.ProfilerSettings.ProfileVelocity);
        }

        [Fact]
        public void AnEditedValueIsModifiedUntilWrittenToTheDrive()
        {
            INode node;
            MotionController mc = Connect(out node);
            mc.ConfigHelper.ProfilerSettings.ProfileVelocity = 777;
            // Only the dictionary changes here, so Value differs from SyncValue until the category
            // is written.
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Profiler, mc);
            MCObject obj = mc.getObjectByIndex("0x6081", "0x00");
            Assert.NotEqual(obj.SyncValue, obj.Value);

            CategoryHelper.WriteParametersOfCategory(Category.Profiler, mc, false, false, true, CategoryHelper.GetMotionFriendlyCategoryInfo(Category.Profiler, mc));
            long i64Data;
            Assert.Equal(0u, node.ReadObject(0x6081, 0, out i64Data));
            Assert.Equal(777, i64Data);
            Assert.Equal(777.0, mc.ConfigHelperSync.ProfilerSettings.ProfileVelocity);
            // Compared as numbers, since the two may hold one value in different text forms.
            Assert.Equal(obj.Value.getNumericValueU32(), obj.SyncValue.getNumericValueU32());
        }
    }
}
