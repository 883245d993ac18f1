using System;
using System.Collections.Generic;
using System.Linq;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's category nodes in the tree.
    /// </summary>
    public static partial class CategoryHelper
    {
        /// <summary>
        /// When a category applies to the drive as it is set up (the others are hidden unless all
        /// settings are shown); a category not listed always applies.
        /// </summary>
        private static readonly Dictionary<Category, Func<ConfigHelper, bool>> _inUse = new Dictionary<Category, Func<ConfigHelper, bool>>
        {
            { Category.Brake, c => c.BrakeSettings.IsBrakeAvailable == "Yes" },
            { Category.Commutation, c => SettingsMotor.IsBrushless(c.MotorSettings.MotorType) },
            { Category.DigitalEncoder, c => UsesSensor(c, PositionFeedbacks.Incremental) },
            { Category.DigitalHalls, c => UsesSensor(c, PositionFeedbacks.RelativeDigitalHall) },
            { Category.AnalogHalls, c => UsesSensor(c, PositionFeedbacks.AnalogLC) },
            { Category.AnalogSignal, c => UsesSensor(c, PositionFeedbacks.LVDT) },
            { Category.SinCosEncoder, c => UsesSensor(c, PositionFeedbacks.SINCOS) },
            { Category.SSIAbsoluteEncoder, c => UsesSensor(c, PositionFeedbacks.AbsoluteFeedback) },
            { Category.Tachometer, c => c.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.Tachometer },
            { Category.Shunt, c => c.Controller.IsWritable("0x2103", "0x04") }
        };

        private static bool UsesSensor(ConfigHelper configHelper, PositionFeedbacks sensor)
        {
            return configHelper.FeedbacksSettings.PositionSensor == sensor || configHelper.CommutationSettings.CommutationSensor == sensor;
        }

        /// <summary>
        /// Adds the drive's category nodes below it: one node per group, holding its categories'
        /// nodes, as GetTreeURIFromCategory lays them out.
        /// </summary>
        internal static void CreateCategoryNodes(MotionController motionController)
        {
            foreach (IGrouping<String, KeyValuePair<Category, CategoryInfo>> group in _categories.GroupBy(c => c.Value.Group))
            {
                TreeNode groupNode = new TreeNode(motionController, group.Key, group.Key, null, null);
                foreach (KeyValuePair<Category, CategoryInfo> category in group)
                {
                    Func<ConfigHelper, bool> inUse;
                    TreeNode node = new TreeNode(groupNode, category.Key.ToString(), (String)GetFriendlyCategoryInfo(category.Key, motionController, false), category.Key, category.Value.PageKey);
                    if (_inUse.TryGetValue(category.Key, out inUse))
                    {
                        node.IsInUse = () => inUse(motionController.ConfigHelper);
                    }
                    groupNode.Children.Add(node);
                }
                motionController.Children.Add(groupNode);
            }
            motionController.setTreeNodesVisibility();
        }

        /// <summary>
        /// Marks again, for every category node of the drive, whether its settings differ from
        /// the drive's.
        /// </summary>
        public static void UpdateNodeNotSyncImageVisibilityFromAllCategories(MotionController motionController)
        {
            foreach (Category category in PageCategories)
            {
                Tree.Instance.UpdateNodeNotSyncImageVisibility(GetNodeCategoryPath(category, motionController), motionController);
            }
        }
    }
}
