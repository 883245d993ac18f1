/*
 * Backs one named scope chart by holding its axis label, cursor, x range, zoom-bar selection,
 * channel list and busy-indicator state for binding. At construction it registers eleven of its
 * methods with a caller-supplied add-delegate command. Each is keyed by a ChartDelegates value, so
 * outside code can drive the chart through them. Zoom-bar selection changes travel the other way,
 * sent out through the call-delegate command. Channels are filtered from a shared list by chart
 * name, and the zoom, limit and state handlers branch on whether that filtered list is empty.
 * Monitoring progress is kept only as a percentage and is rebuilt into a sample count on each
 * update.
 */
using Microsoft.Practices.Prism.Commands;
using MCLocalization.Resources;
using MCManager.Models;
using MCTools.Models;
using MCTools.Models.Scope.Enums;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System.Windows;
using MCTools.Views;

namespace MCTools.ViewModels
{
    public class ChartViewModel : ViewModelBase
    {
        #region Members

        private string _sChartName;
        private string _sXAxisLabel;
        private Cursor _scopeCursor;
        /// <summary>
        /// Upper end of the x range: 10 until SetXLimits runs while the chart has channels.
        /// </summary>
        private decimal _decMaxX;
        /// <summary>
        /// Lower end of the x range: 0 until SetXLimits runs while the chart has channels.
        /// </summary>
        private decimal _decMinX;
        private ObservableCollection<IScopeChannel> _chartChannels;
        private double _selectionStart;
        private double _selectionEnd;
        /// <summary>
        /// Used only by the two selection setters, to send a changed value out with its
        /// ChartDelegates key.
        /// </summary>
        private ICommand _callDelegateCommand;

        private Visibility _busyIndicatorVisibility;
        private double _dBusyIndicatorProgressValue;
        /// <summary>
        /// Divisor of the progress percentage; 0 until SetMaxNumberOfSamples runs.
        /// </summary>
        private int _maxNumberOfSamples;
        private bool _isBusyIndicatorIndeterminate;
        private String _sEmptyContentText;

        private RadWindow _window;
        /// <summary>
        /// Used as the owner of the axis dialog; unlike the bindable properties it raises no change
        /// notification.
        /// </summary>
        public RadWindow Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }

        /// <summary>
        /// The chart's y axis, passed by reference to the edit-axis dialog.
        /// </summary>
        private LinearAxis _verticalLinearAxis;

        #endregion

        #region Properties

        public String EmptyContentText
        {
            get
            {
                return _sEmptyContentText;
            }

            set
            {
                _sEmptyContentText = value;
                OnPropertyChanged("EmptyContentText");
            }
        }

        public Visibility BusyIndicatorVisibility
        {
            get
            {
                return _busyIndicatorVisibility;
            }

            set
            {
                _busyIndicatorVisibility = value;
                this.OnPropertyChanged(() => this.BusyIndicatorVisibility);
            }
        }

        public bool BusyIndicatorIsIndeterminate
        {
            get
            {
                return _isBusyIndicatorIndeterminate;
            }

            set
            {
                _isBusyIndicatorIndeterminate = value;
                this.OnPropertyChanged(() => this.BusyIndicatorIsIndeterminate);
            }
        }

        public double BusyIndicatorProgressValue
        {
            get
            {
                return _dBusyIndicatorProgressValue;
            }

            set
            {
                _dBusyIndicatorProgressValue = value;
                this.OnPropertyChanged(() => this.BusyIndicatorProgressValue);
            }
        }

        public double SelectionStart
        {
            get
            {
                return _selectionStart;
            }

            set
            {
                // The equality check makes a repeat of the current value a no-op, so the command
                // fires only on real changes; if the command leads back to this setter with the
                // same value, the check ends the round trip there.
                if (_selectionStart != value)
                {
                    _selectionStart = value;
                    OnPropertyChanged("SelectionStart");

                    // The new start is sent through the call-delegate command under
                    // SetZoomBarSelectionStart, the same key this object registers its own
                    // SetZoomBarSelectionStart handler under.
                    DelegateParam delegateData = new DelegateParam();
                    delegateData.Type = ChartDelegates.SetZoomBarSelectionStart;
                    delegateData.Value = _selectionStart;
                    this._callDelegateCommand.Execute(delegateData);
                }
            }
        }

        public double SelectionEnd
        {
            get
            {
                return _selectionEnd;
            }

            set
            {
                // As with SelectionStart, only a changed value is stored, announced and sent out,
                // here under SetZoomBarSelectionEnd.
                if (_selectionEnd != value)
                {
                    _selectionEnd = value;
                    OnPropertyChanged("SelectionEnd");
                    DelegateParam delegateData = new DelegateParam();
                    delegateData.Type = ChartDelegates.SetZoomBarSelectionEnd;
                    delegateData.Value = _selectionEnd;
                    this._callDelegateCommand.Execute(delegateData);
                }
            }
        }

        public String ChartName
        {
            get
            {
                return _sChartName;
            }

            set
            {
                _sChartName = value;
                OnPropertyChanged("ChartName");
            }
        }

        public String XAxisLabel
        {
            get
            {
                return _sXAxisLabel;
            }

            set
            {
                _sXAxisLabel = value;
                OnPropertyChanged("XAxisLabel");
            }
        }

        public Cursor ScopeCursor
        {
            get
            {
                return _scopeCursor;
            }
            set
            {
                _scopeCursor = value;
                OnPropertyChanged("ScopeCursor");
            }
        }

        public decimal MaxX
        {
            get
            {
                return _decMaxX;
            }
            set
            {
                _decMaxX = value;
                OnPropertyChanged("MaxX");
            }
        }

        public decimal MinX
        {
            get
            {
                return _decMinX;
            }
            set
            {
                _decMinX = value;
                OnPropertyChanged("MinX");
            }
        }

        public ObservableCollection<IScopeChannel> Channels
        {
            get
            {
                return _chartChannels;
            }
            set
            {
                _chartChannels = value;
                OnPropertyChanged("Channels");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The call-delegate command is kept for the selection setters; the add-delegate command is
        /// used only here, once per handler. The selection fields stay at 0 without anything being
        /// sent, because they are not set through their setters here.
        /// </summary>
        public ChartViewModel(String sChartName, LinearAxis verticalLinearAxis, ICommand addDelegateCommand, ICommand callDelegateCommand)
        {
            this._sChartName = sChartName;
            this._verticalLinearAxis = verticalLinearAxis;
            this._callDelegateCommand = callDelegateCommand;

            _sXAxisLabel = "Time (s)";
            _scopeCursor = Cursors.Arrow;
            _decMinX = 0;
            _decMaxX = 10;
            _maxNumberOfSamples = 0;

            BusyIndicatorVisibility = Visibility.Collapsed;
            BusyIndicatorIsIndeterminate = true;
            BusyIndicatorProgressValue = 0;
            EmptyContentText = "";

            // Each registration is a fresh DelegateParam that pairs a ChartDelegates key with a
            // delegate bound to this instance.
            DelegateParam delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetXAxisLabel;
            delegateData.DelegateObject = new SetXAxisLabelDelegate(this.SetXAxisLabel);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetCursor;
            delegateData.DelegateObject = new SetCursorDelegate(this.SetCursor);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetZoomBarSelectionStart;
            delegateData.DelegateObject = new SetZoomBarSelectionStartDelegate(this.SetZoomBarSelectionStart);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetZoomBarSelectionEnd;
            delegateData.DelegateObject = new SetZoomBarSelectionEndDelegate(this.SetZoomBarSelectionEnd);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetXLimits;
            delegateData.DelegateObject = new SetXLimitsDelegate(this.SetXLimits);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.SetMaxNumberOfSamples;
            delegateData.DelegateObject = new SetMaxNumberOfSamplesDelegate(this.SetMaxNumberOfSamples);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.UpdateMonitoringProgress;
            delegateData.DelegateObject = new UpdateMonitoringProgressDelegate(this.UpdateMonitoringProgress);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.UpdateChannels;
            delegateData.DelegateObject = new UpdateChannelsDelegate(this.UpdateChannels);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.CloseScope;
            delegateData.DelegateObject = new CloseScopeDelegate(this.CloseScope);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.ScopeStateChanged;
            delegateData.DelegateObject = new ScopeStateChangedDelegate(this.ScopeStateChanged);
            addDelegateCommand.Execute(delegateData);

            delegateData = new DelegateParam();
            delegateData.Type = ChartDelegates.EditAxis;
            delegateData.DelegateObject = new EditAxisDelegate(this.EditAxis);
            addDelegateCommand.Execute(delegateData);
        }
        #endregion

        #region ChartDelegates

        internal void SetXAxisLabel(string sXAxisLabel)
        {
            this.XAxisLabel = sXAxisLabel;
        }

        internal void SetCursor(Cursor cursor)
        {
            this.ScopeCursor = cursor;
        }

        internal void SetZoomBarSelectionStart(double dSelectionStart)
        {
            // Zoom selection, like the x limits, is ignored while the chart has no channels and
            // keeps its previous value, so it only takes effect after UpdateChannels has given
            // this chart at least one channel.
            if(_chartChannels != null && _chartChannels.Count > 0)
            {
                this.SelectionStart = dSelectionStart;
            }
        }

        internal void SetZoomBarSelectionEnd(double dSelectionEnd)
        {
            if(_chartChannels != null && _chartChannels.Count > 0)
            {
                this.SelectionEnd = dSelectionEnd;
            }
        }

        /// <summary>
        /// Parameters come maximum first, then minimum. MaxX is set and announced before MinX, so a
        /// binding briefly sees a mixed pair: going from 0..10 to 20..30 it reads MinX 0 with MaxX
        /// 30 in between.
        /// </summary>
        internal void SetXLimits(decimal decMaxX, decimal decMinX)
        {
            if(_chartChannels != null && _chartChannels.Count > 0)
            {
                this.MaxX = decMaxX;
                this.MinX = decMinX;
            }
        }

        /// <summary>
        /// Resets progress to 0 % so the next UpdateMonitoringProgress counts from zero; it also
        /// sets the divisor those updates use, so it belongs before them.
        /// </summary>
        internal void SetMaxNumberOfSamples(int maxNumberOfSamples)
        {
            this._maxNumberOfSamples = maxNumberOfSamples;
            this.BusyIndicatorProgressValue = 0;
        }

        /// <summary>
        /// Counts one more received sample. The count is not stored; it is rebuilt from the
        /// percentage as progress * max / 100, incremented, and turned back into a percentage. With
        /// max 200: 0 % gives count 0, which also switches the indicator to determinate, and one
        /// sample gives 0.5 %. The next call reads 0.5 * 200 / 100 = 1 and sets 1 %.
        /// </summary>
        internal void UpdateMonitoringProgress()
        {
            double dNumReceivedSamples = _dBusyIndicatorProgressValue * _maxNumberOfSamples / 100;
            // A zero count marks the first sample after a reset, from SetMaxNumberOfSamples or the
            // FillingEntries state, which is when the indicator leaves indeterminate mode.
            if (dNumReceivedSamples == 0)
            {
                BusyIndicatorIsIndeterminate = false;
            }
            dNumReceivedSamples++;
            this.BusyIndicatorProgressValue = dNumReceivedSamples / this._maxNumberOfSamples * 100;
        }

        /// <summary>
        /// Rebuilds this chart's list from the full channel list, keeping channels whose
        /// SelectedChart equals ChartName exactly, which is case-sensitive unlike EditAxis. An
        /// existing collection is cleared and refilled rather than replaced, so anything holding it
        /// sees the change. Channels is announced once at the end instead of going through the
        /// setter.
        /// </summary>
        internal void UpdateChannels(ObservableCollection<IScopeChannel> scopeChannels)
        {
            if (this._chartChannels == null)
            {
                this._chartChannels = new ObservableCollection<IScopeChannel>();
            }
            else
            {
                this._chartChannels.Clear();
            }

            foreach (IScopeChannel scopeChannel in scopeChannels)
            {
                // Add scope channels that should be used for this specific chart
                if (scopeChannel.SelectedChart == ChartName)
                {
                    this._chartChannels.Add(scopeChannel);
                }
            }

            OnPropertyChanged("Channels");
        }

        /// <summary>
        /// Registered under CloseScope, but its empty body leaves this chart unchanged.
        /// </summary>
        internal void CloseScope()
        {
        }

        /// <summary>
        /// Maps the scope state to the busy indicator and placeholder text only while this chart
        /// has channels; without channels every state hides the indicator and shows the no-channels
        /// text. IDLE hides the indicator without touching its mode or value. FillingEntries also
        /// resets progress to 0 so UpdateMonitoringProgress counts from the start. CollectingData
        /// switches to a determinate bar. Any other state leaves everything as it was.
        /// </summary>
        internal void ScopeStateChanged(ScopeState newScopeState)
        {
            if (this.Channels != null && this.Channels.Count > 0)
            {
                switch (newScopeState)
                {
                    case ScopeState.IDLE:
                        BusyIndicatorVisibility = Visibility.Collapsed;
                        EmptyContentText = ResourceTexts.ScopeEmptyContentStoppedWithChannelsText;
                        break;
                    case ScopeState.Preparing:
                        BusyIndicatorVisibility = Visibility.Visible;
                        BusyIndicatorIsIndeterminate = true;
                        EmptyContentText = ResourceTexts.ScopeEmptyContentPreparingText;
                        break;
                    case ScopeState.WaitingForTrigger:
                        BusyIndicatorVisibility = Visibility.Visible;
                        BusyIndicatorIsIndeterminate = true;
                        EmptyContentText = ResourceTexts.ScopeEmptyContentWaitingForTriggerText;
                        break;
                    case ScopeState.FillingEntries:
                        BusyIndicatorVisibility = Visibility.Visible;
                        BusyIndicatorIsIndeterminate = true;
                        BusyIndicatorProgressValue = 0;
                        EmptyContentText = ResourceTexts.ScopeEmptyContentRecordingText;
                        break;
                    case ScopeState.CollectingData:
                        BusyIndicatorVisibility = Visibility.Visible;
                        BusyIndicatorIsIndeterminate = false;
                        EmptyContentText = ResourceTexts.ScopeEmptyContentCollectingDataText;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                BusyIndicatorVisibility = Visibility.Collapsed;
                EmptyContentText = ResourceTexts.ScopeEmptyContentStoppedWithoutChannelsText;
            }
        }

        /// <summary>
        /// Acts only when the name matches this chart's name ignoring case, so "chart1" opens the
        /// dialog for a chart named "Chart1"; other names do nothing.
        /// </summary>
        internal void EditAxis(String chartName)
        {
            if (String.Equals(this._sChartName, chartName, StringComparison.InvariantCultureIgnoreCase))
            {
                ShowAxisConfigureWindow();
            }
        }

        #endregion

        #region ConfigureAxisWindow
        /// <summary>
        /// Opens the axis editor modally over Window without maximize or minimize buttons, and
        /// returns only after it closes. Any exception while building or showing it is reported as
        /// one fixed error message.
        /// </summary>
        public void ShowAxisConfigureWindow()
        {
            try
            {
                EditAxisWindow window = new EditAxisWindow(this._verticalLinearAxis, this._sChartName);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = this.Window;

                window.HideMaximizeButton = true;
                window.HideMinimizeButton = true;

                window.ShowDialog();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Unable to open edit axis window");
            }

        }
        #endregion
    }
}
