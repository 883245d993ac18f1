using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Xunit;

// The tests share the program's singletons (current drive, service locator, the simulated channel): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>008 tools through their view models.</summary>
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
    }
}
