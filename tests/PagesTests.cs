using System;
using System.Collections.Generic;
using System.Reflection;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Xunit;

namespace Tests
{
    // The settings pages as the region navigates them: OnNavigatedTo with the drive's name, edits, links, OnNavigatedFrom.
    [Collection("SimulatedDrive")]
    public class PagesTests
    {
        private static NavigationContext Nav(string sDrive)
        {
            return (NavigationContext)Activator.CreateInstance(typeof(NavigationContext), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "ID=" + sDrive }, null);
        }

        // Visibility is read by name: the tests compile against the Mono stand-in of PresentationCore.
        private static string Shown(object vm, string sProperty)
        {
            return vm.GetType().GetProperty(sProperty).GetValue(vm).ToString();
        }

        private static void OnDrive(string sName, Action<MotionController, MainRegion> test)
        {
            MainRegion region = new MainRegion();
            region.Install();
            MotionController mc = new MotionController(sName, MotionControllerType.MC7X, true);
            MCManagerClass.Instance.OnlineMControllers.Add(mc);
            try { test(mc, region); }
            finally { MCManagerClass.Instance.OnlineMControllers.Remove(mc); }
        }

        [Fact]
        public void APageShowsTheDrivesValueMarksAnEditAndStoresItWhenLeft()
        {
            OnDrive("Drive P", (mc, region) =>
            {
                MCObject obj = mc.getObjectByIndex("0x6081", "0x00");
                obj.Value = obj.SyncValue = "1500";
                ProfilerSettingsViewModel vm = new ProfilerSettingsViewModel();
                vm.OnNavigatedTo(Nav("Drive P"));
                Assert.Equal("Drive P", MCManagerClass.Instance.CurrentDriveInfo.Name);
                Assert.Equal(mc.UnitsConverter.GetVelocityUserValue(1500), vm.ProfileVelocity);

                List<string> raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                vm.ProfileVelocity = mc.UnitsConverter.GetVelocityUserValue(2000);
                Assert.Contains("ProfileVelocityColor", raised);
                Assert.NotEqual(mc.ConfigHelperSync.ProfilerSettings.ProfileVelocity, mc.ConfigHelper.ProfilerSettings.ProfileVelocity);

                vm.OnNavigatedFrom(Nav("Drive P"));
                Assert.Equal("2000", obj.Value);
                Assert.Equal("1500", obj.SyncValue);
                Assert.Null(Toolbar.Instance.AfterReadParametersDelegate);
            });
        }

        [Fact]
        public void PageLinksOpenTheirCategorysPageForTheDrive()
        {
            OnDrive("Drive L", (mc, region) =>
            {
                ActuatorSettingsViewModel actuator = new ActuatorSettingsViewModel();
                actuator.OnNavigatedTo(Nav("Drive L"));
                actuator.MotorNavigationCommand.Execute(null);
                actuator.PositionSensor = PositionFeedbacks.SINCOS;
                actuator.PositionSensorNavigationCommand.Execute(null);
                actuator.OnNavigatedFrom(Nav("Drive L"));

                BrakeSettingsViewModel brake = new BrakeSettingsViewModel();
                brake.OnNavigatedTo(Nav("Drive L"));
                brake.IONavigationCommand.Execute(null);
                Assert.Equal(new[] { "MotorSettings?ID=Drive L", "SensorSinCos?ID=Drive L", "IOSettings?ID=Drive L" }, region.Targets);
            });
        }

        [Fact]
        public void TheBrakePageWarnsWhileTheBrakeHasNoOutput()
        {
            OnDrive("Drive B", (mc, region) =>
            {
                BrakeSettingsViewModel vm = new BrakeSettingsViewModel();
                vm.OnNavigatedTo(Nav("Drive B"));
                Assert.Equal("Collapsed", Shown(vm, "BrakeWarningVisibility"));

                vm.IsBrakeAvailable = "Yes";
                Assert.Equal("Visible", Shown(vm, "BrakeWarningVisibility"));
                Assert.Equal("None", vm.BrakeGPO);

                mc.ConfigHelper.IOSettings.Brake = "GPO 2";
                Assert.Equal("Collapsed", Shown(vm, "BrakeWarningVisibility"));
                Assert.Equal("GPO 2", vm.BrakeGPO);
                vm.OnNavigatedFrom(Nav("Drive B"));
                Assert.Equal("1", mc.getObjectByIndex("0x2307", "0x00").Value);
            });
        }

        [Fact]
        public void ASensorPageShowsTheMovingMotorsPositionWhileShown()
        {
            new MainRegion().Install();
            MotionController mc = MCManagerClass.Instance.connectControllers()[0];
            try
            {
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "2000");
                mc.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.OperationEnabled);
                SensorAnalogSignalViewModel vm = new SensorAnalogSignalViewModel();
                vm.OnNavigatedTo(Nav(mc.Name));
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                HashSet<string> shown = new HashSet<string>();
                while (shown.Count < 3 && watch.ElapsedMilliseconds < 5000)
                {
                    shown.Add(vm.ActualPosition ?? "");
                    System.Threading.Thread.Sleep(50);
                }
                vm.OnNavigatedFrom(Nav(mc.Name));
                Assert.True(shown.Count >= 3, "the position shown does not follow the motor");
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "0");
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }
    }
}
