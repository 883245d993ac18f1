using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using CommonServiceLocator;
using MCLIB_NET;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Models;
using MCTools.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;
using Xunit;

namespace Tests
{
    /// <summary>The tools (MCTools) against the simulated drive, connected through the core.</summary>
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

        internal static Int64 Read(INode node, UInt32 index, Byte sub = 0)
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

        #region Motion window

        /// <summary>
        /// The motion window's view model, made as the window makes it for the current drive, closed after the test. The
        /// window takes the drive's values the program knows: all are read first (READ ALL, or the connection's upload).
        /// </summary>
        private static void WithMotionWindow(Action<MotionWindowViewModel, MotionController, INode> test)
        {
            new MainRegion().Install();
            try
            {
                WithDrive((mc, node) =>
                {
                    MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
                    CategoryHelper.ReadParametersOfAllCategories(mc);
                    MotionWindowViewModel window = new MotionWindowViewModel();
                    try { test(window, mc, node); }
                    finally { window.OnWindowClosed(); }
                });
            }
            finally
            {
                ServiceLocator.SetLocatorProvider(null);
            }
        }

        [Fact]
        public void MotionWindowOffersOscillationAndOpenLoopForTheSimulatedDrive()
        {
            WithMotionWindow((window, mc, node) =>
            {
                Assert.Contains(MotionModes.Oscillation, window.MotionModeValues);
                Assert.Contains(MotionModes.OpenLoop, window.MotionModeValues);
                window.MotionMode = MotionModes.OpenLoop;
                Assert.Same(((OpenLoopViewModel)window.MotionViewModel).EnableMotorCommand, window.EnableMotorCommand);
            });
        }

        /// <summary>
        /// RESTORE offers the motion values the window opened with for review, and its OK writes them back to the
        /// drive. (The oscillation mode's function type is among them: it is unboxed as a byte.)
        /// </summary>
        [Fact]
        public void MotionWindowRestoreWritesBackTheValuesItOpenedWith()
        {
            WithMotionWindow((window, mc, node) =>
            {
                Int64 amplitude = Read(node, 0x2436, 2);
                window.MotionMode = MotionModes.Oscillation;
                ((OscillationViewModel)window.MotionViewModel).OscillationAmplitude = mc.UnitsConverter.GetPositionUserValue(amplitude + 1000);
                Assert.Equal(amplitude + 1000, Read(node, 0x2436, 2));

                // The review window cannot be made under Mono (no WPF): RESTORE stops there, the review handed over.
                Assert.ThrowsAny<TypeLoadException>(() => window.RestoreParametersCommand.Execute(null));
                RestoreParametersReview review = (RestoreParametersReview)ServiceLocator.Current.GetInstance<IRegionManager>().Regions["MainRegion"].Context;
                RestoreMotionValuesWindowViewModel dialog = new RestoreMotionValuesWindowViewModel();
                Assert.Contains(dialog.MotionParametersInfo, c => c.Category == Category.CommandSource);
                // Its OK closes the dialog, then hands the choice to the review's command.
                review.SaveCommand.Execute(new List<Object> { false, dialog.MotionParametersInfo });
                Assert.Equal(amplitude, Read(node, 0x2436, 2));
            });
        }

        /// <summary>STORE, once its confirmation is answered OK, has the drive save all parameters (0x1010:01 "save").</summary>
        [Fact]
        public void MotionWindowStoreSavesTheParametersOnceConfirmed()
        {
            WithMotionWindow((window, mc, node) =>
            {
                Int64 before = Read(node, 0x1010, 1);
                // The confirmation window cannot be made under Mono; its Closed handler gets the answer.
                MethodInfo closed = typeof(MotionWindowViewModel).GetMethod("OnClosedCommit", BindingFlags.NonPublic | BindingFlags.Instance);
                try
                {
                    closed.Invoke(window, new Object[] { null, new WindowClosedEventArgs { DialogResult = false } });
                    Assert.Equal(before, Read(node, 0x1010, 1));
                    closed.Invoke(window, new Object[] { null, new WindowClosedEventArgs { DialogResult = true } });
                    Assert.Equal(0x65766173, Read(node, 0x1010, 1));
                }
                finally
                {
                    node.WriteObject(0x1010, 1, 4, before);
                }
            });
        }

        #endregion

        #region Motion window modes

        // A mode view model's worker enables the drive, then marshals to the WPF dispatcher, which a test host lacks
        // (Application.Current is null): it ends there, and the test gives the set-points the worker gives next.

        /// <summary>Starts a motion on the connected drive and waits until the motor has moved as asked; then the drive is
        /// disabled and back on the network command source in profile position.</summary>
        private static void Move(Action<MotionController, INode> start, Func<INode, Boolean> moved)
        {
            WithDrive((mc, node) =>
            {
                try
                {
                    mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    start(mc, node);
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!moved(node)) { Assert.True(watch.ElapsedMilliseconds < 8000, "the motor did not move as asked"); Thread.Sleep(5); }
                }
                finally
                {
                    mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    node.WriteObject(0x2430, 0, 2, 0);
                    node.WriteObject(0x6060, 0, 1, 1);
                }
            });
        }

        /// <summary>A view model's command that starts its worker (a mode's Run, the tuning's verification); the worker's
        /// completion is posted here and fails at the dispatcher too. Waits until it has, so the worker is over.</summary>
        internal static void Run(ICommand startWorker)
        {
            NoDispatcher context = new NoDispatcher();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { startWorker.Execute(null); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            Assert.True(context.Completed.Wait(10000), "the worker did not end");
        }

        private sealed class NoDispatcher : SynchronizationContext
        {
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();
            public override void Post(SendOrPostCallback d, Object state)
            {
                try { d(state); } catch (NullReferenceException) { }
                Completed.Set();
            }
        }

        private static void Write(MotionController mc, String index, Int64 value)
        {
            Assert.False(mc.writeMCObjectToNetworkConfirmed(index, "0x00", value.ToString()).ErrorFound);
        }

        /// <summary>The worker's next step: the view model's own set-point method (control word, target object) with the
        /// target it holds.</summary>
        private static void SetTarget(Object vm, MotionController mc, String method, String index, String field)
        {
            Type type = vm.GetType();
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new Object[] {
                mc.getObjectByIndex("0x6040", "0x00"), mc.getObjectByIndex(index, "0x00"), type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm) });
        }

        [Fact]
        public void PositionModeMovesToTheTarget()
        {
            Int64 target = 0;
            Move((mc, node) =>
            {
                PositionViewModel vm = new PositionViewModel(mc);
                // No chart to draw in a test host: the scope stays paused.
                vm.PauseScopeCommand.Execute(null);
                target = Read(node, 0x6064) + 2000;
                vm.TargetPosition = mc.UnitsConverter.GetPositionUserValue(target);
                Run(vm.EnableMotorCommand);
                SetTarget(vm, mc, "SetNewTargetPosition", "0x607A", "_dTargetPosition");
            }, node => Read(node, 0x6064) == target && (Read(node, 0x6041) & 0x400) != 0);
        }

        [Fact]
        public void VelocityModeTurnsAtTheTargetVelocity()
        {
            Move((mc, node) =>
            {
                VelocityViewModel vm = new VelocityViewModel(mc);
                vm.PauseScopeCommand.Execute(null);
                vm.TargetVelocity = mc.UnitsConverter.GetVelocityUserValue(3000);
                Run(vm.EnableMotorCommand);
                SetTarget(vm, mc, "SetNewTargetVelocity", "0x60FF", "_dTargetVelocity");
            }, node => Math.Abs(Read(node, 0x606C) - 3000) <= 10);
        }

        [Fact]
        public void TorqueModeGivesTheTargetTorque()
        {
            Move((mc, node) =>
            {
                TorqueViewModel vm = new TorqueViewModel(mc);
                vm.PauseScopeCommand.Execute(null);
                vm.TargetTorque = mc.UnitsConverter.GetTorqueUserValue(300);
                Run(vm.EnableMotorCommand);
                SetTarget(vm, mc, "SetNewTargetTorque", "0x6071", "_dTargetTorque");
            }, node => Read(node, 0x6077) == 300 && Read(node, 0x606C) > 1000);
        }

        [Fact]
        public void HomingFindsTheHomeSwitch()
        {
            Move((mc, node) =>
            {
                HomingViewModel vm = new HomingViewModel(mc);
                vm.HomingMethod = HomingMethods.HomeSwitchNegativeSpeedPositiveSwitchOnly;
                // Fast enough to reach the switch soon from wherever an earlier test left the motor.
                vm.SpeedSwitchSearch = mc.UnitsConverter.GetVelocityUserValue(100000);
                vm.HomingAcceleration = mc.UnitsConverter.GetAccelerationUserValue(200000);
                Run(vm.EnableMotorCommand);
                Write(mc, "0x6040", 0x0F);
                Write(mc, "0x6040", 0x1F);
            }, node => Read(node, 0x6061) == 6 && (Read(node, 0x6041) & 0x1400) == 0x1400);
        }

        [Fact]
        public void HomingOnTheCurrentPositionMakesItTheHomeOffset()
        {
            Move((mc, node) =>
            {
                CategoryHelper.ReadParametersFromCategory(Category.Homing, mc);   // the drive's method, as READ ALL reads it
                HomingViewModel vm = new HomingViewModel(mc);
                vm.HomingMethod = HomingMethods.HomePosition;
                vm.HomingOffset = mc.UnitsConverter.GetPositionUserValue(500);
                Run(vm.EnableMotorCommand);
            }, node => Read(node, 0x6064) == 500 && (Read(node, 0x6041) & 0x1000) != 0);
        }

        [Fact]
        public void MultiPointReachesItsPointsInOrder()
        {
            Int64[] points = null;
            Int32 reached = 0;
            Move((mc, node) =>
            {
                MultiPointViewModel vm = new MultiPointViewModel(mc);
                Int64 start = Read(node, 0x6064);
                points = new[] { start + 4000, start - 3000, start + 8000 };
                for (Int32 i = 0; i < points.Length; i++) vm.MultiPointList[i].Position = mc.UnitsConverter.GetPositionUserValue(points[i]);
                Run(vm.EnableMotorCommand);
                // The worker then sends the points back to back, each a new set-point without "change set immediately".
                foreach (MultiPoint point in vm.MultiPointList.Where(p => p.Position.HasValue))
                {
                    typeof(MultiPointViewModel).GetMethod("SetNewTargetPosition", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] {
                        mc.getObjectByIndex("0x6040", "0x00"), mc.getObjectByIndex("0x607A", "0x00"), mc.UnitsConverter.GetPositionDriveValue(point.Position.Value) });
                }
            }, node =>
            {
                // Each point is a stop: there the motor is (nearly) at rest.
                if (Math.Abs(Read(node, 0x6064) - points[reached]) <= 20 && Math.Abs(Read(node, 0x606C)) <= 3000) reached++;
                return reached == points.Length;
            });
        }

        [Fact]
        public void OscillationSwingsTheMotorAboutWhereItStood()
        {
            Int64 start = 0, low = 0, high = 0;
            Move((mc, node) =>
            {
                // What the motion window needs of the drive to offer Oscillation.
                Assert.Contains(EDriveModesManaged.Voltage, node.DriveCapabilities.SupportedDriveModes);
                Assert.Contains(ECommandSourcesManaged.InternalGenerator, node.DriveCapabilities.SupportedCommandSources);
                OscillationViewModel vm = new OscillationViewModel(mc);
                vm.OscillationAmplitude = mc.UnitsConverter.GetPositionUserValue(500);
                vm.OscillationFrequency = 5;
                start = low = high = Read(node, 0x6064);
                Run(vm.EnableMotorCommand);
            }, node =>
            {
                Int64 position = Read(node, 0x6064);
                low = Math.Min(low, position);
                high = Math.Max(high, position);
                return Read(node, 0x6061) == 7 && high - start > 450 && start - low > 450 && high - start < 550 && start - low < 550;
            });
        }

        [Fact]
        public void OpenLoopTurnsTheMotorWithTheVoltage()
        {
            Move((mc, node) =>
            {
                OpenLoopViewModel vm = new OpenLoopViewModel(mc);
                // The view's "use commutation sensor" choice: offered with both open loop modes, and on.
                Assert.True(vm.UseFeedbackForCommutate);
                Run(vm.EnableMotorCommand);
                // The worker then ramps the drive's target voltage (0x2D00:01) up to the one set.
                vm.TargetVoltagePercentage = 20;
                Assert.False(mc.writeMCObjectToNetworkConfirmed("0x2D00", "0x01", vm.TargetVoltage.ToString()).ErrorFound);
            }, node => Read(node, 0x6061) == -2 && Read(node, 0x606C) > 10000);
        }

        #endregion
    }
}
