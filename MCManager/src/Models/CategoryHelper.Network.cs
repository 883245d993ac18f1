using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// Reading and writing categories through the drive.
    /// </summary>
    public static partial class CategoryHelper
    {
        /// <summary>
        /// Reads every readable object of the category, and those its models bind in other
        /// categories, from the drive, then takes them into both models. Objects the drive
        /// refuses keep their values.
        /// </summary>
        public static void ReadParametersFromCategory(Category category, MotionController motionController)
        {
            foreach (MCObject obj in GetObjects(category, motionController).Union(GetBoundObjects(category, motionController)).Where(o => o.AccessType != AccessTypeValue.WriteOnly))
            {
                motionController.readMCObjectFromNetworkConfirmed(obj);
            }
            UpdateModelsFromDictionaryFromCategory(category, motionController);
        }

        /// <summary>
        /// Reads every category from the drive and marks the tree again.
        /// </summary>
        public static void ReadParametersOfAllCategories(MotionController motionController)
        {
            foreach (Category category in PageCategories)
            {
                ReadParametersFromCategory(category, motionController);
            }
            UpdateNodeNotSyncImageVisibilityFromAllCategories(motionController);
        }

        /// <summary>
        /// Writes the category's edited settings to the drive: the models go into the objects,
        /// then the writable objects are written (only those whose value differs from the drive's
        /// when bOnlyModified), with the modified objects the category's models bind in other
        /// categories, stored to non-volatile memory when bCommit and all went well, and
        /// both models are taken again from the objects. When bShowErrors, the objects the drive
        /// refused are reported to the user under the category's info.
        /// </summary>
        public static void WriteParametersOfCategory(Category category, MotionController motionController, bool bCommit, bool bShowErrors, bool bOnlyModified, Object categoryInfo)
        {
            UpdateDictionaryFromApplicationModelFromCategory(category, motionController);
            List<MCObject> objects = GetObjects(category, motionController)
                .Where(o => o.AccessType != AccessTypeValue.ReadOnly && (!bOnlyModified || IsModified(o)))
                .Union(GetBoundObjects(category, motionController).Where(o => o.AccessType != AccessTypeValue.ReadOnly && IsModified(o))).ToList();
            Write(motionController, objects, new[] { category }, bCommit, bShowErrors, categoryInfo);
        }

        /// <summary>
        /// Writes the active settings of a review (GetMotionParametersInfo) to the drive, stored
        /// to non-volatile memory when bCommit; bShowErrors and bOnlyModified as for one category.
        /// </summary>
        public static void WriteParametersOfAllCategories(MotionController motionController, bool bCommit, bool bShowErrors, bool bOnlyModified, ObservableCollection<ReviewParameterInfo> reviewParametersInfo)
        {
            List<MCObject> objects = new List<MCObject>();
            foreach (ReviewParameterInfo parameter in reviewParametersInfo.SelectMany(c => c.ParametersInfoValues).Where(p => p.IsActive == true && p.Object != null))
            {
                SettingsBase.SetObjectNumber(parameter.Object, parameter.DriveValue);
                if (!bOnlyModified || IsModified(parameter.Object))
                {
                    objects.Add(parameter.Object);
                }
            }
            Write(motionController, objects.Distinct().ToList(), reviewParametersInfo.Select(c => c.Category).Distinct(), bCommit, bShowErrors, String.Empty);
        }

        private static IEnumerable<MCObject> GetBoundObjects(Category category, MotionController motionController)
        {
            return GetModels(category, motionController.ConfigHelper).SelectMany(m => m.Bindings)
                .Select(b => motionController.getObjectByIndex(b.Index, b.SubIndex)).Where(o => o != null);
        }

        private static bool IsModified(MCObject obj)
        {
            return String.IsNullOrEmpty(obj.SyncValue) || SettingsBase.ReadNumber(obj, obj.Value) != SettingsBase.ReadNumber(obj, obj.SyncValue);
        }

        private static void Write(MotionController motionController, List<MCObject> objects, IEnumerable<Category> categories, bool bCommit, bool bShowErrors, Object categoryInfo)
        {
            List<String> errors = new List<String>();
            foreach (MCObject obj in objects)
            {
                MCObjectIOResult result = motionController.writeMCObjectToNetworkConfirmed(obj);
                if (result.ErrorFound)
                {
                    errors.Add(obj.Name + ": " + result.ErrorInfo);
                }
            }
            if (bCommit && errors.Count == 0)
            {
                motionController.CommitParameters();
            }
            foreach (Category category in categories)
            {
                UpdateModelsFromDictionaryFromCategory(category, motionController);
            }
            if (bShowErrors && errors.Count > 0)
            {
                MCManagerClass.ShowError(categoryInfo + Environment.NewLine + String.Join(Environment.NewLine, errors));
            }
        }
    }
}
