using System;
using System.Collections.Generic;
using System.Diagnostics;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Enums;
using Microsoft.Practices.Prism.Commands;
using Xunit;

namespace Tests
{
    /// <summary>The tests of the simulated drive run one by one and apart from the others: the core's drive tests also
    /// change the current drive, which the shell tests change too.</summary>
    [CollectionDefinition("SimulatedDrive", DisableParallelization = true)]
    public class SimulatedDriveCollection
    {
    }

    /// <summary>The core's drives (MCManagerClass, MotionController) against the simulated drive.</summary>
    [Collection("SimulatedDrive")]
    public class CoreDriveTests
    {
        /// <summary>Connects the channel's drive and runs the test on it; the drive is closed afterwards.</summary>
        private static void WithDrive(Action<MotionController, INode> test)
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                test(mc, node);
            }
            finally
            {
                manager.removeAllControllers();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition()) { Assert.True(watch.ElapsedMilliseconds < 5000, "timed out"); System.Threading.Thread.Sleep(10); }
        }

        [Fact]
        public void ConnectingListsTheDriveAndClosingItClosesItsWindowsAndRemovesIt()
        {
            WithDrive((mc, node) =>
            {
                MCManagerClass manager = MCManagerClass.Instance;
                Assert.Same(mc, manager.getOnlineMCByName("Drive1"));
                Assert.Contains(mc, Tree.Instance.Items);
                Assert.Equal("Drive1", manager.CurrentDriveInfo.Name);
                Assert.Empty(manager.connectControllers());

                // A window closing (its flag cleared) tells the windows manager, so it can reopen.
                List<string> closed = new List<string>();
                mc.addWindowClosedDelegate((type, name) => closed.Add(type + name));
                mc.ScopeWindowOpen = true;
                mc.ScopeCloseCommand = new DelegateCommand<object>(arg => mc.ScopeWindowOpen = false);
                mc.MotionWindowOpen = true;
                mc.MotionWindowOpen = false;
                Assert.Equal(new[] { "MOTIONDrive1" }, closed);

                int iSettingsClosed = 0;
                mc.addCloseSettingDelegate(() => iSettingsClosed++);
                manager.closeController(mc.OnlineInfo, MotionControllerType.Online);
                Assert.Equal(new[] { "MOTIONDrive1", "SCOPEDrive1" }, closed);
                Assert.False(mc.ScopeWindowOpen);
                Assert.Equal(1, iSettingsClosed);
                Assert.Null(manager.getOnlineMCByName("Drive1"));
                Assert.DoesNotContain(mc, Tree.Instance.Items);
                Assert.Equal("N/A", manager.CurrentDriveInfo.Name);
            });
        }

        [Fact]
        public void ObjectsGoToTheDriveAndComeBackOrGiveTheDrivesError()
        {
            WithDrive((mc, node) =>
            {
                MCObjectIOResult result = mc.writeMCObjectToNetworkConfirmed("0x607A", "0x00", "-1234");
                Assert.False(result.ErrorFound);
                long i64Data;
                Assert.Equal(0u, node.ReadObject(0x607A, 0, out i64Data));
                Assert.Equal(-1234, i64Data);
                MCObject target = mc.getObjectByIndex("0x607A", "0x00");
                target.Value = "0";
                Assert.Equal("0xFFFFFB2E", mc.readMCObjectFromNetwork(target).Value);
                Assert.Equal("0xFFFFFB2E", target.SyncValue);

                MCObject unknown = new MCObject { Index = "0x5FFF", SubIndex = "0x00", Name = "Unknown", DataType = DataTypeValue.UNSIGNED16 };
                result = mc.readMCObjectFromNetworkConfirmed(unknown);
                Assert.True(result.ErrorFound);
                Assert.Contains("does not exist", result.ErrorInfo.ErrorInfo);
                Assert.True(mc.readMCObjectFromNetworkConfirmed("0x5FFF", "0x00").ErrorFound);
                Assert.Contains("can only be read", Assert.Throws<Exception>(() => mc.writeMCObjectToNetwork(mc.getObjectByIndex("0x6041", "0x00"))).Message);

                mc.CommitParameters();
                Assert.Equal(0u, node.ReadObject(0x1010, 1, out i64Data));
                Assert.Equal(0x65766173, i64Data);

                Assert.True(MCManagerClass.Instance.openOfflineController("Offline").readMCObjectFromNetworkConfirmed("0x607A", "0x00").ErrorFound);
            });
        }

        [Fact]
        public void ThePanicCommandStopsTheMovingMotorAndLeavesTheDriveDisabled()
        {
            WithDrive((mc, node) =>
            {
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "2000");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                WaitFor(() => Statusbar.Instance.DriveStatus == StateMachine.OperationEnabled);
                WaitFor(() => mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x606C", "0x00")).Value.getNumericValue32() > 1000);

                Statusbar.Instance.PanicCommand.Execute(null);
                WaitFor(() => mc.getCurrentState() == EStateMachineStatusManaged.SwitchOnDisabled);
                Assert.Equal(0, mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x606C", "0x00")).Value.getNumericValue32());
                WaitFor(() => Statusbar.Instance.DriveStatus == StateMachine.SwitchOnDisabled);
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "0");
            });
        }

        [Fact]
        public void AFaultIsShownWithItsTextAndResetWhenTheDriveIsEnabledAgain()
        {
            WithDrive((mc, node) =>
            {
                foreach (string[] write in new[] { new[] { "0x6060", "1" }, new[] { "0x6072", "20" }, new[] { "0x6065", "100" }, new[] { "0x607A", "50000" } })
                {
                    Assert.False(mc.writeMCObjectToNetworkConfirmed(write[0], "0x00", write[1]).ErrorFound);
                }
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                mc.writeMCObjectToNetworkConfirmed("0x6040", "0x00", "0x1F");
                WaitFor(() => Statusbar.Instance.FaultMessage == "Following error");
                Assert.Equal(StateMachine.Fault, Statusbar.Instance.DriveStatus);

                mc.writeMCObjectToNetworkConfirmed("0x6072", "0x00", "3000");
                mc.writeMCObjectToNetworkConfirmed("0x6065", "0x00", "10000");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                WaitFor(() => Statusbar.Instance.FaultMessage == Statusbar.NO_FAULT);
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                Assert.Equal("Motor blocked", mc.GetErrorDescription(0x00047121));
            });
        }
    }
}
