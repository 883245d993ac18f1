/*
 * Value type pairing a chart number string with an active flag.
 */
namespace MCTools.ViewModels
{
    public struct ChartSelection
    {
        public bool IsActive { get; set; }

        public string ChartNumber { get; set; }
    }
}
