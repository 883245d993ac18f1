using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using MCLIB_NET;
using MCManager.Models;
using MCTools.Models;
using MCTools.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>008 tools against the simulated drive, connected through the core.</summary>
    [Collection("SimulatedDrive")]
    public class ToolsDriveTests
    {
        private static void WithDrive(Action<MotionController, INode> test)
        {
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[0];
                test(mc, mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID));
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        private static Int64 Read(INode node, UInt32 index, Byte sub = 0)
        {
            Int64 value;
            Assert.Equal(0u, node.ReadObject(index, sub, out value));
            return value;
        }

        [Fact]
        public void RegisterWatcherWritesARegisterOfTheCurrentDriveAndReadsItBack()
        {
            WithDrive((mc, node) =>
            {
                RegisterWatcherViewModel vm = new RegisterWatcherViewModel();
                RegisterWatchValue row = vm.RegistersWatchList[0];
                // What the grid does when the user types the index and the value.
                typeof(RegisterWatcherViewModel).GetMethod("ValidateIndex", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { row, "24705" });
                typeof(RegisterWatcherViewModel).GetMethod("ValidateValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { row, "1234" });
                Assert.Equal("0x6081", row.Index);
                Assert.Equal("0x4D2", row.Value);

                vm.OnWriteSingleRegisterValue(row);
                Assert.Equal(1234, Read(node, 0x6081, 0));

                node.WriteObject(0x6081, 0, 4, 777);
                vm.IsWatcherInDecimal = true;
                vm.OnReadSingleRegisterValue(row);
                Assert.Equal("777", row.Value);
            });
        }

        [Fact]
        public void DriveFaultsListTheFaultHistoryOfTheCurrentDriveAndClearIt()
        {
            DriveFaultsViewModel vm = new DriveFaultsViewModel();
            try
            {
                WithDrive((mc, node) =>
                {
                    // A following error: a window of one count and a target far away.
                    node.WriteObject(0x6065, 0, 4, 1);
                    node.WriteObject(0x6060, 0, 1, 1);
                    node.WriteObject(0x607A, 0, 4, 100000);
                    foreach (Int64 controlword in new Int64[] { 0x80, 0x06, 0x07, 0x0F, 0x1F })
                    {
                        node.WriteObject(0x6040, 0, 2, controlword);
                    }
                    Stopwatch watch = Stopwatch.StartNew();
                    while (Read(node, 0x1003) == 0 && watch.ElapsedMilliseconds < 5000)
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                    // The pane reads the history when the drive becomes the current one.
                    MCManagerClass.Instance.CurrentDriveInfo.Name = "N/A";
                    MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
                    DriveFaultInfo fault = Assert.Single(vm.ErrorsList);
                    Assert.Equal("0x8611", fault.ErrorCode);
                    Assert.Equal(mc.GetErrorDescription(0x8611), fault.ErrorDescription);

                    vm.ClearErrorsHistoryCommand.Execute(null);
                    Assert.Empty(vm.ErrorsList);
                    Assert.Equal(0, Read(node, 0x1003));
                    node.WriteObject(0x6065, 0, 4, 1000);
                    node.WriteObject(0x6040, 0, 2, 0x80);
                });
            }
            finally
            {
                MCManagerClass.Instance.CurrentDriveInfo.PropertyChanged -= (PropertyChangedEventHandler)Delegate.CreateDelegate(
                    typeof(PropertyChangedEventHandler), vm, "CurrentDriveInfo_PropertyChanged");
            }
        }
    }
}
