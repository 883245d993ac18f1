/*
 * Checks the settings module without a drive. It covers the category-to-page mapping, tree nodes,
 * model-to-object conversion with its unit scaling, and the warnings raised by input mappings and
 * current limits. It also covers PDO objects, which settings the operation mode makes
 * configurable, and a save and reload of a configuration file. Most tests build a fresh controller
 * through NewDrive, so edits in one test never reach another. The one test that adds a controller
 * to the shared Tree singleton removes it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        private static MotionController NewDrive()
        {
            return new MotionController("Drive S", MotionControllerType.MC7X, true);
        }

        [Fact]
        public void EveryRegisteredPageIsReachedFromItsCategory()
        {
            // The module as the bootstrapper starts it: built by the container that holds the region manager.
            IUnityContainer container = new UnityContainer();
            // The region manager is registered before the module is resolved, so the container can
            // supply it when it builds the module.
            container.RegisterInstance<IRegionManager>(new RegionManager());
            container.Resolve<MCSettingsModule>().Initialize();

            // Pages are the registrations of type Object, named by their navigation key. They must
            // match the page URIs of all categories that have one, so a category with an empty URI
            // is left out, and a registered page without a category fails.
            IContainerRegistration[] pages = container.Registrations.Where(r => r.RegisteredType == typeof(Object)).ToArray();
            String[] keys = Enum.GetValues(typeof(Category)).Cast<Category>().Select(CategoryHelper.GetPageURIFromCategory).Where(k => k != String.Empty).ToArray();
            Assert.Equal(keys.OrderBy(k => k), pages.Select(r => r.Name).OrderBy(k => k));
            Assert.All(pages, r => Assert.Equal(typeof(MCSettingsModule).Namespace + ".Views", r.MappedToType.Namespace));
            // If the distinct view types equal the page count, no view is registered under two
            // keys.
            Assert.Equal(pages.Length, pages.Select(r => r.MappedToType).Distinct().Count());
            // One worked mapping: the AnalogSignal category opens SensorAnalogSignalView.
            Assert.Equal("SensorAnalogSignalView", CategoryHelper.GetPageURIFromCategory(Category.AnalogSignal));

            // The drive's tree node holds a node at each category's path, opening its page.
            MotionController mc = NewDrive();
            Tree.Instance.AddMotionController(mc);
            try
            {
                TreeNode[] nodes = Tree.GetDescendants(mc).OfType<TreeNode>().ToArray();
                foreach (Category category in Enum.GetValues(typeof(Category)).Cast<Category>().Where(c => c != Category.GenericMCObjects))
                {
                    // Single fails on zero matches or on several, so each checked category needs
                    // exactly one node at its path; GenericMCObjects is not checked.
                    TreeNode node = nodes.Single(n => n.Path == CategoryHelper.GetNodeCategoryPath(category, mc));
                    Assert.Equal(CategoryHelper.GetPageURIFromCategory(category), node.PageUrl);
                }
                // Worked path: the Drives root, the drive's name, the Motion group, then Profiler.
                Assert.Equal("Drives/Drive S/Motion/Profiler", CategoryHelper.GetNodeCategoryPath(Category.Profiler, mc));

                // A category that does not apply shows once the settings use it.
                TreeNode brake = nodes.Single(n => n.AssociatedCategory == Category.Brake);
                // Visibility is read by name through reflection and compared as text.
                Assert.Equal("Collapsed", typeof(TreeNode).GetProperty("NodeVisibility").GetValue(brake).ToString());
                mc.ConfigHelper.BrakeSettings.IsBrakeAvailable = "Yes";
                // The brake flag is pushed through the Actuator category, and after that update
                // the Brake node is visible.
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Actuator, mc);
                Assert.Equal("Visible", typeof(TreeNode).GetProperty("NodeVisibility").GetValue(brake).ToString());
            }
            finally
            {
                // Tree is a shared singleton, so the controller is removed even when an assertion
                // fails.
                Tree.Instance.RemoveMotionController(mc);
            }
        }

        [Fact]
        public void ModelsAndObjectsConvertBothWays()
        {
            MotionController mc = NewDrive();
            SettingsMotor motor = mc.ConfigHelper.MotorSettings;
            motor.MotorRatedCurrent = 2000;
            motor.PeakCurrent = 5000;
            mc.ConfigHelper.MotionLimitsSettings.MinimumTorque = -1500;
            mc.ConfigHelper.BrakeSettings.IsBrakeAvailable = "Yes";
            // Worked number: a peak of 5000 mA over a rated 2000 mA is 2.5 times, which is 2500
            // per mille in 0x2702:01.
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Motor, mc);
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.MotionLimits, mc);
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Brake, mc);

            // Peak current is kept in mA and sent as per mille of the rated current.
            Assert.Equal("2500", mc.getObjectByIndex("0x2702", "0x01").Value);
            // A MinimumTorque of −1500 is stored in 0x60E1 as 1500.
            Assert.Equal("1500", mc.getObjectByIndex("0x60E1", "0x00").Value);
            // The brake flag "Yes" is stored as 1.
            Assert.Equal("1", mc.getObjectByIndex("0x2307", "0x00").Value);

            // Hex text is accepted: 0x0FA0 is 4000 per mille, which at the rated 2000 mA reads
            // back as 8000 mA.
            mc.getObjectByIndex("0x2702", "0x01").Value = "0x0FA0";
            CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Motor, mc);
            Assert.Equal(8000, motor.PeakCurrent);
            // The Sync copy still holds the drive's values.
            Assert.Equal(3000u * 2000 / 1000, (uint)mc.ConfigHelperSync.MotorSettings.PeakCurrent);
        }

        [Fact]
        public void InputFunctionsAreStoredPerInputAndDriveTheWarnings()
        {
            MotionController mc = NewDrive();
            // Choosing a method that needs the home switch while no GPI is mapped to it raises a
            // Homing warning straight from the setter, before any dictionary update.
            mc.ConfigHelper.HomingSettings.HomingMethod = HomingMethods.HomeSwitchNegativeSpeedPositiveSwitchOnly;
            Assert.Contains(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.HomeSwitchNotConfiguredToAnyGPI && w.RelatedCategory == Category.Homing);

            mc.ConfigHelper.IOSettings.HomeSwitch = "GPI 3";
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.IO, mc);
            Assert.Equal("3", mc.getObjectByIndex("0x2A10", "0x03").Value);
            // After the read back, the edited model reports input 3 and the Sync model still
            // reports 0, because the drive has not been written. The home-switch warning clears.
            CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.IO, mc);
            Assert.Equal(3, SettingsIO.GetGPIMappingParameterIndex(mc, GPIMappingParameter.HomeSwitch));
            Assert.Equal(0, SettingsIO.GetGPIMappingParameterSyncIndex(mc, GPIMappingParameter.HomeSwitch));
            Assert.DoesNotContain(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.HomeSwitchNotConfiguredToAnyGPI);

            // A max current equal to the peak current raises no warning, while one less does, so
            // the check is strictly less-than.
            mc.ConfigHelper.SystemProtectionSettings.MaxCurrent = mc.ConfigHelper.MotorSettings.PeakCurrent;
            Assert.DoesNotContain(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT);
            mc.ConfigHelper.SystemProtectionSettings.MaxCurrent = mc.ConfigHelper.MotorSettings.PeakCurrent - 1;
            Assert.Contains(mc.ConfigHelper.Warnings, w => w.MessageContent == MessageContent.MAX_CURRENT_LESS_PEAK_CURRENT);
        }

        [Fact]
        public void PdosTakeTheirCommunicationAndMappingObjects()
        {
            MotionController mc = NewDrive();
            // The first entry has these defaults: active, COB-ID 0x181, event driven, and only the
            // Statusword mapped.
            SettingsPDO tpdo1 = mc.ConfigHelper.PDOsSettings.SettingPDOCollection[0];
            Assert.True(tpdo1.IsActive);
            Assert.Equal(0x181, tpdo1.COB_ID);
            Assert.Equal(PDOTransmissionType.EventDriven, tpdo1.TransmissionType);
            Assert.Equal("Statusword", tpdo1.MappedObjects.Single().Name);

            // Deactivating sets the top bit of the COB-ID, so 0x181 becomes 0x80000181 in
            // 0x1800:01.
            tpdo1.IsActive = false;
            tpdo1.MappedObjects.Add(new MCObject(mc.getObjectByIndex("0x6064", "0x00")));
            CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.PDO, mc);
            Assert.Equal("0x80000181", mc.getObjectByIndex("0x1800", "0x01").Value);
            // The added 0x6064:00 mapping is encoded as index, subindex and a bit length of 0x20
            // in the second entry, and the count in 0x1A00:00 becomes 2.
            Assert.Equal("0x60640020", mc.getObjectByIndex("0x1A00", "0x02").Value);
            Assert.Equal("2", mc.getObjectByIndex("0x1A00", "0x00").Value);
        }

        [Fact]
        public void WhatIsConfigurableFollowsTheModeOfOperation()
        {
            MotionController mc = NewDrive();
            // In ProfileTorque the torque slope is configurable and the position loop is not. In
            // ProfileVelocity the position loop becomes configurable once the velocity mode is set
            // to use it.
            mc.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfileTorque;
            Assert.True(MotionParametersHelper.IsTorqueSlopeConfigurable(mc));
            Assert.False(MotionParametersHelper.IsPositionLoopConfigurable(mc));
            mc.ConfigHelper.MotionSettings.OperationMode = OperationMode.ProfileVelocity;
            mc.ConfigHelper.LoopsConfigSettings.VelocityModeUsePositionLoopValue = "Yes";
            Assert.True(MotionParametersHelper.IsPositionLoopConfigurable(mc));
            Assert.Contains(OperationMode.OpenLoopVector, mc.ConfigHelper.MotionSettings.OperationModeValues);
        }
        [Fact]
        public void AConfigurationFileSavedAndLoadedRestoresTheValues()
        {
            MotionController mc = new MotionController("Drive F", MotionControllerType.MC7X, false);
            String sFileName = Path.GetTempFileName();
            try
            {
                File.WriteAllText(sFileName, "<Program ID=\"1\" />" + Environment.NewLine);
                mc.ConfigHelper.ProfilerSettings.ProfileVelocity = 4321;
                mc.SaveConfigurationFile(sFileName);
                // The value is changed and pushed to the dictionary, so the later checks can only
                // pass if the load restores 4321.
                mc.ConfigHelper.ProfilerSettings.ProfileVelocity = 1;
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Profiler, mc);

                // Loading updates both the edited and the Sync models.
                mc.LoadConfigurationFile(sFileName);
                Assert.Equal(4321.0, mc.ConfigHelper.ProfilerSettings.ProfileVelocity);
                Assert.Equal(4321.0, mc.ConfigHelperSync.ProfilerSettings.ProfileVelocity);
            }
            finally
            {
                // Path.GetTempFileName creates the file, so it is deleted whatever the outcome.
                File.Delete(sFileName);
            }
        }
    }
}
