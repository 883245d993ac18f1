using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using CommonServiceLocator;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Chart;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using MCSettings.ViewModels.Autotuning;
using Telerik.Windows.Data;
using Xunit;
using SimMotor = MCLIB.SimMotor;

namespace Tests
{
    /// <summary>MCSettings wizards against the simulated drive: through their view models where Mono can run them, else the path
    /// the wizards join, from the drive test to the controller. The WPF dispatcher does not run under Mono.</summary>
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

        private static void OnCurrentDrive(Action<MotionController, INode> test)
        {
            MCManagerClass manager = MCManagerClass.Instance;
            new MainRegion().Install();
            try
            {
                MotionController mc = manager.connectControllers()[0];
                manager.CurrentDriveInfo.Name = mc.Name;
                test(mc, mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID));
            }
            finally
            {
                manager.removeAllControllers();
                ServiceLocator.SetLocatorProvider(null);
            }
        }

        private static void RunWorker(object vm, string sWorker)
        {
            vm.GetType().GetMethod(sWorker, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { null, null });
        }

        /// <summary>
        /// The motor phases check takes its highest current level from the drive (0x2701:01: the simulated drive's
        /// max current 0x6073 in percent) and runs the drive's electrical verification at its current level: it fails
        /// while 0x2331 holds another motor's resistance and inductance, and passes with the motor's.
        /// </summary>
        [Fact]
        public void MotorPhasesCheckRunsTheDrivesVerificationAtItsCurrentLevel()
        {
            OnCurrentDrive((mc, node) =>
            {
                CheckMotorPhasesWindowViewModel vm = new CheckMotorPhasesWindowViewModel();
                string sMaxCurrent = mc.readMCObjectFromNetworkConfirmed(mc.getObjectByIndex("0x6073", "0x00")).Object.Value;
                mc.writeMCObjectToNetworkConfirmed("0x6073", "0x00", "800");
                RunWorker(vm, "WorkerCalcMaxCurrentDoWork");
                mc.writeMCObjectToNetworkConfirmed("0x6073", "0x00", sMaxCurrent);
                Assert.Equal(80, vm.MaxCurrentLevel);

                mc.writeMCObjectToNetworkConfirmed("0x2331", "0x01", "1000");
                mc.writeMCObjectToNetworkConfirmed("0x2331", "0x02", "500");
                RunWorker(vm, "WorkerCheckPhasesDoWork");
                Assert.Equal("Error found during execution: TEST_ERROR_RUNNING", vm.StatusMessage);

                mc.writeMCObjectToNetworkConfirmed("0x2331", "0x01", (SimMotor.Resistance * 1000).ToString());
                mc.writeMCObjectToNetworkConfirmed("0x2331", "0x02", (SimMotor.Inductance * 1e6).ToString());
                RunWorker(vm, "WorkerCheckPhasesDoWork");
                Assert.Equal("Success", vm.StatusMessage);

                vm.CurrentLevel = 1;
                RunWorker(vm, "WorkerCheckPhasesDoWork");
                Assert.Equal("Error found during execution: MCLIB_VALUE_LESS_THAN_MINIMUM", vm.StatusMessage);
            });
        }

        /// <summary>
        /// The velocity tuning window identifies the motor with the drive's test, proposes Kp and Ki by pole
        /// placement and plots the open loop, the controller and the closed loop with their margins. The test's Bode
        /// and model handlers run through the WPF dispatcher: the test hands the view model what they hand it.
        /// </summary>
        [Fact]
        public void VelocityTuningProposesGainsAndPlotsTheLoopInNumbers()
        {
            OnCurrentDrive((mc, node) =>
            {
                VelocityTuningViewModel vm = new VelocityTuningViewModel();
                VelocityTuningTest test = node.VelocityTuningTest;
                test.SetCountsPercentage(vm.OnlineIdentificationSignalAmplitude);
                test.TestType = EVelocityTuningTestTypeManaged.Identification;
                test.Run();
                List<tProposedObjectManaged> proposed = test.ProposedObjects;
                Assert.InRange(proposed[0].i64ObjectValue, 0.98 * SimMotor.ViscousFriction * 1e6, 1.02 * SimMotor.ViscousFriction * 1e6);
                Assert.InRange(proposed[1].i64ObjectValue, 0.98 * SimMotor.Inertia * 1e7, 1.02 * SimMotor.Inertia * 1e7);

                vm.MaximumFrequency = Math.Max(vm.MaximumFrequency, Math.Pow(10, 4));
                vm.MinimumFrequency = Math.Min(vm.MinimumFrequency, Math.Pow(10, 1));
                Bode bode = test.GetCollectedDataBode();
                vm.OnlineDataGainChartValues = new RadObservableCollection<ChartPoint>(bode.GetFrequencies().Select((f, i) => new ChartPoint(f, bode.GetGains()[i])));
                vm.OnlineDataPhaseChartValues = new RadObservableCollection<ChartPoint>(bode.GetFrequencies().Select((f, i) => new ChartPoint(f, bode.GetPhases()[i])));
                TransferFunction plant = test.GetEstimatedTransferFunction();
                plant.DiscreteToContinuous();
                typeof(VelocityTuningViewModel).GetField("_identifiedOnlineSystemTransferFunction", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, plant);

                vm.UpdateControllerUsingDiscretePolePlacementCommand.Execute(null);
                Assert.True(vm.ProportionalGain > 0 && vm.IntegralGain > 0);
                foreach (RadObservableCollection<ChartPoint> curve in new[] { vm.OptimizationOpenLoopEstimationGainChartValues, vm.OptimizationOpenLoopEstimationPhaseChartValues,
                    vm.ControllerGainChartValues, vm.ControllerPhaseChartValues, vm.OptimizationCloseLoopEstimationGainChartValues, vm.OptimizationCloseLoopEstimationPhaseChartValues })
                {
                    Assert.Equal(700, curve.Count(p => !double.IsNaN(p.XValue.Value) && !double.IsNaN(p.YValue.Value)));
                }
                // The closed loop follows the reference at low frequencies, with margins.
                Assert.InRange(vm.OptimizationCloseLoopEstimationGainChartValues[0].YValue.Value, -0.05, 0.05);
                Assert.EndsWith(" dB", vm.GainMarginValue);
                Assert.EndsWith(" degrees", vm.PhaseMarginValue);
                Assert.Equal("Yes", vm.IsCloseLoopStable);
                Assert.EndsWith(" Hz", vm.AchievedBandwidth);

                // The verification, as the user starts it, first writes the gains to 0x2501 at the scale 16 the velocity
                // loop reads them at (the gain times 65536; Ki per sample of the loop's frequency 0x2A0B:03).
                long i64Kp = ToolsDriveTests.Read(node, 0x2501, 1), i64Ki = ToolsDriveTests.Read(node, 0x2501, 2);
                try
                {
                    vm.ProportionalGain = 1.5;
                    vm.IntegralGain = 300;
                    // Stopped (the Stop button) at the drive test's first status, so the motor is left where it stood.
                    vm.PropertyChanged += (s, e) => { if (e.PropertyName == "VerificationStatusMessage") vm.StopVerificationCommand.Execute(null); };
                    ToolsDriveTests.Run(vm.StartVerificationCommand);
                    Assert.Equal(98304, ToolsDriveTests.Read(node, 0x2501, 1));
                    Assert.Equal(Math.Round(300.0 / ToolsDriveTests.Read(node, 0x2A0B, 3) * 65536), ToolsDriveTests.Read(node, 0x2501, 2));
                }
                finally
                {
                    node.WriteObject(0x2501, 1, 4, i64Kp);
                    node.WriteObject(0x2501, 2, 4, i64Ki);
                    // The view model's handlers stay on the drive's test: its later runs are not to reach them.
                    test.AttachTestStatusEventHandler(status => { });
                    test.AttachCollectedDataBodeReadyEventHandler(() => { });
                }
            });
        }

        /// <summary>
        /// The torque tuning identifies the motor's resistance and inductance and applies Kp = L wc and Ki = R wc at the
        /// desired bandwidth to the current loop: 0x2502:01/02 get Kp and Ki Ts (Ts = 1/0x2A0B:02) times 2^scale at the
        /// finest scale at which both fit 16 bits, and 0x2502:03 that scale. The identification's completion runs through
        /// the WPF dispatcher: the test runs the worker's own method.
        /// </summary>
        [Fact]
        public void TorqueTuningGainsGoToTheDriveAtTheScaleTheyFit()
        {
            OnCurrentDrive((mc, node) =>
            {
                long[] before = { ToolsDriveTests.Read(node, 0x2502, 1), ToolsDriveTests.Read(node, 0x2502, 2), ToolsDriveTests.Read(node, 0x2502, 3) };
                try
                {
                    TorqueTuningViewModel vm = new TorqueTuningViewModel();
                    RunWorker(vm, "WorkerIdentificationDoWork");
                    vm.DesiredBandwidth = 1000;
                    vm.ApplyGainsCommand.Execute(null);

                    List<tProposedObjectManaged> proposed = node.OnlineIdentificationMultisinusTest.ProposedObjects;
                    double wc = 2 * Math.PI * 1000, ts = 1.0 / ToolsDriveTests.Read(node, 0x2A0B, 2);
                    double kp = proposed[1].i64ObjectValue / 1e6 * wc, kiTs = proposed[0].i64ObjectValue / 1000.0 * wc * ts;
                    int scale = (int)ToolsDriveTests.Read(node, 0x2502, 3);
                    Assert.Equal(Math.Round(kp * (1 << scale)), ToolsDriveTests.Read(node, 0x2502, 1));
                    Assert.Equal(Math.Round(kiTs * (1 << scale)), ToolsDriveTests.Read(node, 0x2502, 2));
                    // The finest scale: the larger gain fits 16 bits and would not at the next scale.
                    Assert.InRange(Math.Max(ToolsDriveTests.Read(node, 0x2502, 1), ToolsDriveTests.Read(node, 0x2502, 2)), 32768, 65535);
                }
                finally
                {
                    node.WriteObject(0x2502, 1, 2, before[0]);
                    node.WriteObject(0x2502, 2, 2, before[1]);
                    node.WriteObject(0x2502, 3, 1, before[2]);
                }
            });
        }

        /// <summary>
        /// The thresholds page opens ImageWindow with "../Resources/motionsettings_N.png", which the image resolves
        /// against ImageWindow.xaml's place in MCSettings: the diagrams are resources there.
        /// </summary>
        [Fact]
        public void ThresholdDiagramsAreResourcesWhereTheImageWindowLooksForThem()
        {
            HashSet<string> resources = new HashSet<string>();
            foreach (DictionaryEntry entry in new ResourceSet(typeof(ThresholdsSettingsViewModel).Assembly.GetManifestResourceStream("MCSettings.g.resources")))
            {
                resources.Add((string)entry.Key);
            }
            Uri window = new Uri("http://component/src/views/imagewindow.baml");
            Assert.Contains(window.AbsolutePath.TrimStart('/'), resources);
            for (int i = 1; i <= 3; i++)
            {
                Assert.Contains(new Uri(window, "../Resources/motionsettings_" + i + ".png").AbsolutePath.TrimStart('/').ToLowerInvariant(), resources);
            }
        }
    }
}
