namespace MCManager.Models
{
    public static partial class CategoryHelper
    {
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
