/*
 * Defines the single monitoring trigger, on motion, whose display text comes from localized
 * resources.
 */
using MCManager.ViewModels.ViewHelpers;

namespace MCTools.Models.Scope.Enums
{
    public enum MonitoringTriggers
    {
        [LocalizableDescription("ScopeMonitoringTriggersOnMotion", typeof(MCLocalization.Resources.ResourceTexts))]
        OnMotion
    }
}
