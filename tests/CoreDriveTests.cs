/*
 * Tests of MCManagerClass and MotionController on the simulated drive. WithDrive connects the
 * first drive, fetches its raw MCLIB_NET node, disables it and hands both to the test. The test
 * acts through the core and checks through the node, or the other way round. The drive is shared
 * and its collection runs without parallelism. Several tests therefore end by writing objects back
 * to the values the following tests expect: 0x2702, 0x6065, 0x2355, 0x60FF and 0x60FE.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using NavigationManager.ViewModels;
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
            // The manager is a singleton, so every test sees the same drive list.
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                // The tests assume the simulated channel yields at least one drive.
                MotionController mc = manager.connectControllers()[0];
                // The raw node reads and writes the drive directly, around the core's object
                // dictionary, so assertions see what the drive really holds.
                INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
                // Each test starts disabled, so a motor left enabled by an earlier test does not
                // carry over.
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                test(mc, node);
            }
            finally
            {
                // Removal runs even on failure. A second connect returns nothing while the drive
                // is still listed (see the Assert.Empty call below), so the next test's [0] would
                // fail.
                manager.removeAllControllers();
            }
        }

        private static Int64 Read(INode node, UInt32 index, Byte sub = 0)
        {
            Int64 value;
            // ReadObject returns 0 on success; any other code fails the test.
            Assert.Equal(0u, node.ReadObject(index, sub, out value));
            return value;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms and fails once 5 seconds have passed.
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
                // A second connect while the drive is listed finds no new drive.
                Assert.Empty(manager.connectControllers());

                // A window closing (its flag cleared) tells the windows manager, so it can reopen.
                List<string> closed = new List<string>();
                // The delegate receives the window type and the drive name; the test joins them as
                // "MOTIONDrive1".
                mc.addWindowClosedDelegate((type, name) => closed.Add(type + name));
                mc.ScopeWindowOpen = true;
                // Closing the controller closes an open scope through this command, which clears
                // the flag and reports "SCOPEDrive1".
                mc.ScopeCloseCommand = new DelegateCommand<object>(arg => mc.ScopeWindowOpen = false);
                mc.MotionWindowOpen = true;
                // Setting the flag and then clearing it reports one closure.
                mc.MotionWindowOpen = false;
                Assert.Equal(new[] { "MOTIONDrive1" }, closed);

                int iSettingsClosed = 0;
                mc.addCloseSettingDelegate(() => iSettingsClosed++);
                // Closing reports the scope's closure after the motion one and calls the
                // settings-close delegate once. It removes the drive from the manager and the
                // tree, and the current drive falls back to "N/A".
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
                // Decimal text with a sign reaches the drive as the signed value -1234.
                MCObjectIOResult result = mc.writeMCObjectToNetworkConfirmed("0x607A", "0x00", "-1234");
                Assert.False(result.ErrorFound);
                long i64Data;
                Assert.Equal(0u, node.ReadObject(0x607A, 0, out i64Data));
                Assert.Equal(-1234, i64Data);
                MCObject target = mc.getObjectByIndex("0x607A", "0x00");
                target.Value = "0";
                // The read refreshes Value and SyncValue as 32-bit hex: -1234 is 0x100000000 -
                // 0x4D2 = 0xFFFFFB2E.
                Assert.Equal("0xFFFFFB2E", mc.readMCObjectFromNetwork(target).Value);
                Assert.Equal("0xFFFFFB2E", target.SyncValue);

                // This object is built by hand and is not in the drive's dictionary. The read
                // returns the drive's error in the result instead of throwing.
                MCObject unknown = new MCObject { Index = "0x5FFF", SubIndex = "0x00", Name = "Unknown", DataType = DataTypeValue.UNSIGNED16 };
                result = mc.readMCObjectFromNetworkConfirmed(unknown);
                Assert.True(result.ErrorFound);
                Assert.Contains("does not exist", result.ErrorInfo.ErrorInfo);
                Assert.True(mc.readMCObjectFromNetworkConfirmed("0x5FFF", "0x00").ErrorFound);
                // A write to the read-only statusword throws, and the message contains "can only
                // be read".
                Assert.Contains("can only be read", Assert.Throws<Exception>(() => mc.writeMCObjectToNetwork(mc.getObjectByIndex("0x6041", "0x00"))).Message);

                // CommitParameters writes CiA 301's store-parameters object 0x1010:01, which the
                // raw read confirms.
                mc.CommitParameters();
                Assert.Equal(0u, node.ReadObject(0x1010, 1, out i64Data));
                Assert.Equal(0x65766173, i64Data);

                // An offline controller has no network, so the read reports an error in its
                // result.
                Assert.True(MCManagerClass.Instance.openOfflineController("Offline").readMCObjectFromNetworkConfirmed("0x607A", "0x00").ErrorFound);
            });
        }

        [Fact]
        public void ThePanicCommandStopsTheMovingMotorAndLeavesTheDriveDisabled()
        {
            WithDrive((mc, node) =>
            {
                // CiA 402 mode 3 (profile velocity) with a target velocity of 2000.
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "2000");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                WaitFor(() => Statusbar.Instance.DriveStatus == StateMachine.OperationEnabled);
                // The wait lasts until the actual velocity (0x606C) exceeds 1000, so the motor is
                // really moving when panic is pressed.
                WaitFor(() => mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x606C", "0x00")).Value.getNumericValue32() > 1000);

                Statusbar.Instance.PanicCommand.Execute(null);
                WaitFor(() => mc.getCurrentState() == EStateMachineStatusManaged.SwitchOnDisabled);
                // After panic the drive is disabled and its actual velocity is 0.
                Assert.Equal(0, mc.readMCObjectFromNetwork(mc.getObjectByIndex("0x606C", "0x00")).Value.getNumericValue32());
                WaitFor(() => Statusbar.Instance.DriveStatus == StateMachine.SwitchOnDisabled);
                // The target velocity is cleared so that a later enable does not start the motor.
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "0");
            });
        }

        [Fact]
        public void WriteAllAndATreeNodesReadAndWriteCoverEveryObjectTheirSettingsBind()
        {
            WithDrive((mc, node) =>
            {
                // WRITE all as the toolbar's command does it: the models into the objects, the review, then its write; an
                // object no settings model binds, as a loaded file leaves it.
                mc.getObjectByIndex("0x2702", "0x03").Value = "3";
                // Every page category's model is copied into the objects. 0x2702:03 is set by hand
                // just before, and the review must still list it with its new value "3".
                foreach (Category category in CategoryHelper.PageCategories)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(category, mc);
                }
                ObservableCollection<ReviewParameterInfo> review = CategoryHelper.GetParametersInfo(mc, CategoryHelper.PageCategories);
                Assert.Contains(review.SelectMany(c => c.ParametersInfoValues), p => p.Name == "Continuous torque" && p.NewValue == "3");
                // Writes all categories using the review built just before.
                CategoryHelper.WriteParametersOfAllCategories(mc, false, false, true, review);
                Assert.Equal(3, Read(node, 0x2702, 3));

                // The SinCos node's Write and Read (the tree's commands) take the motor revolutions its model binds in the
                // DigitalEncoder category, and the marks of both nodes follow.
                new MainRegion().Install();
                TreeViewModel tree = new TreeViewModel();
                // Tree nodes are found by their associated category, below the drive's node.
                ITreeItem sinCos = Tree.GetDescendants(mc).First(n => n.AssociatedCategory == Category.SinCosEncoder);
                ITreeItem digitalEncoder = Tree.GetDescendants(mc).First(n => n.AssociatedCategory == Category.DigitalEncoder);
                // The not-synced mark is read through reflection on ITreeItem. It is taken from
                // the DigitalEncoder node, not from the SinCos node being written.
                Func<string> mark = () => typeof(ITreeItem).GetProperty("NotSyncImageVisibility").GetValue(digitalEncoder).ToString();
                mc.ConfigHelper.SensorsSettings.SinCosResolution = 20480;
                mc.ConfigHelper.SensorsSettings.MotorRevolution = 10;
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.SinCosEncoder, mc);
                CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(mc);
                // Motor revolution (0x608F:02) is bound in the DigitalEncoder category as well, so
                // changing it from the SinCos side marks that node too.
                Assert.Equal("Visible", mark());
                tree.WriteCategoryCommand.Execute(sinCos);
                Assert.Equal(20480, Read(node, 0x2355));
                Assert.Equal(10, Read(node, 0x608F, 2));
                // Once the SinCos write sends 0x608F:02, the DigitalEncoder node is in sync again
                // and its mark collapses.
                Assert.Equal("Collapsed", mark());

                // Raw writes change the drive behind the core, so only the tree's Read can bring
                // them into the model.
                node.WriteObject(0x2355, 0, 4, 4096);
                node.WriteObject(0x608F, 2, 4, 1);
                tree.ReadCategoryCommand.Execute(sinCos);
                // Only the ratio is checked: 4096 / 1 = 4096.
                Assert.Equal(4096u, mc.ConfigHelper.SensorsSettings.SinCosResolution / mc.ConfigHelper.SensorsSettings.MotorRevolution);
                // Writes back 0x2702:03 and 0x2355 to the values the later tests expect.
                mc.writeMCObjectToNetworkConfirmed("0x2702", "0x03", "1000");
                mc.writeMCObjectToNetworkConfirmed("0x2355", "0x00", "1024");
            });
        }

        [Fact]
        public void ValuesOutOfTheirObjectsRangeAreWrittenClampedToIt()
        {
            WithDrive((mc, node) =>
            {
                // -5 is below 0x6065's range, so 0 is written, and the model takes the clamped
                // value too.
                mc.ConfigHelper.ThresholdsSettings.ErrorWindow = -5;
                CategoryHelper.WriteParametersOfCategory(Category.MotionThresholds, mc, false, false, true, "");
                Assert.Equal(0, Read(node, 0x6065));
                Assert.Equal(0, mc.ConfigHelper.ThresholdsSettings.ErrorWindow);

                // 1,000,000 mA is 500,000 per mille of the rated current: more than the UNSIGNED16 holds.
                mc.ConfigHelper.MotorSettings.PeakCurrent = 1000000;
                CategoryHelper.WriteParametersOfCategory(Category.Motor, mc, false, false, true, "");
                // 500,000 does not fit UNSIGNED16, so the object is written as 65535.
                Assert.Equal(UInt16.MaxValue, Read(node, 0x2702, 1));
                // Restores both objects to the values the later tests expect.
                mc.writeMCObjectToNetworkConfirmed("0x6065", "0x00", "1000");
                mc.writeMCObjectToNetworkConfirmed("0x2702", "0x01", "3000");
            });
        }

        [Fact]
        public void AnOutputToggledOnTheIOPageAfterATreeReadReachesTheDrive()
        {
            WithDrive((mc, node) =>
            {
                new MainRegion().Install();
                NavigationContext nav = MainRegion.Nav(mc.Name);
                IOSettingsViewModel vm = new IOSettingsViewModel();
                vm.OnNavigatedTo(nav);
                // With AutoUpdateDOs on, toggling an output writes it to the drive.
                vm.AutoUpdateDOs = true;
                // The I/O category is read first, and the toggle that follows must still reach the
                // drive.
                CategoryHelper.ReadParametersFromCategory(Category.IO, mc); // the tree's read of the I/O node
                vm.DigitalOutputs[3].State = true;
                vm.OnNavigatedFrom(nav);
                // DigitalOutputs[3] reaches the drive as bit 20 of 0x60FE:01, which is 1048576.
                Assert.Equal(1L << 20, Read(node, 0x60FE, 1));
                // Clears the outputs for later tests.
                node.WriteObject(0x60FE, 1, 4, 0);
            });
        }

        [Fact]
        public void TheStatusBarsPollKeepsTheCurrentDrivesFaultCount()
        {
            WithDrive((mc, node) =>
            {
                DriveInfo current = MCManagerClass.Instance.CurrentDriveInfo;
                // The status bar must be allowed to poll, since the fault count comes from its
                // poll.
                Assert.True(Statusbar.Instance.CanPoolDriveInformation);
                // In CiA 301, writing 0 to 0x1003:00 clears the error history, so the count starts
                // at 0.
                node.WriteObject(0x1003, 0, 1, 0);
                // A following error: a torque limit too low for the move.
                foreach (string[] write in new[] { new[] { "0x6060", "1" }, new[] { "0x6072", "20" }, new[] { "0x6065", "100" }, new[] { "0x607A", "50000" } })
                {
                    // The writes set profile position mode, a torque limit of 20 (0x6072), a
                    // following-error window of 100 (0x6065) and a target of 50000 (0x607A). The
                    // motor cannot follow, so a fault is raised.
                    mc.writeMCObjectToNetworkConfirmed(write[0], "0x00", write[1]);
                }
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                // Controlword 0x1F keeps operation enabled and sets CiA 402's new-setpoint bit,
                // which starts the move.
                mc.writeMCObjectToNetworkConfirmed("0x6040", "0x00", "0x1F");
                // The poll must see exactly one fault in the error history.
                WaitFor(() => current.NumberOfFaults == 1);

                // Restores the torque limit and window, disables the drive and clears the history,
                // so the polled count falls back to 0.
                mc.writeMCObjectToNetworkConfirmed("0x6072", "0x00", "3000");
                mc.writeMCObjectToNetworkConfirmed("0x6065", "0x00", "1000");
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                mc.writeMCObjectToNetworkConfirmed("0x1003", "0x00", "0");
                WaitFor(() => current.NumberOfFaults == 0);
            });
        }
    }
}
