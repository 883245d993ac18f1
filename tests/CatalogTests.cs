/*
 * Runs catalog and documentation jobs against the simulated drive. Each test is in the shared
 * SimulatedDrive collection, so xUnit runs them one after another. WithDrive installs a MainRegion
 * and connects the controllers, taking the first one. On the device's first channel it finds the
 * node whose ID matches the controller's online node and hands controller, node and region to the
 * test. Its finally block removes every controller even when an assertion throws, so the next test
 * starts with none. Read wraps ReadObject and fails the test on a nonzero return code. The
 * documentation test alone uses an offline controller, and it cleans up the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IxvaVex.ViewModels;
using MCComposer.ViewModels;
using MCLIB_NET;
using MCManager;
using MCManager.Models;
using MCSettings.ViewModels;
using MCTools.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Xunit;

namespace Tests
{
    /// <summary>The jobs that rest on the drive-object catalog and the documentation shipped with the program, against the simulated drive.</summary>
    [Collection("SimulatedDrive")]
    public class CatalogTests
    {
        /// <summary>Connects the channel's drive (the main region installed) and runs the test on it; the drive is closed afterwards.</summary>
        private static void WithDrive(Action<MotionController, INode, MainRegion> test)
        {
            // The region is installed before any controller connects and is handed to the test,
            // which can set its Context before building a view model.
            MainRegion region = new MainRegion().Install();
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[0];
                test(mc, mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID), region);
            }
            finally
            {
                // Runs whether the test passed or threw, so a failed assertion never leaves a
                // connected controller for the next test in the collection.
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        private static long Read(INode node, uint index, byte sub)
        {
            long value;
            // A nonzero return code fails the test here, before an unset value could be compared.
            Assert.Equal(0u, node.ReadObject(index, sub, out value));
            return value;
        }

        [Fact]
        public void TheSSIAbsoluteEncoderPageShowsTheDrivesValueAndWritesAnEditBack()
        {
            WithDrive((mc, node, region) =>
            {
                // Seeds the drive with 17 at 0x2370 sub 1, so the page can only show 17 if the
                // category read below fetched it from the drive.
                node.WriteObject(0x2370, 1, 1, 17);
                // The category is read into the controller before the view model navigates to it,
                // and the assertion on 17 depends on that order.
                CategoryHelper.ReadParametersFromCategory(Category.SSIAbsoluteEncoder, mc);
                SensorAbsoluteEncoderViewModel vm = new SensorAbsoluteEncoderViewModel();
                vm.OnNavigatedTo(MainRegion.Nav(mc.Name));
                Assert.Equal(17u, vm.SSISingleTurnResolution);

                // Handlers attached only after the first read, so only changes caused by the edit
                // to 25 are collected.
                List<string> raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                vm.SSISingleTurnResolution = 25;
                Assert.Contains("SSISingleTurnResolutionColor", raised);
                vm.OnNavigatedFrom(MainRegion.Nav(mc.Name));

                // The tree node's write of the category.
                CategoryHelper.WriteParametersOfCategory(Category.SSIAbsoluteEncoder, mc, false, false, true, null);
                // The category write must have carried the edit to the drive, so a direct read of
                // the same object returns 25.
                Assert.Equal(25, Read(node, 0x2370, 1));
            });
        }

        [Fact]
        public void TheActualValuesAreOfferedForMonitoring()
        {
            WithDrive((mc, node, region) =>
            {
                // The add-channel window's view model, made as the window makes it from the scope (its channels in the region's context).
                MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
                region.Context = new System.Collections.ObjectModel.ObservableCollection<MCTools.Models.IScopeChannel>();
                AddMonitorChannelViewModel vm = new AddMonitorChannelViewModel();
                foreach (uint index in new uint[] { 0x6064, 0x606C, 0x6078 })
                {
                    // Indices are compared as unsigned 32-bit numbers, so each of the three must
                    // appear among the offered channels whatever its stored format.
                    Assert.Contains(vm.MonitoringChannels, c => DataConverter.getNumericValueU32(c.Object.Index) == index);
                }
            });
        }

        [Fact]
        public void AnActualValueStaysMappableToATransmitPDOOnly()
        {
            WithDrive((mc, node, region) =>
            {
                PDOSettingsViewModel vm = new PDOSettingsViewModel();
                vm.OnNavigatedTo(MainRegion.Nav(mc.Name));
                Func<PDOType, bool> offered = type =>
                {
                    // Selects the first PDO of the given type before reading MappableObjects, so
                    // the answer is about that PDO. 0x6064 must be offered for a transmit PDO and
                    // refused for a receive PDO.
                    vm.CurrentPDO = mc.ConfigHelper.PDOsSettings.SettingPDOCollection.First(pdo => pdo.PDOType == type);
                    return vm.MappableObjects.Any(o => DataConverter.getNumericValueU32(o.Index) == 0x6064);
                };
                Assert.True(offered(PDOType.TPDO));
                Assert.False(offered(PDOType.RPDO));
                vm.OnNavigatedFrom(MainRegion.Nav(mc.Name));
            });
        }

        [Fact]
        public void TheComposersInfoButtonAndEverySectionLinkHaveTheirDocumentationPage()
        {
            MotionController mc = MCManagerClass.Instance.openOfflineController("Documented drive");
            try
            {
                // Marked as downloaded before the composer is built; the test needs no drive, only
                // an offline controller.
                mc.BiosDownloaded = true;
                ComposerViewModel composer = new ComposerViewModel(mc.Name);
                Assert.Contains(composer.ToolbarItems, item => item.Name == "GetInfoButton");
                Assert.True(File.Exists(DocumentationLinks.sCComposer));
                // Every public static field of DocumentationLinks is read as a file path, and each
                // must exist. The field name is the failure message, so a missing file names its
                // link.
                foreach (FieldInfo link in typeof(DocumentationLinks).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    Assert.True(File.Exists((string)link.GetValue(null)), link.Name);
                }
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        [Fact]
        public void P111LoadsItsPositionsToTheDrive()
        {
            // Relative paths then resolve against the folder of the test binaries, whatever
            // directory the runner started in.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            WithDrive((mc, node, region) =>
            {
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                P111ViewModel p111 = new P111ViewModel(mc) { NumberOfPositions = 5 };
                // After LoadProgram, the 4321 set on position 6 must read back at 0x2C00 sub 0x2F,
                // and 0x2C10 sub 1 must read 6.
                p111.P111Positions[6].PositionPulses = 4321;
                p111.LoadProgram();
                Assert.Equal(4321, Read(node, 0x2C00, 0x2F));
                Assert.Equal(6, Read(node, 0x2C10, 0x01));
            });
        }
    }
}
