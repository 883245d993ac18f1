/*
 * Declares callback signatures for chart and scope actions: axis label, cursor, zoom bar bounds,
 * axis limits, channel list updates, closing, scope state, axis editing, sample count and
 * monitoring progress. An enum carries the names of most of these delegates.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MCTools.Models.Scope.Enums;

namespace MCTools.Models {
    /// <summary>
    /// Members match delegate names below without the Delegate suffix. SetYLimitsDelegate and
    /// RecalcYLimitsDelegate have no member here.
    /// </summary>
    public enum ChartDelegates {
        SetXAxisLabel,
        SetCursor,
        SetZoomBarSelectionStart,
        SetZoomBarSelectionEnd,
        SetXLimits,
        UpdateChannels,
        CloseScope,
        ScopeStateChanged,
        EditAxis,
        SetMaxNumberOfSamples,
        UpdateMonitoringProgress
    }
    
    public delegate void SetXAxisLabelDelegate(string sXAxisLabel);

    public delegate void SetCursorDelegate(Cursor cursor);

    public delegate void SetZoomBarSelectionStartDelegate(double dSelectionStart);

    public delegate void SetZoomBarSelectionEndDelegate(double dSelectionEnd);

    /// <summary>
    /// The maximum comes first, then the minimum; the Y-limit signature keeps the same order.
    /// </summary>
    public delegate void SetXLimitsDelegate(decimal decMaxX, decimal decMinX);

    public delegate void SetYLimitsDelegate(decimal decMaxY, decimal decMinY);

    public delegate void RecalcYLimitsDelegate();

    public delegate void UpdateChannelsDelegate(ObservableCollection<IScopeChannel> channels);

    public delegate void CloseScopeDelegate();

    public delegate void ScopeStateChangedDelegate(ScopeState newScopeState);

    public delegate void EditAxisDelegate(string chartName);

    public delegate void SetMaxNumberOfSamplesDelegate(int maxNumberOfSamples);

    public delegate void UpdateMonitoringProgressDelegate();
}
