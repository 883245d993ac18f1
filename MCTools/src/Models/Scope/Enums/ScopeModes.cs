/*
 * Names the two scope modes, polling and monitoring, each labelled through a localized resource
 * text looked up by key.
 */
using MCManager.ViewModels.ViewHelpers;

namespace MCTools.Models.Scope.Enums
{
    public enum ScopeModes
    {
        [LocalizableDescription("ScopeModesPolling",typeof(MCLocalization.Resources.ResourceTexts))]
        Polling,
        [LocalizableDescription("ScopeModesMonitoring",typeof(MCLocalization.Resources.ResourceTexts))]
        Monitoring
    }
}
