using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using MCComposer.Models;
using MCComposer.ViewModels;
using MCLIB_NET;
using MCManager.Models;
using MCSettings.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Xunit;

namespace Tests
{
    // A macro written by the composer runs on the simulated drive from the composer's Run, with its status;
    // an object dropped on a PDO's mapped list is mapped and written.
    [Collection("SimulatedDrive")]
    public class MacroRunAndPdoTests
    {
        private static bool Shows(ComposerViewModel vm, string sStatus)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (vm.ToolbarItems.OfType<ToolbarTextBox>().Single().Value != sStatus && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            return vm.ToolbarItems.OfType<ToolbarTextBox>().Single().Value == sStatus;
        }

        [Fact]
        public void AWrittenMacroRunsUntilItEndsOrIsStopped()
        {
            new MainRegion().Install();
            // The Run and Stop buttons are there for DigitalIN4P drives: the simulated bus's node 2 is one.
            string sNodes = Environment.GetEnvironmentVariable("MCLIB_SIM_NODES");
            Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", "2");
            MotionController mc = MCManagerClass.Instance.connectControllers()[1];
            try
            {
                mc.BiosDownloaded = true;
                ComposerFile file = ComposerFileManager.Instance.GetDriveFile(mc.Name);
                // Macro 5 enables the drive and waits 300 ms; macro 6 waits 30 s.
                foreach (string sCommand in new[] { "6", "7", "15" })
                {
                    SetVariableFunction write = (SetVariableFunction)FunctionFactory.Create(EFunctionType.SetVariable, () => { }, mc);
                    write.Index = "0x6040";
                    write.SubIndex = "0x00";
                    write.ConstantValue = sCommand;
                    file.GetMacro(5).addFunction(write, null);
                }
                foreach (ushort u16Macro in new ushort[] { 5, 6 })
                {
                    WaitFunction wait = (WaitFunction)FunctionFactory.Create(EFunctionType.Wait, () => { }, mc);
                    wait.Time = u16Macro == 5 ? "300" : "30000";
                    file.GetMacro(u16Macro).addFunction(wait, null);
                }
                ComposerViewModel vm = new ComposerViewModel(mc.Name);
                // The worker of Write All (run after the user confirms).
                typeof(ComposerViewModel).GetMethod("WorkerDoDownloadAllMacros", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { null, null });
                Assert.True(Shows(vm, "STOPPED"));

                vm.SetToolbarMacroNumberCommand.Execute("5");
                vm.RunMacroCommand.Execute(null);
                Assert.True(Shows(vm, "RUNNING..."));
                Assert.True(Shows(vm, "STOPPED"));
                Assert.Equal(EStateMachineStatusManaged.OperationEnabled, mc.getCurrentState());

                // Stop halts a macro in any state, and leaves the state as it was.
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                vm.SetToolbarMacroNumberCommand.Execute("6");
                vm.RunMacroCommand.Execute(null);
                Assert.True(Shows(vm, "RUNNING..."));
                vm.StopMacroCommand.Execute(null);
                Assert.True(Shows(vm, "STOPPED"));
                Assert.Equal(EStateMachineStatusManaged.SwitchOnDisabled, mc.getCurrentState());
            }
            finally
            {
                mc.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", "5");
                mc.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", "6");
                ComposerFileManager.Instance.ClearFile(mc.Name);
                Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", sNodes);
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        [Fact]
        public void AnObjectDroppedOnAPdoIsMappedAndWritten()
        {
            new MainRegion().Install();
            MotionController mc = MCManagerClass.Instance.connectControllers()[0];
            try
            {
                PDOSettingsViewModel vm = new PDOSettingsViewModel();
                vm.OnNavigatedTo(MainRegion.Nav(mc.Name));
                vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO1);
                // A sub-object is offered by its own mark, not its parent's.
                Assert.Contains(vm.MappableObjects, o => o.Index.ToUpper() == "0X60FE" && o.SubIndex == "0x01");
                vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO2);
                Assert.Contains(vm.MappableObjects, o => o.Index.ToUpper() == "0X2601" && o.SubIndex == "0x02");
                // The drop on the first placeholder row puts a copy of the dragged row's object in its place.
                MCObject position = vm.MappableObjects.Single(o => o.Index.ToUpper() == "0X6064");
                vm.MappedObjects[vm.MappedObjects.ToList().FindIndex(o => o.Index == "")] = new MCObject(position);
                Assert.Equal(4, vm.CurrentPDOUsedMappingCapacity);

                CategoryHelper.WriteParametersOfCategory(Category.PDO, mc, false, false, true, CategoryHelper.GetFriendlyCategoryInfo(Category.PDO, mc, true));
                long i64Data;
                Assert.Equal(0u, mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID).ReadObject(0x1A01, 1, out i64Data));
                Assert.Equal(0x60640020, i64Data);
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }
    }
}
