/*
 * Tests the shell without WPF windows. Covered are the toolbar's buttons, its shortcut clicks and
 * its lower-row backup, navigation from a drive's category node into the main region, and the
 * tree's not-synchronised marks and category visibility. The tests change shared singletons
 * (ConfigurationManager, Tree, MCManagerClass and the service locator) and put them back in
 * finally blocks, so later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MCManager.Models;
using Microsoft.Practices.Prism.Regions;
using Xunit;

namespace Tests
{
    public class ShellTests
    {
        // Visibility is read by name: the tests compile against the Mono stand-in of PresentationCore.
        private static string Shown(ITreeItem node, string sProperty)
        {
            // Throws a NullReferenceException if the node's type lacks the property.
            return node.GetType().GetProperty(sProperty).GetValue(node).ToString();
        }

        private static Toolbar NewToolbar(bool bGuidedTuning)
        {
            // The parameters are loaded so GTUNING_ENABLED can be read and set. The old value is
            // restored right after construction, so the flag only affects this toolbar.
            ConfigParametersManager.Instance.LoadConfigurationParameters();
            object before = ConfigurationManager.Instance.GetValue("GTUNING_ENABLED");
            ConfigurationManager.Instance.SetValue("GTUNING_ENABLED", bGuidedTuning);
            // Passing true lets CreateInstance use a non-public constructor. The toolbar reads the
            // flag while it is built, since the flag is restored before the test inspects the
            // result.
            try { return (Toolbar)Activator.CreateInstance(typeof(Toolbar), true); }
            finally { ConfigurationManager.Instance.SetValue("GTUNING_ENABLED", before); }
        }

        [Fact]
        public void ToolbarOffersTheWindowButtonsAndGuidedTuningOnlyWhenEnabled()
        {
            string[] windowButtons = { "ScopeButton", "MotionButton", "ComposerButton", "UnitsButton", "OptionsButton", "ParametersButton", "CustomApp1Button", "CustomApp2Button" };
            Toolbar toolbar = NewToolbar(false);
            // Except leaves only the window buttons the toolbar lacks, so the result must be
            // empty; extra buttons are allowed.
            Assert.Empty(windowButtons.Except(toolbar.Buttons.Select(b => b.Name)));
            Assert.DoesNotContain(toolbar.Buttons, b => b.Name == "GuidedTuningButton");
            Assert.Contains(NewToolbar(true).Buttons, b => b.Name == "GuidedTuningButton");

            // The shortcuts click the buttons through the view's callback; About runs its own command.
            List<ToolbarButton> clicked = new List<ToolbarButton>();
            // Each simulated click hands its button to this callback in order.
            toolbar.SetSimulateToolbarItemClickCallback(clicked.Add);
            toolbar.SimulateScopeToolbarItemClick();
            toolbar.SimulateMotionToolbarItemClick();
            toolbar.SimulateComposerToolbarItemClick();
            toolbar.SimulateUnitsToolbarItemClick();
            toolbar.SimulateOptionsToolbarItemClick();
            toolbar.SimulateAboutToolbarItemClick();
            // The first five clicks must match the first five names in order. The sixth, About,
            // only has to carry a command.
            Assert.Equal(windowButtons.Take(5), clicked.Take(5).Select(b => b.Name));
            Assert.NotNull(clicked[5].ToolbarCommand);

            // A page's lower row replaces the one before it until the page leaves.
            ToolbarSeparator before = new ToolbarSeparator("Before");
            toolbar.LowerItems.Add(before);
            // Restoring drops whatever was added after the backup.
            toolbar.BackupLowerItems();
            toolbar.LowerItems.Add(new ToolbarSeparator("Page"));
            toolbar.RestoreLowerItems();
            Assert.Equal(new[] { before }, toolbar.LowerItems);
        }

        [Fact]
        public void ClickingACategoryNodeOpensItsPageForItsDrive()
        {
            MotionController mc = new MotionController("Drive 3", MotionControllerType.MC7X, true);
            TreeNode motor = new TreeNode(mc, "Motor", "Motor", Category.Motor, "MotorSettings");
            mc.Children.Add(motor);
            // After Install, navigation requests are recorded in region.Targets. The locator
            // provider is cleared in finally.
            MainRegion region = new MainRegion();
            // This is saved because navigating makes Drive 3 the current drive for the whole
            // program.
            string currentBefore = MCManagerClass.Instance.CurrentDriveInfo.Name;
            region.Install();
            Tree.Instance.AddMotionController(mc);
            try
            {
                Tree.Instance.RequestNavigate(motor.NavInfo);
                // The target is the node's page key, MotorSettings, with the drive name as an ID
                // query.
                Assert.Equal(new[] { "MotorSettings?ID=Drive 3" }, region.Targets);
                Assert.Equal("Drive 3", MCManagerClass.Instance.CurrentDriveInfo.Name);
                Assert.Equal("Drive 3", Toolbar.Instance.CurrentDrive);

                // The path is Drives, the drive name, then the node name; selecting the node also
                // expands its drive.
                Tree.Instance.SelectNode("Drives/Drive 3/Motor");
                Assert.True(motor.IsSelected && mc.IsExpanded);
            }
            finally
            {
                Tree.Instance.RemoveMotionController(mc);
                ServiceLocator.SetLocatorProvider(null);
                MCManagerClass.Instance.CurrentDriveInfo.Name = currentBefore;
            }
        }

        [Fact]
        public void CategoryNodeIsNotSynchronisedWhileAnObjectOfItsCategoryDiffersFromTheDrive()
        {
            MotionController mc = new MotionController("Drive 4", MotionControllerType.MC7X, true);
            TreeNode motor = new TreeNode(mc, "Motor", "Motor", Category.Motor, "MotorSettings");
            // IsInUse returning false marks the brake category as not applying to this drive.
            TreeNode brake = new TreeNode(mc, "Brake", "Brake", Category.Brake, "BrakeSettings") { IsInUse = () => false };
            mc.Children.Add(motor);
            mc.Children.Add(brake);
            MCObject obj = mc.getObjectByIndex("0x2101", "0x02");
            // CategoryName has a non-public setter, so reflection assigns the object to the Motor
            // category.
            typeof(MCObject).GetProperty("CategoryName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, "Motor");
            Tree.Instance.AddMotionController(mc);
            try
            {
                // The same number written in hex and in decimal is synchronised.
                obj.Value = "0x10";
                // 0x10 and 16 are the same number, so no mark is shown.
                obj.SyncValue = "16";
                Tree.Instance.UpdateNodeNotSyncImageVisibility(motor.Path, mc);
                Assert.Equal("Collapsed", Shown(motor, "NotSyncImageVisibility"));

                // 17 now differs from 16, so the Motor node and its drive show the mark. Brake,
                // which holds no differing object, does not.
                obj.Value = "17";
                Tree.Instance.UpdateNodeNotSyncImageVisibility(motor.Path, mc);
                Assert.Equal("Visible", Shown(motor, "NotSyncImageVisibility"));
                Assert.Equal("Visible", Shown(mc, "NotSyncImageVisibility"));
                Assert.Equal("Collapsed", Shown(brake, "NotSyncImageVisibility"));

                // A category that does not apply is hidden unless all settings are shown.
                mc.setTreeNodesVisibility();
                Assert.Equal("Collapsed", Shown(brake, "NodeVisibility"));
                Tree.Instance.ShowAllSettings = true;
                Tree.Instance.OnShowAllSettings(null);
                Assert.Equal("Visible", Shown(brake, "NodeVisibility"));
            }
            finally
            {
                // Tree is shared, so ShowAllSettings is reset for later tests.
                Tree.Instance.ShowAllSettings = false;
                Tree.Instance.RemoveMotionController(mc);
            }
        }
    }
}
