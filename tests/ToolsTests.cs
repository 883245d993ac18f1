using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Models;
using MCTools.Models.Scope;
using MCTools.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Xunit;

// The tests share the program's singletons (current drive, service locator, the simulated channel): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The tools (MCTools) through their view models.</summary>
    public class ToolsTests
    {
        [Fact]
        public void ErrorListFollowsTheCurrentDrivesWarningsAndOpensTheirPage()
        {
            MotionController mc = new MotionController("Tools drive 1", MotionControllerType.Online, true);
            MainRegion regions = new MainRegion();
            string currentBefore = MCManagerClass.Instance.CurrentDriveInfo.Name;
            MCManagerClass.Instance.OnlineMControllers.Add(mc);
            regions.Install();
            try
            {
                ErrorListViewModel vm = new ErrorListViewModel();
                MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
                Assert.Same(mc.ConfigHelper.Warnings, vm.WarningMessages);
                int errorsBefore = vm.NumberOfErrors;
                List<string> changed = new List<string>();
                vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                // A stepper may not be given a negative torque limit: an error of the motion limits.
                mc.ConfigHelper.MotorSettings.MotorType = MotorTypes.Stepper_Motor;
                mc.ConfigHelper.MotionLimitsSettings.MinimumTorque = -1;
                Assert.Equal(errorsBefore + 1, vm.NumberOfErrors);
                Assert.Contains("NumberOfErrors", changed);
                DriveConfigurationMessage error = vm.WarningMessages.Single(m => m.MessageContent == MessageContent.TorqueMustBePositiveForSteppers);

                // Clicking it opens the page of its category for the drive.
                typeof(ErrorListViewModel).GetMethod("GoToPage", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(vm, new object[] { error.RelatedCategory });
                Assert.Equal(new[] { CategoryHelper.GetPageURIFromCategory(Category.MotionLimits) + "?ID=" + mc.Name }, regions.Targets);

                mc.ConfigHelper.MotionLimitsSettings.MinimumTorque = 0;
                Assert.Equal(errorsBefore, vm.NumberOfErrors);

                // Another drive that is not online empties the list.
                MCManagerClass.Instance.CurrentDriveInfo.Name = "Tools drive 2";
                Assert.Null(vm.WarningMessages);
                Assert.Equal(0, vm.NumberOfWarnings);
            }
            finally
            {
                MCManagerClass.Instance.OnlineMControllers.Remove(mc);
                MCManagerClass.Instance.CurrentDriveInfo.WarningsDelegate = null;
                MCManagerClass.Instance.CurrentDriveInfo.Name = currentBefore;
                ServiceLocator.SetLocatorProvider(null);
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The multi-point preview shows one point per captured position, in the list's order, once points are
        /// captured, deleted or cleared (the grid's Clear takes all rows but the last out of the list).
        /// </summary>
        [Fact]
        public void MultiPointPreviewFollowsTheCapturedPositions()
        {
            MultiPointViewModel vm = new MultiPointViewModel(new MotionController("Tools drive MP", MotionControllerType.Online, true));
            foreach (double position in new[] { 4000.0, -3000.0, 8000.0 })
            {
                vm.ActualPosition = position;
                vm.CapturePositionToMultipoint(vm.MultiPointList.First(p => !p.Position.HasValue));
            }
            WaitFor(() => vm.MotionChannel.Select(p => p.YValue.Value).SequenceEqual(vm.MultiPointList.Take(3).Select(p => p.Position.Value)));
            Assert.Equal(new double?[] { 0, 1, 2 }, vm.MotionChannel.Select(p => p.XValue));

            vm.DeletePositionFromMultipoint(vm.MultiPointList[1]);
            WaitFor(() => vm.MotionChannel.Count == 2 && vm.MotionChannel[1].YValue == vm.MultiPointList[1].Position);

            // The grid's Clear (its view deletes each position through the view model): the list is as when the mode
            // opened, and a new sequence can be entered.
            foreach (MultiPoint point in vm.MultiPointList.ToList())
            {
                vm.DeletePositionFromMultipoint(point);
            }
            WaitFor(() => vm.MotionChannel.Count == 0);
            Assert.Equal(15, vm.MultiPointList.Count);
            Assert.Equal(new[] { true, false }, vm.MultiPointList.Take(2).Select(p => p.CanCapturePosition));
            vm.CapturePositionToMultipoint(vm.MultiPointList.First(p => p.CanCapturePosition));
            Assert.True(vm.MultiPointList[0].Position.HasValue && vm.MultiPointList[1].CanCapturePosition);

            // That one-point sequence, saved and then loaded over two more captured points, leaves one point.
            MemoryStream saved = new MemoryStream();
            StreamWriter writer = new StreamWriter(saved);
            vm.SaveConfiguration(writer);
            writer.Flush();
            vm.CapturePositionToMultipoint(vm.MultiPointList[1]);
            vm.CapturePositionToMultipoint(vm.MultiPointList[2]);
            saved.Position = 0;
            vm.LoadConfiguration(new StreamReader(saved));
            Assert.Single(vm.MultiPointList, p => p.Position.HasValue);
        }

        /// <summary>
        /// The monitoring and polling dialogs edit a copy, but the drive's monitoring (duration, trigger delay) and
        /// the cursor dot are shared: Cancel puts back what was there when the dialog opened, and returns nothing.
        /// </summary>
        [Fact]
        public void ScopeModeDialogsCancelPutBackTheSettings()
        {
            MainRegion region = new MainRegion().Install();
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[0];
                MonitoringModeSettings monitoring = new MonitoringModeSettings(mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID).Monitoring);
                monitoring.MonitoringTime = 500;
                monitoring.TriggerDelay = 20;
                // The brush is read by name: the tests compile against the Mono stand-in of PresentationCore.
                Func<object> scopeDotBrush = () => typeof(MCManagerClass).GetProperty("ScopeDotBrush").GetValue(MCManagerClass.Instance);
                object dot = scopeDotBrush();

                region.Context = monitoring;
                ConfigureMonitoringModeViewModel monitoringDialog = new ConfigureMonitoringModeViewModel();
                monitoringDialog.MonitoringTime = 2000;
                monitoringDialog.TriggerDelay = 100;
                monitoringDialog.DisplayCursorDot = false;
                // No dialog window under Mono: closing it, the last step of Cancel, throws.
                Assert.Throws<NullReferenceException>(() => monitoringDialog.OnCancel(null));
                Assert.Null(region.Context);
                Assert.Equal(500, monitoring.MonitoringTime);
                Assert.Equal(20, monitoring.TriggerDelay);
                Assert.Same(dot, scopeDotBrush());

                region.Context = new PollingModeSettings(mc);
                ConfigurePollingModeViewModel pollingDialog = new ConfigurePollingModeViewModel();
                pollingDialog.DisplayCursorDot = false;
                Assert.Throws<NullReferenceException>(() => pollingDialog.OnCancel(null));
                Assert.Null(region.Context);
                Assert.Same(dot, scopeDotBrush());
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
                ServiceLocator.SetLocatorProvider(null);
            }
        }

        /// <summary>An option saved with the options window's OK is there when the options open again and after a restart.</summary>
        [Fact]
        public void OptionsSavedAreKept()
        {
            string path = ConfigurationManager.FilePath;
            byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            object pollingBefore = ConfigurationManager.Instance.GetValue("MacrosPollingTime");
            ConfigParametersManager.Instance.LoadConfigurationParameters();
            new MainRegion().Install();
            try
            {
                OptionsWindowViewModel options = new OptionsWindowViewModel();
                uint polling = options.MacrosPollingTime + 50;
                options.MacrosPollingTime = polling;
                // OK saves, then closes the options' window, which there is none of under Mono.
                Assert.Throws<NullReferenceException>(() => options.OnOk(null));

                Assert.Equal(polling, new OptionsWindowViewModel().MacrosPollingTime);
                // A new instance reads the file, as the next start of the program does.
                Assert.Equal(polling, ((ConfigurationManager)Activator.CreateInstance(typeof(ConfigurationManager), true)).GetValue("MacrosPollingTime"));
            }
            finally
            {
                ConfigurationManager.Instance.SetValue("MacrosPollingTime", pollingBefore);
                if (before != null) File.WriteAllBytes(path, before); else File.Delete(path);
                ServiceLocator.SetLocatorProvider(null);
            }
        }

        /// <summary>
        /// The add-channel dialog, opened from the scope with its channel list, offers the drive's registers for
        /// polling; its OK hands back the channels chosen, and a channel unchosen when it opens again is removed.
        /// </summary>
        [Fact]
        public void AddChannelDialogAddsAndRemovesAPollingChannel()
        {
            MainRegion region = new MainRegion().Install();
            object developer = ConfigurationManager.Instance.GetValue("DEVELOPER_ENABLED");
            ConfigurationManager.Instance.SetValue("DEVELOPER_ENABLED", false);   // as the program starts without -d
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[0];
                MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
                region.Context = new ObservableCollection<IScopeChannel>();
                AddChannelWindowViewModel dialog = new AddChannelWindowViewModel();
                Assert.Null(region.Context);
                AvailableChannel position = dialog.AvailableChannels.Single(c => c.MCObj == mc.getObjectByIndex("0x6064", "0x00"));
                Assert.False(position.IsSelected);

                // OK hands the new list back, then closes the dialog's window, which there is none of under Mono.
                position.IsSelected = true;
                Assert.Throws<NullReferenceException>(() => dialog.OnOk(null));
                ScopeRegisterChannel channel = (ScopeRegisterChannel)Assert.Single((ObservableCollection<IScopeChannel>)region.Context);
                Assert.Same(position.MCObj, channel.Object);

                // Opened again with the scope's channels, the dialog shows it chosen; unchosen, OK removes it.
                dialog = new AddChannelWindowViewModel();
                position = dialog.AvailableChannels.Single(c => c.MCObj == channel.Object);
                Assert.True(position.IsSelected);
                position.IsSelected = false;
                Assert.Throws<NullReferenceException>(() => dialog.OnOk(null));
                Assert.Empty((ObservableCollection<IScopeChannel>)region.Context);
            }
            finally
            {
                ConfigurationManager.Instance.SetValue("DEVELOPER_ENABLED", developer);
                MCManagerClass.Instance.removeAllControllers();
                ServiceLocator.SetLocatorProvider(null);
            }
        }
    }
}
