/*
 * Drives the settings pages' view models the way the Prism region does: each test installs a
 * MainRegion as the service locator's region manager, navigates a page to a drive by name, edits a
 * property and leaves the page, then checks the drive's objects or the targets the region
 * recorded. Some tests add a locally built MC7X controller to the manager's online list by hand;
 * others connect to the simulated bus and read and write its node directly. Every test undoes its
 * controllers in a finally, and the SimulatedDrive collection keeps xUnit from running these tests
 * alongside the other drive tests over the shared manager singleton.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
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
        // Visibility is read by name: the tests compile against the Mono stand-in of PresentationCore.
        private static string Shown(object vm, string sProperty)
        {
            // ToString gives the enum member's name, so callers compare with "Visible" or
            // "Collapsed"; a property whose value is null throws here.
            return vm.GetType().GetProperty(sProperty).GetValue(vm).ToString();
        }

        /// <summary>
        /// Gives the test a controller added to the manager's online list, so a page that looks the
        /// drive up by name finds it, plus the region, so the test can read its Targets.
        /// </summary>
        private static void OnDrive(string sName, Action<MotionController, MainRegion> test)
        {
            MainRegion region = new MainRegion();
            region.Install();
            MotionController mc = new MotionController(sName, MotionControllerType.MC7X, true);
            MCManagerClass.Instance.OnlineMControllers.Add(mc);
            // The finally removes only this controller, so the online list is as before even when
            // an assertion fails.
            try { test(mc, region); }
            finally { MCManagerClass.Instance.OnlineMControllers.Remove(mc); }
        }

        [Fact]
        public void APageShowsTheDrivesValueMarksAnEditAndStoresItWhenLeft()
        {
            OnDrive("Drive P", (mc, region) =>
            {
                MCObject obj = mc.getObjectByIndex("0x6081", "0x00");
                // Value and SyncValue both start at 1500, so the page opens unmodified; the edit
                // below changes only the working copy.
                obj.Value = obj.SyncValue = "1500";
                ProfilerSettingsViewModel vm = new ProfilerSettingsViewModel();
                vm.OnNavigatedTo(MainRegion.Nav("Drive P"));
                Assert.Equal("Drive P", MCManagerClass.Instance.CurrentDriveInfo.Name);
                // The page shows the raw 1500 in user units, so the expected value goes through
                // the same converter.
                Assert.Equal(mc.UnitsConverter.GetVelocityUserValue(1500), vm.ProfileVelocity);

                List<string> raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                vm.ProfileVelocity = mc.UnitsConverter.GetVelocityUserValue(2000);
                // The edit raises the matching Color property, and the working ConfigHelper now
                // differs from ConfigHelperSync, which keeps the drive's value.
                Assert.Contains("ProfileVelocityColor", raised);
                Assert.NotEqual(mc.ConfigHelperSync.ProfilerSettings.ProfileVelocity, mc.ConfigHelper.ProfilerSettings.ProfileVelocity);

                // Leaving stores the edit in the object's Value (2000) while SyncValue stays 1500,
                // so nothing reaches the drive yet; it also leaves the toolbar's after-read
                // delegate null.
                vm.OnNavigatedFrom(MainRegion.Nav("Drive P"));
                Assert.Equal("2000", obj.Value);
                Assert.Equal("1500", obj.SyncValue);
                Assert.Null(Toolbar.Instance.AfterReadParametersDelegate);
            });
        }

        // Each page as the tree opens it for a connected drive: the value the category read from the drive is shown,
        // an edit is marked modified and, once the page is left, the category's write puts it on the drive.
        [Theory]
        [InlineData(typeof(EnableDisableSettingsViewModel), Category.EnableDisable, "MotorEnableAutomatic", "0x2308", "0x01", 1, "True", "False", 0)]
        [InlineData(typeof(SystemProtectionsSettingsViewModel), Category.SystemProtections, "MaximumSWVoltage", "0x2101", "0x02", 50000, "50", "55", 55000)]
        [InlineData(typeof(ThresholdsSettingsViewModel), Category.MotionThresholds, "ErrorTimeout", "0x6066", "0x00", 200, "200", "300", 300)]
        [InlineData(typeof(SourcesSettingsViewModel), Category.CommandSource, "InputGear", "0x2438", "0x01", 3, "3", "5", 5)]
        [InlineData(typeof(CommutationSettingsViewModel), Category.Commutation, "ProcessTime", "0x2320", "0x03", 1200, "1200", "1500", 1500)]
        [InlineData(typeof(SensorDigitalEncoderViewModel), Category.DigitalEncoder, "IncrementalEncoderType", "0x2312", "0x00", 1, "Single ended", "Differential", 0)]
        [InlineData(typeof(SensorDigitalHallsViewModel), Category.DigitalHalls, "HallsStepOffset", "0x2321", "0x03", 2, "120º", "240º", 4)]
        [InlineData(typeof(SensorAnalogHallsViewModel), Category.AnalogHalls, "LinearGain1", "0x2342", "0x01", 1200, "1200", "1300", 1300)]
        [InlineData(typeof(SensorSinCosViewModel), Category.SinCosEncoder, "SinCosMultiplierFactor", "0x2354", "0x00", 3, "8", "16", 4)]
        [InlineData(typeof(SensorTachometerViewModel), Category.Tachometer, "VoltagePerRpm", "0x2346", "0x01", 5, "5", "7", 7)]
        [InlineData(typeof(PositionControlViewModel), Category.PositionLoop, "ProportionalGain", "0x2500", "0x01", 1200, "1200", "1500", 1500)]
        [InlineData(typeof(VelocityControlViewModel), Category.VelocityLoop, "ProportionalGain", "0x2501", "0x01", 1200, "1200", "1500", 1500)]
        [InlineData(typeof(TorqueControlViewModel), Category.CurrentLoop, "ProportionalGain", "0x2502", "0x01", 1200, "1200", "1500", 1500)]
        [InlineData(typeof(FrictionCompensationViewModel), Category.FrictionCompensation, "MotorShaftRevolutionsValue", "0x2332", "0x03", 2, "2", "3", 3)]
        [InlineData(typeof(ShuntSettingsViewModel), Category.Shunt, "DutyUsed", "0x2103", "0x02", 60, "60", "70", 70)]
        public void APageShowsTheDrivesValueAndItsEditIsWrittenToTheDrive(Type page, Category category, string sProperty, string sIndex, string sSubIndex, long i64OnDrive, string sShown, string sEdited, long i64Written)
        {
            // Each row gives the page, its category, the property edited, the object behind it,
            // the raw value put on the node, the text shown, the edit and the raw value expected
            // back; for example the protections row puts 50000 on 0x2101/0x02, sees "50", edits to
            // "55" and expects 55000.
            new MainRegion().Install();
            ConfigParametersManager.Instance.LoadConfigurationParameters();   // as the program does at start (chart colours)
            MotionController mc = MCManagerClass.Instance.connectControllers()[0];
            try
            {
                MCLIB_NET.INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
                MCObject obj = mc.getObjectByIndex(sIndex, sSubIndex);
                // Written straight to the simulated node, so only ReadParametersFromCategory can
                // bring it into the object; the size comes from the object's data type and the
                // node must answer 0.
                Assert.Equal(0u, node.WriteObject(sIndex.getNumericValueU32(), sSubIndex.getNumericValueU8(), (uint)MCObject.GetByteSize(obj.DataType), i64OnDrive));
                CategoryHelper.ReadParametersFromCategory(category, mc);

                object vm = Activator.CreateInstance(page);
                ((INavigationAware)vm).OnNavigatedTo(MainRegion.Nav(mc.Name));
                PropertyInfo property = vm.GetType().GetProperty(sProperty);
                // Compared as invariant text, so a bool reads "True" and numbers use a point; rows
                // such as the encoder's expect the page's own display strings.
                Assert.Equal(sShown, Convert.ToString(property.GetValue(vm), CultureInfo.InvariantCulture));

                // The page's polling worker raises its live value from its own thread meanwhile.
                ConcurrentQueue<string> raised = new ConcurrentQueue<string>();
                ((System.ComponentModel.INotifyPropertyChanged)vm).PropertyChanged += (s, e) => raised.Enqueue(e.PropertyName);
                // ChangeType parses the edit into the property's type, for example "False" into
                // bool or "55" into a number.
                property.SetValue(vm, Convert.ChangeType(sEdited, property.PropertyType, CultureInfo.InvariantCulture));
                Assert.Contains(sProperty + "Color", raised);
                ((INavigationAware)vm).OnNavigatedFrom(MainRegion.Nav(mc.Name));
                // The page's edit is now in Value while SyncValue still holds the value read, so
                // the category write has a difference to send.
                Assert.NotEqual(obj.Value.getNumericValue64(), obj.SyncValue.getNumericValue64());

                CategoryHelper.WriteParametersOfCategory(category, mc, false, true, true, CategoryHelper.GetFriendlyCategoryInfo(category, mc, true));
                long i64Data;
                // Read back from the node itself, then checked against SyncValue, so the write
                // must both reach the drive and resync the object.
                Assert.Equal(0u, node.ReadObject(sIndex.getNumericValueU32(), sSubIndex.getNumericValueU8(), out i64Data));
                Assert.Equal(i64Written, i64Data);
                Assert.Equal(i64Written, obj.SyncValue.getNumericValue64());
            }
            finally
            {
                // Runs even when an assertion fails, so the next test connects from an empty
                // manager.
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        [Fact]
        public void PageLinksOpenTheirCategorysPageForTheDrive()
        {
            OnDrive("Drive L", (mc, region) =>
            {
                ActuatorSettingsViewModel actuator = new ActuatorSettingsViewModel();
                actuator.OnNavigatedTo(MainRegion.Nav("Drive L"));
                actuator.MotorNavigationCommand.Execute(null);
                // Choosing SINCOS before following the sensor link makes that link open the SinCos
                // page.
                actuator.PositionSensor = PositionFeedbacks.SINCOS;
                actuator.PositionSensorNavigationCommand.Execute(null);
                actuator.OnNavigatedFrom(MainRegion.Nav("Drive L"));

                BrakeSettingsViewModel brake = new BrakeSettingsViewModel();
                brake.OnNavigatedTo(MainRegion.Nav("Drive L"));
                brake.IONavigationCommand.Execute(null);
                // The three commands give these targets in the order they ran: the page name,
                // "?ID=" and the drive's name.
                Assert.Equal(new[] { "MotorSettings?ID=Drive L", "SensorSinCos?ID=Drive L", "IOSettings?ID=Drive L" }, region.Targets);
            });
        }

        [Fact]
        public void TheBrakePageWarnsWhileTheBrakeHasNoOutput()
        {
            OnDrive("Drive B", (mc, region) =>
            {
                BrakeSettingsViewModel vm = new BrakeSettingsViewModel();
                vm.OnNavigatedTo(MainRegion.Nav("Drive B"));
                // No brake selected yet, so no warning.
                Assert.Equal("Collapsed", Shown(vm, "BrakeWarningVisibility"));

                // A brake with no output assigned: the warning shows and the output reads "None".
                vm.IsBrakeAvailable = "Yes";
                Assert.Equal("Visible", Shown(vm, "BrakeWarningVisibility"));
                Assert.Equal("None", vm.BrakeGPO);

                // Set on the drive's IOSettings rather than through the page, yet the page's
                // warning and output follow it.
                mc.ConfigHelper.IOSettings.Brake = "GPO 2";
                Assert.Equal("Collapsed", Shown(vm, "BrakeWarningVisibility"));
                Assert.Equal("GPO 2", vm.BrakeGPO);
                vm.OnNavigatedFrom(MainRegion.Nav("Drive B"));
                // Leaving the page stores 1 in the working value of 0x2307.
                Assert.Equal("1", mc.getObjectByIndex("0x2307", "0x00").Value);
            });
        }

        [Fact]
        public void TheCommandSourcePageKeepsEitherInputsReferenceWarningAndMapsTheDualPWMQuickTestAsItsChart()
        {
            OnDrive("Drive C", (mc, region) =>
            {
                SourcesSettingsViewModel vm = new SourcesSettingsViewModel();
                vm.OnNavigatedTo(MainRegion.Nav("Drive C"));

                // The analog range goes past the system limit while the PWM range stays within it; the page then
                // reads both warning images, the analog one first.
                vm.AnalogInputMotionOffset = vm.MotionMaxSystemLimit - vm.AnalogInputMotionRange / 2;
                // An offset of 0 keeps the PWM range within the limit, so only the analog image
                // shows.
                vm.PWMMotionOffset = 0;
                Assert.Equal("Visible", Shown(vm, "AnalogInputMotionRangeWarningImageVisibility"));
                Assert.Equal("Collapsed", Shown(vm, "PWMMotionRangeWarningImageVisibility"));
                Assert.Contains(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.ExcessiveReferenceLimited);
                // Bringing the analog offset back hides its image and removes the warning from the
                // drive's list.
                vm.AnalogInputMotionOffset = 0;
                Assert.Equal("Collapsed", Shown(vm, "AnalogInputMotionRangeWarningImageVisibility"));
                Assert.DoesNotContain(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.ExcessiveReferenceLimited);

                // In dual input mode the quick test's selection runs over the chart's -100..100, which is -range/2..range/2.
                vm.PwmMode = "Dual Input";
                // With a range of 200, -range/2..range/2 is exactly the chart's -100..100, so the
                // selection -100..50 comes out as motion values -100 and 50.
                vm.PWMMotionRange = 200;
                vm.PWMQuickTestSelectionStart = -100;
                vm.PWMQuickTestSelectionEnd = 50;
                vm.UpdatePWMQuickTest();
                Assert.Equal(-100, vm.QuickTestPWMMinimumMotionValue);
                Assert.Equal(50, vm.QuickTestPWMMaximumMotionValue);
                vm.OnNavigatedFrom(MainRegion.Nav("Drive C"));
            });
        }

        [Fact]
        public void ASensorPageShowsTheMovingMotorsPositionWhileShown()
        {
            new MainRegion().Install();
            MotionController mc = MCManagerClass.Instance.connectControllers()[0];
            try
            {
                // Profile velocity mode (3 in 0x6060) with a target velocity of 2000 keeps the
                // simulated motor turning once enabled.
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x00", "3");
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "2000");
                mc.setStateMachine(MCLIB_NET.EStateMachineStatusManaged.OperationEnabled);
                SensorAnalogSignalViewModel vm = new SensorAnalogSignalViewModel();
                vm.OnNavigatedTo(MainRegion.Nav(mc.Name));
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                HashSet<string> shown = new HashSet<string>();
                // Samples the shown position every 50 ms until three distinct values are seen or 5
                // s pass; a null counts as an empty string, one value among the three.
                while (shown.Count < 3 && watch.ElapsedMilliseconds < 5000)
                {
                    shown.Add(vm.ActualPosition ?? "");
                    System.Threading.Thread.Sleep(50);
                }
                // Leaving before the assertion stops the page's polling whether or not it passes.
                vm.OnNavigatedFrom(MainRegion.Nav(mc.Name));
                Assert.True(shown.Count >= 3, "the position shown does not follow the motor");
                // Zeroes the target velocity only when the assertion passed; otherwise the finally
                // just removes the controllers.
                mc.writeMCObjectToNetworkConfirmed("0x60FF", "0x00", "0");
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }
    }
}
