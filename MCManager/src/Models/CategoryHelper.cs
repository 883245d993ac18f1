using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCLocalization.Resources;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models
{
    /// <summary>
    /// The category engine. Each category has its drive objects (the Category column of the
    /// drive-object catalog), the settings models its page edits, its page key (the name
    /// MCSettingsModule registers the page under) and its place in the tree.
    /// </summary>
    public static partial class CategoryHelper
    {
        private class CategoryInfo
        {
            public String PageKey;
            public String Group;
            public Func<ConfigHelper, SettingsBase[]> Models;
        }

        private static CategoryInfo Info(String sPageKey, String sGroup, Func<ConfigHelper, SettingsBase[]> models)
        {
            return new CategoryInfo { PageKey = sPageKey, Group = sGroup, Models = models };
        }

        private static SettingsBase[] M(params SettingsBase[] models)
        {
            return models;
        }

        private static readonly Dictionary<Category, CategoryInfo> _categories = new Dictionary<Category, CategoryInfo>
        {
            { Category.Actuator, Info("ActuatorSettings", "Setup", c => M(c.MotorSettings, c.BrakeSettings, c.FeedbacksSettings)) },
            { Category.Motor, Info("MotorSettings", "Setup", c => M(c.MotorSettings)) },
            { Category.Brake, Info("BrakeSettings", "Setup", c => M(c.BrakeSettings, c.IOSettings)) },
            { Category.Commutation, Info("CommutationSettings", "Setup", c => M(c.CommutationSettings)) },
            { Category.EnableDisable, Info("EnableDisableSettings", "Setup", c => M(c.EnableDisableSettings, c.IOSettings)) },
            { Category.SystemProtections, Info("SystemProtectionsSettings", "Setup", c => M(c.SystemProtectionSettings)) },
            { Category.Shunt, Info("ShuntSettings", "Setup", c => M(c.ShuntSettings)) },
            { Category.DigitalEncoder, Info("SensorDigitalEncoder", "Feedbacks", c => M(c.SensorsSettings)) },
            { Category.SSIAbsoluteEncoder, Info("SensorAbsoluteEncoder", "Feedbacks", c => M(c.SensorsSettings)) },
            { Category.DigitalHalls, Info("SensorDigitalHalls", "Feedbacks", c => M(c.SensorsSettings)) },
            { Category.AnalogHalls, Info("SensorAnalogHalls", "Feedbacks", c => M(c.SensorsSettings)) },
            { Category.AnalogSignal, Info("SensorAnalogSignalView", "Feedbacks", c => M(c.SensorsSettings, c.IOSettings)) },
            { Category.SinCosEncoder, Info("SensorSinCos", "Feedbacks", c => M(c.SensorsSettings)) },
            { Category.Tachometer, Info("SensorTachometer", "Feedbacks", c => M(c.SensorsSettings, c.IOSettings)) },
            { Category.Motion, Info("MotionSettings", "Motion", c => M(c.MotionSettings, c.LoopsConfigSettings)) },
            { Category.CommandSource, Info("SourcesSettings", "Motion", c => M(c.SourcesSettings)) },
            { Category.Profiler, Info("ProfilerSettings", "Motion", c => M(c.ProfilerSettings)) },
            { Category.MotionLimits, Info("MotionLimitsSettings", "Motion", c => M(c.MotionLimitsSettings)) },
            { Category.MotionThresholds, Info("ThresholdsSettings", "Motion", c => M(c.ThresholdsSettings)) },
            { Category.Homing, Info("HomingSettings", "Motion", c => M(c.HomingSettings)) },
            { Category.PositionLoop, Info("PositionLoop", "Loops", c => M(c.PositionLoopSettings)) },
            { Category.VelocityLoop, Info("VelocityLoop", "Loops", c => M(c.VelocityLoopSettings)) },
            { Category.CurrentLoop, Info("TorqueLoop", "Loops", c => M(c.CurrentLoopSettings)) },
            { Category.FrictionCompensation, Info("FrictionCompensationSettings", "Loops", c => M(c.FrictionCompensationSettings)) },
            { Category.IO, Info("IOSettings", "Interfaces", c => M(c.IOSettings)) },
            { Category.PDO, Info("PDOSettings", "Interfaces", c => M(c.PDOsSettings)) }
        };

        /// <summary>
        /// The categories the motion window restores and reviews before writing.
        /// </summary>
        private static readonly Category[] _motionCategories =
        {
            Category.Motion, Category.Profiler, Category.MotionLimits, Category.MotionThresholds,
            Category.CommandSource, Category.PositionLoop, Category.VelocityLoop, Category.CurrentLoop
        };

        #region Pages and tree
        /// <summary>
        /// The key the category's page is registered under; empty for objects of no page.
        /// </summary>
        public static String GetPageURIFromCategory(Category category)
        {
            CategoryInfo info;
            return _categories.TryGetValue(category, out info) ? info.PageKey : String.Empty;
        }

        /// <summary>
        /// The category's place under its drive node: "/&lt;group&gt;/&lt;category&gt;" (e.g.
        /// "/Motion/Profiler"), the names being the Category member names. The groups are Setup,
        /// Feedbacks, Motion, Loops and Interfaces; objects of no page are under "/Objects".
        /// </summary>
        public static String GetTreeURIFromCategory(Category category)
        {
            CategoryInfo info;
            return _categories.TryGetValue(category, out info) ? "/" + info.Group + "/" + category : "/Objects";
        }

        /// <summary>
        /// The tree path of the category's node of this drive: "Drives/&lt;drive name&gt;/&lt;group&gt;/&lt;category&gt;"
        /// (see GetTreeURIFromCategory).
        /// </summary>
        public static String GetNodeCategoryPath(Category category, MotionController motionController)
        {
            return Tree.ROOT_PATH + "/" + motionController.Name + GetTreeURIFromCategory(category);
        }

        /// <summary>
        /// The category of a drive object (its catalog Category); GenericMCObjects when it has none.
        /// </summary>
        public static Category GetCategory(MCObject obj)
        {
            Category category;
            if (obj != null && !String.IsNullOrEmpty(obj.CategoryName) && Enum.TryParse(obj.CategoryName, out category))
            {
                return category;
            }
            return Category.GenericMCObjects;
        }

        /// <summary>
        /// The category's name as shown to the user (the ResourceTexts "&lt;category&gt;CategoryText").
        /// </summary>
        public static Object GetMotionFriendlyCategoryInfo(Category category, MotionController motionController)
        {
            return GetFriendlyCategoryInfo(category, motionController, false);
        }

        /// <summary>
        /// The category's name as shown to the user, after the drive's name when bWithDriveName.
        /// </summary>
        public static Object GetFriendlyCategoryInfo(Category category, MotionController motionController, bool bWithDriveName)
        {
            String sKey = category == Category.GenericMCObjects ? "UnknownCategoryText" : category + "CategoryText";
            String sText = ResourceTexts.ResourceManager.GetString(sKey, ResourceTexts.Culture) ?? category.ToString();
            return bWithDriveName ? motionController.Name + ": " + sText : sText;
        }

        /// <summary>
        /// A one-line summary of the category's settings as edited: "object name: value" for each
        /// setting whose object belongs to the category.
        /// </summary>
        public static String GetResumeCategoryInfo(Category category, MotionController motionController)
        {
            List<String> parts = new List<String>();
            foreach (SettingsBase model in GetModels(category, motionController.ConfigHelper))
            {
                foreach (ObjectBinding binding in model.Bindings)
                {
                    MCObject obj = motionController.getObjectByIndex(binding.Index, binding.SubIndex);
                    if (obj != null && GetCategory(obj) == category)
                    {
                        parts.Add(obj.Name + ": " + GetValueText(model, binding));
                    }
                }
            }
            return String.Join(", ", parts);
        }
        #endregion

        #region Models and objects
        /// <summary>
        /// Takes the category's objects into its models: ConfigHelper from their Value,
        /// ConfigHelperSync from their SyncValue.
        /// </summary>
        public static void UpdateModelsFromDictionaryFromCategory(Category category, MotionController motionController)
        {
            motionController.ConfigHelperSync.Load(GetModels(category, motionController.ConfigHelperSync));
            motionController.ConfigHelper.Load(GetModels(category, motionController.ConfigHelper));
        }

        /// <summary>
        /// Puts the category's edited settings (ConfigHelper) into its objects' Value; the tree
        /// then shows the categories that apply to the settings as they are now.
        /// </summary>
        public static void UpdateDictionaryFromApplicationModelFromCategory(Category category, MotionController motionController)
        {
            motionController.ConfigHelper.Store(GetModels(category, motionController.ConfigHelper));
            motionController.setTreeNodesVisibility();
        }

        internal static SettingsBase[] GetModels(Category category, ConfigHelper configHelper)
        {
            CategoryInfo info;
            return _categories.TryGetValue(category, out info) ? info.Models(configHelper) : new SettingsBase[0];
        }

        /// <summary>
        /// The drive's objects of the category, entries of records included.
        /// </summary>
        internal static List<MCObject> GetObjects(Category category, MotionController motionController)
        {
            return motionController.RegisterList.SelectMany(o => new[] { o }.Concat(o.SubObjects))
                                   .Where(o => GetCategory(o) == category).ToList();
        }

        /// <summary>
        /// The categories with a page, in tree order.
        /// </summary>
        internal static IEnumerable<Category> PageCategories
        {
            get { return _categories.Keys; }
        }
        #endregion

        #region Review of the motion parameters
        /// <summary>
        /// One entry per motion category, holding the settings whose edited value differs from the
        /// drive's (ConfigHelper against ConfigHelperSync); all are active.
        /// </summary>
        public static ObservableCollection<ReviewParameterInfo> GetMotionParametersInfo(MotionController motionController)
        {
            return GetParametersInfo(motionController, _motionCategories);
        }

        /// <summary>
        /// The same review over the given categories; the modified writable objects of a category
        /// that no model binds are listed too, with their own values, as a category write writes them.
        /// </summary>
        internal static ObservableCollection<ReviewParameterInfo> GetParametersInfo(MotionController motionController, IEnumerable<Category> categories)
        {
            ObservableCollection<ReviewParameterInfo> result = new ObservableCollection<ReviewParameterInfo>();
            HashSet<MCObject> bound = new HashSet<MCObject>(PageCategories.SelectMany(c => GetModels(c, motionController.ConfigHelper))
                .SelectMany(m => m.Bindings).Select(b => motionController.getObjectByIndex(b.Index, b.SubIndex)));
            foreach (Category category in categories)
            {
                ReviewParameterInfo categoryInfo = new ReviewParameterInfo((String)GetMotionFriendlyCategoryInfo(category, motionController), category);
                foreach (SettingsBase model in GetModels(category, motionController.ConfigHelper))
                {
                    SettingsBase syncModel = motionController.ConfigHelperSync.Counterpart(model);
                    foreach (ObjectBinding binding in model.Bindings)
                    {
                        MCObject obj = motionController.getObjectByIndex(binding.Index, binding.SubIndex);
                        Int64? i64New = obj == null ? null : model.DriveValue(binding, obj);
                        if (i64New != null && i64New != syncModel.DriveValue(binding, obj))
                        {
                            categoryInfo.ParametersInfoValues.Add(new ReviewParameterInfo(obj.Name, category)
                            {
                                OldValue = GetValueText(syncModel, binding),
                                NewValue = GetValueText(model, binding),
                                Object = obj,
                                DriveValue = i64New.Value
                            });
                        }
                    }
                }
                foreach (MCObject obj in GetObjects(category, motionController).Where(o => o.AccessType != AccessTypeValue.ReadOnly && !bound.Contains(o) && IsModified(o)))
                {
                    categoryInfo.ParametersInfoValues.Add(new ReviewParameterInfo(obj.Name, category)
                    {
                        OldValue = obj.SyncValue,
                        NewValue = obj.Value,
                        Object = obj,
                        DriveValue = SettingsBase.ReadNumber(obj, obj.Value)
                    });
                }
                result.Add(categoryInfo);
            }
            return result;
        }

        private static String GetValueText(SettingsBase model, ObjectBinding binding)
        {
            Object value = model.GetType().GetProperty(binding.Property).GetValue(model, null);
            Enum enumValue = value as Enum;
            return enumValue != null ? enumValue.GetLocalizedDescription() : Convert.ToString(value);
        }
        #endregion
    }
}
