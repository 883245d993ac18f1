using System;
using System.Diagnostics;
using GardeVex.ViewModels;
using MCLIB_NET;
using MCManager.Models;
using Plugin1.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>The plug-ins' view models against the simulated drive and adapter.</summary>
    [Collection("SimulatedDrive")]
    public class PluginsTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition()) { Assert.True(watch.ElapsedMilliseconds < 5000, "timed out"); System.Threading.Thread.Sleep(10); }
        }

        [Fact]
        public void Plugin1EnablesTheDriveSendsTheTargetVelocityAndShowsTheActualVelocity()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            Plugin1ViewModel vm = new Plugin1ViewModel();
            try
            {
                MotionController mc = manager.connectControllers()[0];
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                vm.MotionController = mc;
                vm.Load();
                vm.EnableMotorCommand.Execute(null);
                Assert.Equal(EStateMachineStatusManaged.OperationEnabled, mc.getCurrentState());
                vm.TargetVelocity = 2000;
                vm.SetTargetVelocityCommand.Execute(null);
                WaitFor(() => Math.Abs(vm.ActualVelocity - 2000) < 1);
                vm.AutoSendVelocity = true;
                vm.TargetVelocity = -500;
                WaitFor(() => Math.Abs(vm.ActualVelocity + 500) < 1);
                vm.DisableMotorCommand.Execute(null);
                Assert.Equal(EStateMachineStatusManaged.SwitchOn, mc.getCurrentState());
                vm.TargetVelocity = 0;
            }
            finally
            {
                vm.Unload();
                manager.removeAllControllers();
            }
        }

        [Fact]
        public void GardeVexListsTheSimulatedAdapterItsChannelAndTheBitRates()
        {
            GardeVexViewModel vm = new GardeVexViewModel();
            vm.OnLoad();
            Assert.Equal(new[] { "Simulated USB-to-CAN adapter" }, vm.DeviceValues);
            Assert.Equal(new[] { "0" }, vm.ChannelValues);
            Assert.Equal("0", vm.Channel);
            Assert.Equal(6, vm.BaudRateValues.Count);
            Assert.Equal("1 Mbps", vm.BaudRate);
        }
    }
}
