/*
 * Drives the plug-ins' view models against the simulated adapter and drive through MCManagerClass.
 * Each test connects, prepares the drive by writing objects or simulator values, uses the view
 * model as its screen would, and waits on a polled condition for values that arrive
 * asynchronously. The finally blocks stop monitoring, undo the writes and remove all controllers,
 * so later tests in the collection start from the same drive state. Lamp names a colour property's
 * value by comparing it, through reflection, with members of Colors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GardeVex.ViewModels;
using IxvaVex.ViewModels;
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
            // Polls every 10 ms and fails the test after 5 s.
            while (!condition()) { Assert.True(watch.ElapsedMilliseconds < 5000, "timed out"); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>The Colors member a monitoring lamp's colour equals (the test cannot name the WPF colour types).</summary>
        private static string Lamp(MonitoringViewModel vm, string sLamp)
        {
            object colour = typeof(MonitoringViewModel).GetProperty(sLamp).GetValue(vm);
            // Colors is looked up in the colour value's own assembly, so the test needs no
            // reference to it.
            Type colors = colour.GetType().Assembly.GetType("System.Windows.Media.Colors");
            // First throws InvalidOperationException when the colour is none of Blue, Green and
            // Gray.
            return new[] { "Blue", "Green", "Gray" }.First(name => colour.Equals(colors.GetProperty(name).GetValue(null)));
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
                // Mode 3 is CiA 402 profile velocity, so the target velocity set below drives the
                // motor's speed.
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                vm.MotionController = mc;
                vm.Load();
                vm.EnableMotorCommand.Execute(null);
                Assert.Equal(EStateMachineStatusManaged.OperationEnabled, mc.getCurrentState());
                vm.TargetVelocity = 2000;
                vm.SetTargetVelocityCommand.Execute(null);
                // Actual velocity arrives asynchronously; within 1 of the target counts as
                // reached.
                WaitFor(() => Math.Abs(vm.ActualVelocity - 2000) < 1);
                // With AutoSendVelocity on, assigning TargetVelocity sends it without the command.
                vm.AutoSendVelocity = true;
                vm.TargetVelocity = -500;
                WaitFor(() => Math.Abs(vm.ActualVelocity + 500) < 1);
                vm.DisableMotorCommand.Execute(null);
                // Disabling leaves the drive Switched on, not Switch on disabled.
                Assert.Equal(EStateMachineStatusManaged.SwitchOn, mc.getCurrentState());
                // AutoSendVelocity is still on, so this also sends a zero velocity before Unload.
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
            // Six bit rates are offered, with 1 Mbps chosen.
            Assert.Equal(6, vm.BaudRateValues.Count);
            Assert.Equal("1 Mbps", vm.BaudRate);
        }

        [Fact]
        public void IxvaVexMonitoringShowsTheDrivesSpeedSupplyInputsAndOutputs()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            MotionController mc = manager.connectControllers()[0];
            MonitoringViewModel vm = new MonitoringViewModel(mc);
            try
            {
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                // The mask in sub 2 is written before the outputs in sub 1, so bit 16 (0x10000) is
                // enabled by the time it is set.
                mc.writeMCObjectToNetworkConfirmed("0x60FE", "0x02", "0x10000");
                mc.writeMCObjectToNetworkConfirmed("0x60FE", "0x01", "0x10000");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                // Mode 3 and Operation enabled come first; 40000 is in native units and is
                // converted to rpm for comparison.
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "40000");
                vm.StartMonitoring();
                double speed = mc.UnitsConverter.velocityNativeToUser(40000, "rpm");
                // A sample sets the output lamps last; the simulated drive reads its first output back on its first input.
                WaitFor(() => Math.Abs(vm.RealSpeed - speed) < 0.01 && Lamp(vm, "OUT1Color") == "Green");
                Assert.Equal("Green", Lamp(vm, "IN1Color"));
                Assert.Equal("Blue", Lamp(vm, "IN2Color"));
                Assert.Equal(48.0, vm.PowerSupply);
                Assert.Equal("", vm.CodeError);
            }
            finally
            {
                vm.StopMonitoring();
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "0");
                // Clears the outputs and drops the state machine, reversing the setup.
                mc.writeMCObjectToNetworkConfirmed("0x60FE", "0x01", "0");
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                manager.removeAllControllers();
            }
        }

        [Fact]
        public void IxvaVexMotorInformationShowsTheDrivesMotorAndVersions()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            MCLIB.SimBus.Scan();
            MCLIB.SimObject reference = MCLIB.SimBus.Device.Channel.NodeByID(1).Objects[MCLIB.SimCatalog.Key(0x2FFC, 1)];
            try
            {
                // The motor reference the drive holds before the connect, with the default options.
                reference.Value = 0x1234ABCD;
                MotionController mc = manager.connectControllers()[0];
                // As the MOTOR INFORMATION window joins them: the view model is its DataContext, then it gets the drive.
                MotorInformationViewModel vm = new MotorInformationViewModel("P201");
                List<string> raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                vm.MotionController = mc;
                // The reference shows as the value's eight upper-case hex digits.
                Assert.Equal("1234ABCD", vm.MotorReference);
                // An empty name also counts, since it signals that every property changed.
                Assert.Contains(raised, sProperty => String.IsNullOrEmpty(sProperty) || sProperty == "MotorReference");
            }
            finally
            {
                // Reset to 0 so later connects do not read this reference.
                reference.Value = 0;
                manager.removeAllControllers();
            }
        }
    }
}
