namespace MCSettings.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using CommonServiceLocator;

    using MCManager;
    using MCManager.Models;
    using MCManager.Models.Chart;
    using MCManager.Models.Enums;
    using MCManager.ViewModels;
    using MCManager.ViewModels.ViewHelpers;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Data;
    using ResourceNames = MCManager.ResourceNames;

    /// <summary>
    /// View model for the sources settings
    /// </summary>
    public class SourcesSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Constants

        private const int MINIMUM_MOTION_RANGE_VALUE = 1;

        private const double MINIMUM_MOTION_RANGE_CUSTOM_UNITS_VALUE = 0.01;
        #endregion

        #region Fields

        /// <summary>
        /// The region manager service
        /// </summary>
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// The motion controller associated with this control
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// The active source settings
        /// </summary>
        private SettingsSources _commandSource;

        /// <summary>
        /// The source settings as written on drive
        /// </summary>
        private SettingsSources _commandSourceSynch;

        /// <summary>
        /// The motion observable collection for analog input motion
        /// </summary>
        private RadObservableCollection<ChartPoint> _analogInputMotionChannel;

        /// <summary>
        /// The background worker for the trajectory calculation
        /// </summary>
        private BackgroundWorker _bWorkerAnalogInputMotionCalc;

        /// <summary>
        /// The motion observable collection for PWM motion
        /// </summary>
        private RadObservableCollection<ChartPoint> _pwmMotionChannel;

        /// <summary>
        /// The background worker for the PWM trajectory calculation
        /// </summary>
        private BackgroundWorker _bWorkerPWMMotionCalc;

        /// <summary>
        /// Minimum motion limit (phisical limit defined in the system settings or maximum 32 bits value)
        /// </summary>
        private int _i32MinMotionLimit;

        /// <summary>
        /// Maximum motion limit (phisical limit defined in the system settings or maximum 32 bits value)
        /// </summary>
        private int _i32MaxMotionLimit;

        /// <summary>
        /// Define if ExecuteCreateAnalogInputMotionChart command has to be executed after the background worker has completed
        /// </summary>
        private bool _mustExecuteCreateAnalogInputMotionChartCommand;

        /// <summary>
        /// Define if ExecuteCreatePWMMotionChart command has to be executed after the background worker has completed
        /// </summary>
        private bool _mustExecuteCreatePWMMotionChartCommand;

        /// <summary>
        /// The velocity deadband min analog input value
        /// </summary>
        private double dVelocityDeadbandMinAnalogInputValue;

        /// <summary>
        /// The velocity deadband max analog input value
        /// </summary>
        private double dVelocityDeadbandMaxAnalogInputValue;

        /// <summary>
        /// The velocity deadband min PWM value
        /// </summary>
        private double dVelocityDeadbandMinPWMValue;

        /// <summary>
        /// The velocity deadband max PWM value
        /// </summary>
        private double dVelocityDeadbandMaxPWMValue;

        /// <summary>
        /// Whether the analog input and the PWM motion ranges, as last read, exceed the system limits
        /// </summary>
        private bool _isAnalogInputMotionRangeExcessive;

        private bool _isPWMMotionRangeExcessive;

        #endregion

        #region Constructors

        public SourcesSettingsViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // This runs before _myMC is set, and both settings fields are still null here. Every
            // property that dereferences them is valid only after OnNavigatedTo has loaded a
            // drive.
            this.ResetLocalModelSettingsVariables();

            // commands
            this.CreateAnalogInputMotionChartCommand = new DelegateCommand<object>(this.OnCreateAnalogInputMotionChart);
            this.CreatePWMMotionChartCommand = new DelegateCommand<object>(this.OnCreatePWMMotionChart);
            this.IONavigationCommand = new DelegateCommand<object>(this.OnIONavigate);
            this.MotionSettingNavigationCommand = new DelegateCommand<object>(this.OnMotionSettingNavigate);
            this.SystemLimitsSettingNavigationCommand = new DelegateCommand<object>(this.OnSystemLimitsSettingNavigate);

            // local variables
            this._analogInputMotionChannel = new RadObservableCollection<ChartPoint>();
            this._pwmMotionChannel = new RadObservableCollection<ChartPoint>();

            this._bWorkerAnalogInputMotionCalc = new BackgroundWorker();
            this._bWorkerAnalogInputMotionCalc.DoWork += this.WorkerTrajectoryCalcDoWork;
            this._bWorkerAnalogInputMotionCalc.WorkerSupportsCancellation = true;
            this._bWorkerAnalogInputMotionCalc.RunWorkerCompleted += this.WorkerTrajectoryCalcWorkCompleted;

            this._bWorkerPWMMotionCalc = new BackgroundWorker();
            this._bWorkerPWMMotionCalc.DoWork += this.WorkerPWMTrajectoryCalcDoWork;
            this._bWorkerPWMMotionCalc.WorkerSupportsCancellation = true;
            this._bWorkerPWMMotionCalc.RunWorkerCompleted += this.WorkerPWMTrajectoryCalcWorkCompleted;

            // These start as the full int range, so nothing is clamped until GetParameters reads
            // the drive limits.
            this._i32MinMotionLimit = int.MinValue;
            this._i32MaxMotionLimit = int.MaxValue;

            // The PWM quick test selection starts at 0 to 100 percent. In dual input mode the same
            // 0..100 selection feeds the formulas in UpdatePWMQuickTest.
            this.PWMQuickTestSelectionStart = 0;
            this.PWMQuickTestSelectionEnd = 100;

            this._mustExecuteCreateAnalogInputMotionChartCommand = false;
            this._mustExecuteCreatePWMMotionChartCommand = false;
        }

        #endregion

        #region Public Properties

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        #region Images and labels

        /// <summary>
        /// Gets the image for the header of the page
        /// </summary>
        public string HeaderImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "sources_48.png", null);
            }
        }

        /// <summary>
        /// Gets the image for the information label
        /// </summary>
        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        /// <summary>
        /// Gets the image for the warning label
        /// </summary>
        public string WarningImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "warning_48.png", null);
            }
        }

        /// <summary>
        /// Gets the image for the digital input output expander
        /// </summary>
        public string IOImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null);
            }
        }

        /// <summary>
        /// Gets the image for the motion source expander
        /// </summary>
        public string MotionImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "motion_24.png", null);
            }
        }

        /// <summary>
        /// Gets the resume message for motion gear settings
        /// </summary>
        public string MotionResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.Motion, this._myMC);
            }
        }

        /// <summary>
        /// Gets the resume message for digital input output gear setting
        /// </summary>
        public string IOResume
        {
            get
            {
                return CategoryHelper.GetResumeCategoryInfo(Category.IO, this._myMC);
            }
        }

        /// <summary>
        /// Gets the image for the system limits navigation link
        /// </summary>
        public string SystemLimitsImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "motion_limits_24.png", null);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the command source used by the drive
        /// </summary>
        public CommandSources CommandSource
        {
            get
            {
                return this._commandSource.CommandSource;
            }

            set
            {
                this._commandSource.CommandSource = value;
                this.OnPropertyChanged("CommandSource");
                this.OnPropertyChanged("CommandSourceColor");
                this.UpdateCommandSourcesVisibility();
            }
        }

        /// <summary>
        /// Gets the supported command source by this drive
        /// </summary>
        public IEnumerable<CommandSources> SupportedCommandSourcesGet()
        {
            // This yields nothing when the drive reports no supported values.
            if (this._commandSource.CommandSourceValues != null)
            {
                foreach (var item in this._commandSource.CommandSourceValues)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gets the color for the command source setting
        /// </summary>
        public Brush CommandSourceColor
        {
            get
            {
                // update property by color
                if (this._commandSource.CommandSource != this._commandSourceSynch.CommandSource)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        #region Analog Input motion variables

        /// <summary>
        /// Gets or sets the analog input source type used by the drive
        /// </summary>
        public string AnalogInputUsed
        {
            get
            {
                return this._commandSource.AnalogInputUsed;
            }

            set
            {
                this._commandSource.AnalogInputUsed = value;

                // The quick test selection is reset to the full range of the new input before
                // notifying, so the values raised below are already the new ones.
                this.AnalogInputQuickTestSelectionStart = this.MinRealAnalogInputRange;
                this.AnalogInputQuickTestSelectionEnd = this.MaxRealAnalogInputRange;

                this.OnPropertyChanged("AnalogInputUsed");
                this.OnPropertyChanged("AnalogInputVoltageRange");
                this.OnPropertyChanged("AnalogInputUsedColor");
                this.OnPropertyChanged("AnalogInputUnits");
                this.OnPropertyChanged("MaxRealAnalogInputRange");
                this.OnPropertyChanged("MinRealAnalogInputRange");
                this.OnPropertyChanged("AnalogInputQuickTestSelectionStart");
                this.OnPropertyChanged("AnalogInputQuickTestSelectionEnd");
                this.OnPropertyChanged("QuickTestMediumValue");
                this.UpdateAnalogInputQuickTest();
                // The chart is redrawn for every change that affects the mapping. The busy-flag
                // logic in OnCreateAnalogInputMotionChart absorbs bursts of edits.
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the analog input voltage range used by the drive
        /// </summary>
        public string AnalogInputVoltageRange
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.GetAnalogInputRange(this.AnalogInputUsed);
            }
        }

        /// <summary>
        /// Gets the analog input units used by the drive
        /// </summary>
        public string AnalogInputUnits
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.GetAnalogInputUnits(this.AnalogInputUsed);
            }
        }

        /// <summary>
        /// Gets the maximum real analog input range
        /// </summary>
        public int MaxRealAnalogInputRange
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.GetAnalogInputMaxValue(this.AnalogInputUsed);
            }
        }

        /// <summary>
        /// Gets the minimum real analog input range
        /// </summary>
        public int MinRealAnalogInputRange
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.GetAnalogInputMinValue(this.AnalogInputUsed);
            }
        }

        /// <summary>
        /// Gets the analog input source type values of this drive
        /// </summary>
        public ObservableCollection<string> AnalogInputUsedValues
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.AnalogInputNameValues;
            }
        }

        /// <summary>
        /// Gets the analog input color
        /// </summary>
        public Brush AnalogInputUsedColor
        {
            get
            {
                // update property by color
                if (this._commandSource.AnalogInputUsed != this._commandSourceSynch.AnalogInputUsed)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the analog input offset used by the drive
        /// </summary>
        public string AnalogInputOffset
        {
            get
            {
                return this._commandSource.AnalogInputOffset;
            }

            set
            {
                this._commandSource.AnalogInputOffset = value;
                this.OnPropertyChanged("AnalogInputOffset");
                this.OnPropertyChanged("AnalogInputOffsetColor");
            }
        }

        /// <summary>
        /// Gets the analog input offset color
        /// </summary>
        public Brush AnalogInputOffsetColor
        {
            get
            {
                // update property by color
                if (this._commandSource.AnalogInputOffset != this._commandSourceSynch.AnalogInputOffset)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the analog input motion range used by the drive.
        /// </summary>
        public double AnalogInputMotionRange
        {
            get
            {
                // Values are shown in user units with two decimals and never below MinMotionRange,
                // so a stored zero or negative range displays as the minimum.
                return Math.Max(this.MinMotionRange, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.AnalogInputMotionRange, this.MotionRangeUnits), 2));
            }

            set
            {
                // The converted value is capped at int.MaxValue before the cast, so very large
                // user inputs saturate instead of wrapping. Values below int.MinValue are not
                // capped.
                this._commandSource.AnalogInputMotionRange = (int)Math.Min(int.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("AnalogInputMotionRange");
                this.OnPropertyChanged("AnalogInputMotionRangeColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the analog input motion range used by the drive is reverse
        /// </summary>
        public bool IsAnalogInputMotionRangeReverse
        {
            get
            {
                return this._commandSource.IsAnalogInputMotionRangeReverse;
            }

            set
            {
                this._commandSource.IsAnalogInputMotionRangeReverse = value;
                this.OnPropertyChanged("IsAnalogInputMotionRangeReverse");
                this.OnPropertyChanged("IsAnalogInputMotionRangeReverseColor");
                this.OnPropertyChanged("AnalogInputMotionRange");
                this.OnPropertyChanged("AnalogInputMotionRangeColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the analog input max motion range color
        /// </summary>
        public Brush AnalogInputMotionRangeColor
        {
            get
            {
                // update property by color
                if (this._commandSource.AnalogInputMotionRange != this._commandSourceSynch.AnalogInputMotionRange)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the analog input is reverse color
        /// </summary>
        public Brush IsAnalogInputMotionRangeReverseColor
        {
            get
            {
                // update property by color
                if (this._commandSource.IsAnalogInputMotionRangeReverse != this._commandSourceSynch.IsAnalogInputMotionRangeReverse)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the motion range units
        /// </summary>
        public string MotionRangeUnits
        {
            get
            {
                return SettingsMotion.GetMotionUnits(this._myMC);
            }
        }

        /// <summary>
        /// Gets or sets the velocity deadband percent used by the drive
        /// </summary>
        public byte VelocityDeadbandPercentage
        {
            get
            {
                return this._commandSource.VelocityDeadbandPercentage;
            }

            set
            {
                this._commandSource.VelocityDeadbandPercentage = value;
                this.OnPropertyChanged("VelocityDeadbandPercentage");
                this.OnPropertyChanged("VelocityDeadbandPercentageColor");
            }
        }

        /// <summary>
        /// Gets the velocity deadband percent used by the drive
        /// </summary>
        public Brush VelocityDeadbandPercentageColor
        {
            get
            {
                // update property by color
                if (this._commandSource.VelocityDeadbandPercentage != this._commandSourceSynch.VelocityDeadbandPercentage)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the velocity deadband used by the drive
        /// </summary>
        public double VelocityDeadband
        {
            get
            {
                // The deadband is shown rounded to two decimals and never below zero.
                return Math.Max(0, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.VelocityDeadband, this.MotionRangeUnits), 2));
            }

            set
            {
                // The upper end is capped at uint.MaxValue. A negative converted value is not
                // clamped before the cast to uint.
                this._commandSource.VelocityDeadband = (uint)Math.Min(uint.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("VelocityDeadband");
                this.OnPropertyChanged("VelocityDeadbandColor");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the velocity deadband color
        /// </summary>
        public Brush VelocityDeadbandColor
        {
            get
            {
                // update property by color
                if (this._commandSource.VelocityDeadband != this._commandSourceSynch.VelocityDeadband)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the velocity deadband max used by the drive
        /// </summary>
        public double MaxVelocityDeadband
        {
            get
            {
                if (this.IsAnalogInputMotionRangeReverse)
                {
                    // The largest useful deadband is the larger magnitude of the two line ends,
                    // the offset and offset ± range. For example, offset -30 and range 100 give
                    // max(30, 70) = 70.
                    return Math.Max(0, Math.Max(Math.Abs(this.AnalogInputMotionOffset), this.AnalogInputMotionRange - this.AnalogInputMotionOffset));
                }
                else
                {
                    return Math.Max(0, Math.Max(Math.Abs(this.AnalogInputMotionOffset), this.AnalogInputMotionRange + this.AnalogInputMotionOffset));
                }
            }
        }

        /// <summary>
        /// Gets minimum analog input value where velocity deadband can be applied.
        /// </summary>
        public double VelocityDeadbandMinAnalogInputValue
        {
            get
            {
                return this.dVelocityDeadbandMinAnalogInputValue;
            }
        }

        /// <summary>
        /// Gets maximum analog input value where velocity deadband can be applied.
        /// </summary>
        public double VelocityDeadbandMaxAnalogInputValue
        {
            get
            {
                return this.dVelocityDeadbandMaxAnalogInputValue;
            }
        }

        /// <summary>
        /// Gets or sets the analog input motion offset.
        /// </summary>
        public double AnalogInputMotionOffset
        {
            get
            {
                // The getter is floored at the user value of int.MinValue so that it matches the
                // native storage range.
                return Math.Max(this.MinMotionOffset, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.AnalogInputMotionOffset, this.MotionRangeUnits), 2));
            }

            set
            {
                this._commandSource.AnalogInputMotionOffset = (int)Math.Min(int.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("AnalogInputMotionOffset");
                this.OnPropertyChanged("AnalogInputMotionOffsetColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the analog input motion offset color
        /// </summary>
        public Brush AnalogInputMotionOffsetColor
        {
            get
            {
                // update property by color
                if (this._commandSource.AnalogInputMotionOffset != this._commandSourceSynch.AnalogInputMotionOffset)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the max motion limit
        /// </summary>
        public double MaxMotionOffset
        {
            get
            {
                return Math.Round(this._myMC.UnitsConverter.NativeToUser(int.MaxValue, this.MotionRangeUnits), 2);
            }
        }

        /// <summary>
        /// Gets the min motion limit
        /// </summary>
        public double MinMotionOffset
        {
            get
            {
                return Math.Round(this._myMC.UnitsConverter.NativeToUser(int.MinValue, this.MotionRangeUnits), 2);
            }
        }

        /// <summary>
        /// Gets the new analog input configuration visibility.
        /// </summary>
        public Visibility NewAnalogInputConfigurationVisibility
        {
            get
            {
                // check version compatibility
                if (!this._myMC.ConfigHelper.SourcesSettings.IsNewAnalogInputConfigurationAvailable)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets VelocityDeadband visibility
        /// </summary>
        public Visibility VelocityDeadbandVisibility
        {
            get
            {
                // check operation mode
                if (!SettingsMotion.IsVelocityOperationMode(this._myMC.ConfigHelper.MotionSettings.OperationMode))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the max motion limit
        /// </summary>
        public double MaxMotionRange
        {
            get
            {
                return Math.Round(this._myMC.UnitsConverter.NativeToUser(int.MaxValue, this.MotionRangeUnits), 2);
            }
        }

        /// <summary>
        /// Gets the min motion limit
        /// </summary>
        public double MinMotionRange
        {
            get
            {
                // This is the smallest allowed range: one native unit converted to user units, but
                // never below 0.01. For example, if one native unit is 0.001 in user units, the
                // minimum becomes 0.01.
                return Math.Max(SourcesSettingsViewModel.MINIMUM_MOTION_RANGE_CUSTOM_UNITS_VALUE, Math.Round(this._myMC.UnitsConverter.NativeToUser(SourcesSettingsViewModel.MINIMUM_MOTION_RANGE_VALUE, this.MotionRangeUnits), 2));
            }
        }

        /// <summary>
        /// Gets the text for the current motion mode
        /// </summary>
        public string CurrentMotionMode
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(this._myMC.ConfigHelper.MotionSettings.OperationMode);
            }
        }

        /// <summary>
        /// Gets the color for the current motion mode
        /// </summary>
        public Brush CurrentMotionModeColor
        {
            get
            {
                if (this._myMC.ConfigHelper.MotionSettings.OperationMode != this._myMC.ConfigHelperSync.MotionSettings.OperationMode)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the analog input motion channels
        /// </summary>
        public RadObservableCollection<ChartPoint> AnalogInputMotionChannel
        {
            get
            {
                return this._analogInputMotionChannel;
            }
            
            set
            {
                this._analogInputMotionChannel = value;
                this.OnPropertyChanged("AnalogInputMotionChannel");
            }
        }

        /// <summary>
        /// Gets the background color of the legend.
        /// </summary>
        public Brush LegendBackground
        {
            get
            {
                // A new brush with 70 % opacity over the configured overlay color is created on
                // every read.
                SolidColorBrush brush = new SolidColorBrush();
                brush.Opacity = 0.7;
                brush.Color = (Color)ConfigParametersManager.Instance.GetValue("chart_overlay_background_color");

                return brush;
            }
        }

        /// <summary>
        /// Gets the max position system limit
        /// </summary>
        public double MotionMaxSystemLimit
        {
            get
            {
                return Math.Round(this._myMC.UnitsConverter.NativeToUser(this._i32MaxMotionLimit, this.MotionRangeUnits), 2);
            }
        }

        /// <summary>
        /// Gets the min position system limit
        /// </summary>
        public double MotionMinSystemLimit
        {
            get
            {
                return Math.Round(this._myMC.UnitsConverter.NativeToUser(this._i32MinMotionLimit, this.MotionRangeUnits), 2);
            }
        }

        /// <summary>
        /// Gets the chart horizontal axis title
        /// </summary>
        public string AnalogInputChartHorizontalAxisTitle
        {
            get
            {
                return "Analog Input Value (" + this.AnalogInputUnits + ")";
            }
        }

        /// <summary>
        /// Gets the chart vertical axis title
        /// </summary>
        public string ChartVerticalAxisTitle
        {
            get
            {
                return "Motion Value (" + this.MotionRangeUnits + ")";
            }
        }

        /// <summary>
        /// Gets or sets the selection start value on quick test slider
        /// </summary>
        public double AnalogInputQuickTestSelectionStart { get; set; }

        /// <summary>
        /// Gets or sets the selection end value on quick test slider
        /// </summary>
        public double AnalogInputQuickTestSelectionEnd { get; set; }

        /// <summary>
        /// Gets the analog input medium value between QuickTestSelectionStart and QuickTestSelectionEnd on quick test slider
        /// </summary>
        public double QuickTestMediumValue
        {
            get
            {
                // The midpoint of the quick test selection is rounded to one decimal. For example,
                // -10 and 5 give -2.5.
                return Math.Round((this.AnalogInputQuickTestSelectionStart + this.AnalogInputQuickTestSelectionEnd) / 2, 1);
            }
        }

        /// <summary>
        /// Gets the PWM medium value between QuickTestSelectionStart and QuickTestSelectionEnd on quick test slider
        /// </summary>
        public double QuickTestPWMMediumValue
        {
            get
            {
                return Math.Round((this.PWMQuickTestSelectionStart + this.PWMQuickTestSelectionEnd) / 2, 1);
            }
        }

        /// <summary>
        /// Gets or sets the quick test maximum selection motion value in motion units on quick test slider
        /// </summary>
        public double QuickTestMaximumMotionValue { get; set; }

        /// <summary>
        /// Gets or sets the quick test minimum selection motion value in motion units on quick test slider
        /// </summary>
        public double QuickTestMinimumMotionValue { get; set; }

        /// <summary>
        /// Gets or sets the quick test medium selection motion value in motion units on quick test slider
        /// </summary>
        public double QuickTestMediumMotionValue { get; set; }

        /// <summary>
        /// Gets the motion limit warning image hiuse visibility
        /// </summary>
        public Visibility AnalogInputMotionRangeWarningImageVisibility
        {
            get
            {
                Visibility result = Visibility.Collapsed;

                // Reading this getter changes the warning list: it removes the warning first,
                // unless the PWM range, which shares it, still exceeds its limit, and adds it back
                // if the range exceeds the limit.
                if (!this._isPWMMotionRangeExcessive)
                {
                    this._myMC.ConfigHelper.RemoveWarning(MessageContent.ExcessiveReferenceLimited);
                }

                this._isAnalogInputMotionRangeExcessive = false;

                if (this.NewAnalogInputConfigurationVisibility == Visibility.Collapsed)
                {
                    return result;
                }

                // check reference
                if (IsAnalogInputMotionRangeReverse)
                {
                    // The ends are offset - range in reverse mode and offset + range otherwise,
                    // compared with the system limits in user units. For example, offset 50, range
                    // 100 and max limit 120 give 150 > 120, so the warning is shown.
                    if (this.AnalogInputMotionOffset - (long)this.AnalogInputMotionRange < this.MotionMinSystemLimit)
                    {
                        result = Visibility.Visible;
                        this._myMC.ConfigHelper.AddWarning(MessageContent.ExcessiveReferenceLimited, Category.CommandSource);
                    }
                }
                else
                {
                    if (this.AnalogInputMotionOffset + (long)this.AnalogInputMotionRange > this.MotionMaxSystemLimit)
                    {
                        result = Visibility.Visible;
                        this._myMC.ConfigHelper.AddWarning(MessageContent.ExcessiveReferenceLimited, Category.CommandSource);
                    }
                }

                this._isAnalogInputMotionRangeExcessive = result == Visibility.Visible;
                return result;
            }
        }

        /// <summary>
        /// Gets the warning message
        /// </summary>
        public string MotionLimitedWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.ExcessiveReferenceLimited);
            }
        }

        /// <summary>
        /// Gets the warning image code
        /// </summary>
        public string MotionLimitedWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.ExcessiveReferenceLimited);
            }
        }

        /// <summary>
        /// Gets PWM motion range warning image hiuse visibility
        /// </summary>
        public Visibility PWMMotionRangeWarningImageVisibility
        {
            get
            {
                Visibility result = Visibility.Collapsed;

                // This getter shares the ExcessiveReferenceLimited warning with the analog getter,
                // so it leaves a warning that the analog check still needs.
                if (!this._isAnalogInputMotionRangeExcessive)
                {
                    this._myMC.ConfigHelper.RemoveWarning(MessageContent.ExcessiveReferenceLimited);
                }

                this._isPWMMotionRangeExcessive = false;

                if (this.NewPWMConfigurationVisibility == Visibility.Collapsed)
                {
                    return result;
                }

                // check reference
                if (this.IsPWMMotionRangeReverse)
                {
                    // The check uses the single input formula with the offset. In dual input mode
                    // the offset is hidden but still included here.
                    if (this.PWMMotionOffset - this.PWMMotionRange < this.MotionMinSystemLimit)
                    {
                        result = Visibility.Visible;
                        this._myMC.ConfigHelper.AddWarning(MessageContent.ExcessiveReferenceLimited, Category.CommandSource);
                    }
                }
                else
                {
                    if (this.PWMMotionOffset + this.PWMMotionRange > this.MotionMaxSystemLimit)
                    {
                        result = Visibility.Visible;
                        this._myMC.ConfigHelper.AddWarning(MessageContent.ExcessiveReferenceLimited, Category.CommandSource);
                    }
                }

                this._isPWMMotionRangeExcessive = result == Visibility.Visible;
                return result;
            }
        }

        /// <summary>
        /// Gets the minimum horizontal axis (PWM)
        /// </summary>
        public double MinimumHorizontalLinearAxisPWM
        {
            get
            {
                // Single input covers 0..100 on the axis with steps of 10. Dual input covers
                // -100..100 with steps of 20.
                return this.PwmMode == "Single Input" ? 0 : -100;
            }
        }

        /// <summary>
        /// Gets the major step horizontal axis (PWM)
        /// </summary>
        public double MajorStepHorizontalLinearAxisPWM
        {
            get
            {
                return this.PwmMode == "Single Input" ? 10 : 20;
            }
        }

        /// <summary>
        /// Gets or sets the input gear used by the drive
        /// </summary>
        public string InputGear
        {
            get
            {
                return this._commandSource.InputGear;
            }

            set
            {
                this._commandSource.InputGear = value;
                this.OnPropertyChanged("InputGear");
                this.OnPropertyChanged("InputGearColor");
            }
        }

        /// <summary>
        /// Gets the input gear used by the drive
        /// </summary>
        public Brush InputGearColor
        {
            get
            {
                // update property by color
                if (this._commandSource.InputGear != this._commandSourceSynch.InputGear)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the output gear used by the drive
        /// </summary>
        public string OutputGear
        {
            get
            {
                return this._commandSource.OutputGear;
            }

            set
            {
                this._commandSource.OutputGear = value;
                this.OnPropertyChanged("OutputGear");
                this.OnPropertyChanged("OutputGearColor");
            }
        }

        /// <summary>
        /// Gets the output gear used by the drive
        /// </summary>
        public Brush OutputGearColor
        {
            get
            {
                // update property by color
                if (this._commandSource.OutputGear != this._commandSourceSynch.OutputGear)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets operation mode warning visibility
        /// </summary>
        public Visibility OperationModeWarningVisibility
        {
            get
            {
                // check warning message
                var checkMessage = this._myMC.ConfigHelper.Warnings.Where(
                    message =>
                        message.MessageContent == MessageContent.VELControlWithCommandSource ||
                        message.MessageContent == MessageContent.INVControlWithCommandSource ||
                        message.MessageContent == MessageContent.TACControlWithCommandSource ||
                        message.MessageContent == MessageContent.PWMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ANAControlWithCommandSource ||
                        message.MessageContent == MessageContent.DownloadControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMVarControlWithCommandSource);

                // define message
                if (checkMessage.Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the warning's layout space reserved when
                    // there is no warning.
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Gets the warning message
        /// </summary>
        public string OperationModeWarningMessage
        {
            get
            {
                // check warning message
                var checkMessage = this._myMC.ConfigHelper.Warnings.Where(
                    message =>
                        message.MessageContent == MessageContent.VELControlWithCommandSource ||
                        message.MessageContent == MessageContent.INVControlWithCommandSource ||
                        message.MessageContent == MessageContent.TACControlWithCommandSource ||
                        message.MessageContent == MessageContent.PWMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ANAControlWithCommandSource ||
                        message.MessageContent == MessageContent.DownloadControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMVarControlWithCommandSource);

                // define message
                if (checkMessage.Count() > 0)
                {
                    // When several matching warnings exist, the first one in the list is shown.
                    return EnumExtender.GetLocalizedDescription(checkMessage.ElementAt(0).MessageContent);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the warning message severity
        /// </summary>
        public string OperationModeWarningImage
        {
            get
            {
                // check warning message
                var checkMessage = this._myMC.ConfigHelper.Warnings.Where(
                    message =>
                        message.MessageContent == MessageContent.VELControlWithCommandSource ||
                        message.MessageContent == MessageContent.INVControlWithCommandSource ||
                        message.MessageContent == MessageContent.TACControlWithCommandSource ||
                        message.MessageContent == MessageContent.PWMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ANAControlWithCommandSource ||
                        message.MessageContent == MessageContent.DownloadControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMControlWithCommandSource ||
                        message.MessageContent == MessageContent.ECAMVarControlWithCommandSource);

                // define message
                if (checkMessage.Count() > 0)
                {
                    return DriveConfigurationMessage.GetSeverityImageFromMessageContent(checkMessage.ElementAt(0).MessageContent);
                }
                else
                {
                    // With no warning present, the severity image of VELControlWithCommandSource
                    // is returned, so the image binding always gets a value.
                    return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.VELControlWithCommandSource);
                }
            }
        }

        #region Step and Direction

        /// <summary>
        /// Gets or sets the the amount of motor commanded movement from each step input pulse
        /// </summary>
        public double StepValue
        {
            get
            {
                return this._myMC.UnitsConverter.GetPositionUserValue(this._commandSource.StepValue);
            }

            set
            {
                // This setter raises no property change, so the bound value and StepValueColor
                // refresh only on the next full update.
                this._commandSource.StepValue = this._myMC.UnitsConverter.GetPositionDriveValue(value);
            }
        }

        /// <summary>
        /// Gets the color for the step and direction parameter
        /// </summary>
        public Brush StepValueColor
        {
            get
            {
                // update property by color
                if (this._commandSource.StepValue != this._commandSourceSynch.StepValue)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        #region PWM

        /// <summary>
        /// Gets or sets PWM mode
        /// </summary>
        public string PwmMode
        {
            get
            {
                return this._commandSource.PwmMode;
            }

            set
            {
                this._commandSource.PwmMode = value;
                this.OnPropertyChanged("PwmMode");
                this.OnPropertyChanged("PwmModeColor");
                this.OnPropertyChanged("PWMDualInputQuickTestVisibility");
                this.OnPropertyChanged("PWMMotionOffsetVisibility");
                this.OnPropertyChanged("MinimumHorizontalLinearAxisPWM");
                this.OnPropertyChanged("MajorStepHorizontalLinearAxisPWM");

                // PWM mode changes the axis span, so the quick test values and the chart are
                // rebuilt together.
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets all PWM mode
        /// </summary>
        public ObservableCollection<string> PwmModeValues
        {
            get
            {
                return this._commandSource.PwmModeValues;
            }

            set
            {
                this._commandSource.PwmModeValues = value;
                this.OnPropertyChanged("PwmModeValues");
            }
        }

        /// <summary>
        /// Gets the PWM mode color
        /// </summary>
        public Brush PwmModeColor
        {
            get
            {
                // update property by color
                if (this._commandSource.PwmMode != this._commandSourceSynch.PwmMode)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the PWM dual input quick test visibility
        /// </summary>
        public Visibility PWMDualInputQuickTestVisibility
        {
            get
            {
                if (this.PwmMode == "Dual Input")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets the new PWM configuration visibility
        /// </summary>
        public Visibility NewPWMConfigurationVisibility
        {
            get
            {
                // check version compatibility
                if (!this._myMC.ConfigHelper.SourcesSettings.IsNewPWMConfigurationAvailable)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the motion settings are integer or not
        /// </summary>
        public bool AreMotionSettingsIntegerValues
        {
            get
            {
                // same value used by the save button
                if (this.MotionRangeUnits == string.Empty ||
                    this.MotionRangeUnits == "c" ||
                    this.MotionRangeUnits == "c/s" ||
                    this.MotionRangeUnits.Contains("cont force") ||
                    this.MotionRangeUnits.Contains("rated torque"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PWM motion range used by the drive
        /// </summary>
        public double PWMMotionRange
        {
            get
            {
                return Math.Max(this.MinMotionRange, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.PWMMotionRange, this.MotionRangeUnits), 2));
            }

            set
            {
                this._commandSource.PWMMotionRange = (int)Math.Min(int.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("PWMMotionRange");
                this.OnPropertyChanged("PWMMotionRangeColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the PWM motion range used by the drive is reverse
        /// </summary>
        public bool IsPWMMotionRangeReverse
        {
            get
            {
                return this._commandSource.IsPWMMotionRangeReverse;
            }

            set
            {
                this._commandSource.IsPWMMotionRangeReverse = value;
                this.OnPropertyChanged("IsPWMMotionRangeReverse");
                this.OnPropertyChanged("IsPWMMotionRangeReverseColor");
                this.OnPropertyChanged("PWMMotionRange");
                this.OnPropertyChanged("PWMMotionRangeColor");
                this.OnPropertyChanged("MaxPWMVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the PWM max motion range color
        /// </summary>
        public Brush PWMMotionRangeColor
        {
            get
            {
                // update property by color
                if (this._commandSource.PWMMotionRange != this._commandSourceSynch.PWMMotionRange)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the PWM is reverse color
        /// </summary>
        public Brush IsPWMMotionRangeReverseColor
        {
            get
            {
                // update property by color
                if (this._commandSource.IsPWMMotionRangeReverse != this._commandSourceSynch.IsPWMMotionRangeReverse)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets minimum PWM value where velocity deadband can be applied.
        /// </summary>
        public double VelocityDeadbandMinPWMValue
        {
            get
            {
                return this.dVelocityDeadbandMinPWMValue;
            }
        }

        /// <summary>
        /// Gets maximum PWM value where velocity deadband can be applied.
        /// </summary>
        public double VelocityDeadbandMaxPWMValue
        {
            get
            {
                return this.dVelocityDeadbandMaxPWMValue;
            }
        }

        /// <summary>
        /// Gets or sets the PWM motion offset used by the drive.
        /// </summary>
        public double PWMMotionOffset
        {
            get
            {
                return Math.Max(this.MinMotionOffset, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.PWMMotionOffset, this.MotionRangeUnits), 2));
            }

            set
            {
                this._commandSource.PWMMotionOffset = (int)Math.Min(int.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("PWMMotionOffset");
                this.OnPropertyChanged("PWMMotionOffsetColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the PWM motion offset color
        /// </summary>
        public Brush PWMMotionOffsetColor
        {
            get
            {
                // update property by color
                if (this._commandSource.PWMMotionOffset != this._commandSourceSynch.PWMMotionOffset)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the PWM motion offset visibility
        /// </summary>
        public Visibility PWMMotionOffsetVisibility
        {
            get
            {
                if (this.PwmMode == "Single Input")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the velocity deadband used by the drive
        /// </summary>
        public double PWMVelocityDeadband
        {
            get
            {
                return Math.Max(0, Math.Round(this._myMC.UnitsConverter.NativeToUser(this._commandSource.PWMVelocityDeadband, this.MotionRangeUnits), 2));
            }

            set
            {
                this._commandSource.PWMVelocityDeadband = (uint)Math.Min(uint.MaxValue, Math.Round(this._myMC.UnitsConverter.UserToNative(value, this.MotionRangeUnits), 0));
                this.OnPropertyChanged("PWMVelocityDeadband");
                this.OnPropertyChanged("PWMVelocityDeadbandColor");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Gets the velocity deadband color
        /// </summary>
        public Brush PWMVelocityDeadbandColor
        {
            get
            {
                // update property by color
                if (this._commandSource.PWMVelocityDeadband != this._commandSourceSynch.PWMVelocityDeadband)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the velocity deadband max used by the drive
        /// </summary>
        public double MaxPWMVelocityDeadband
        {
            get
            {
                if (this.IsPWMMotionRangeReverse)
                {
                    // Unlike the analog version, this considers only the range end and not the
                    // offset alone.
                    return Math.Max(0, this.PWMMotionRange - this.PWMMotionOffset);
                }
                else
                {
                    return Math.Max(0, this.PWMMotionRange + this.PWMMotionOffset);
                }
            }
        }

        /// <summary>
        /// Gets or sets the quick test maximum selection motion value in motion units on quick test slider for PWM
        /// </summary>
        public double QuickTestPWMMaximumMotionValue { get; set; }

        /// <summary>
        /// Gets or sets the quick test minimum selection motion value in motion units on quick test slider for PWM
        /// </summary>
        public double QuickTestPWMMinimumMotionValue { get; set; }

        /// <summary>
        /// Gets or sets the quick test medium selection motion value in motion units on quick test slider for PWM
        /// </summary>
        public double QuickTestPWMMediumMotionValue { get; set; }

        /// <summary>
        /// Gets or sets the selection start value on quick test slider for PWM
        /// </summary>
        public double PWMQuickTestSelectionStart { get; set; }

        /// <summary>
        /// Gets or sets the selection end value on quick test slider for PWM
        /// </summary>
        public double PWMQuickTestSelectionEnd { get; set; }

        /// <summary>
        /// Gets or sets the PWM motion channels
        /// </summary>
        public RadObservableCollection<ChartPoint> PWMMotionChannel
        {
            get
            {
                return this._pwmMotionChannel;
            }

            set
            {
                this._pwmMotionChannel = value;
                this.OnPropertyChanged("PWMMotionChannel");
            }
        }

        #endregion

        #region Internal Signal Generator

        /// <summary>
        /// Gets or sets the internal generator function type used by the drive
        /// </summary>
        public InternalGeneratorFunctionType ISignalFunctionType
        {
            get
            {
                return this._commandSource.ISignalFunctionType;
            }

            set
            {
                this._commandSource.ISignalFunctionType = value;
                this.OnPropertyChanged("ISignalFunctionType");
                this.OnPropertyChanged("ISignalFunctionTypeColor");
            }
        }

        /// <summary>
        /// Gets all internal generator function type values
        /// </summary>
        public ObservableCollection<InternalGeneratorFunctionType> ISignalFunctionTypeValues
        {
            get
            {
                return this._commandSource.ISignalFunctionTypeValues;
            }
        }

        /// <summary>
        /// Gets the internal generator function type color
        /// </summary>
        public Brush ISignalFunctionTypeColor
        {
            get
            {
                // update property by color
                if (this._commandSource.ISignalFunctionType != this._commandSourceSynch.ISignalFunctionType)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the internal generator amplitude
        /// </summary>
        public double ISignalAmplitude
        {
            get
            {
                return this._myMC.UnitsConverter.GetPositionUserValue(this._commandSource.ISignalAmplitude);
            }

            set
            {
                this._commandSource.ISignalAmplitude = this._myMC.UnitsConverter.GetPositionDriveValue(value);
                this.OnPropertyChanged("ISignalAmplitude");
                this.OnPropertyChanged("ISignalAmplitudeColor");
            }
        }

        /// <summary>
        /// Gets the internal generator amplitude color
        /// </summary>
        public Brush ISignalAmplitudeColor
        {
            get
            {
                // update property by color
                if (this._commandSource.ISignalAmplitude != this._commandSourceSynch.ISignalAmplitude)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the internal generator frequency
        /// </summary>
        public byte ISignalFrequency
        {
            get
            {
                return this._commandSource.ISignalFrequency;
            }

            set
            {
                this._commandSource.ISignalFrequency = value;
                this.OnPropertyChanged("ISignalFrequency");
                this.OnPropertyChanged("ISignalFrequencyColor");
            }
        }

        /// <summary>
        /// Gets the internal generator frequency color
        /// </summary>
        public Brush ISignalFrequencyColor
        {
            get
            {
                // update property by color
                if (this._commandSource.ISignalFrequency != this._commandSourceSynch.ISignalFrequency)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets or sets the internal generator digital output signaling used by the drive
        /// </summary>
        public string ISignalDigOutSignaling
        {
            get
            {
                return this._commandSource.ISignalDigOutSignaling;
            }

            set
            {
                this._commandSource.ISignalDigOutSignaling = value;
                this.OnPropertyChanged("ISignalDigOutSignaling");
                this.OnPropertyChanged("ISignalDigOutSignalingColor");
            }
        }

        /// <summary>
        /// Gets the internal generator digital output signaling values of this drive
        /// </summary>
        public ObservableCollection<string> ISignalDigOutSignalingValues
        {
            get
            {
                return this._myMC.ConfigHelper.IOSettings.DigitalOutputNameValues;
            }
        }

        /// <summary>
        /// Gets the internal generator digital output signaling color
        /// </summary>
        public Brush ISignalDigOutSignalingColor
        {
            get
            {
                // update property by color
                if (this._commandSource.ISignalDigOutSignaling != this._commandSourceSynch.ISignalDigOutSignaling)
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Gets the current GPO configured for the internal generator
        /// </summary>
        public string InternalGeneratorGPO
        {
            get
            {
                return SettingsIO.GetOutputByValue(SettingsIO.GetGPOMappingParameterIndex(this._myMC, GPOMappingParameter.GEN));
            }
        }

        /// <summary>
        /// Gets the old configuration to configure GPIO visibility
        /// </summary>
        public Visibility IsOldGPIOConfigurationVisibility
        {
            get
            {
                if (this._myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets is internal generator configured to be used the stand alone mode visibility
        /// </summary>
        public Visibility IsInternalGeneratorConfiguredVisibility
        {
            get
            {
                // A GEN mapping index of 0 means no output is assigned. In that case the
                // not-configured warning is shown instead.
                if (this._myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters && SettingsIO.GetGPOMappingParameterIndex(this._myMC, GPOMappingParameter.GEN) != 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets is internal generator not configured warning visibility
        /// </summary>
        public Visibility IsInternalGeneratorNotConfiguredVisibility
        {
            get
            {
                if (this._myMC.ConfigHelper.IOSettings.IsAvailableGPIOMappingParameters && SettingsIO.GetGPOMappingParameterIndex(this._myMC, GPOMappingParameter.GEN) == 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        #endregion

        #region Visibility by source input
        /// <summary>
        /// Gets IsAnalogInput visibility
        /// </summary>
        public Visibility IsAnalogInput
        {
            get
            {
                // Visibility is read from ConfigHelper.SourcesSettings, which after GetParameters
                // is the same object as _commandSource.
                if (this._myMC.ConfigHelper.SourcesSettings.CommandSource == CommandSources.AnalogInput)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets IsEletronicGearing visibility
        /// </summary>
        public Visibility IsEletronicGearing
        {
            get
            {
                if (this._myMC.ConfigHelper.SourcesSettings.CommandSource == CommandSources.ElectronicGear)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets IsStepAndDirection visibility
        /// </summary>
        public Visibility IsStepAndDirection
        {
            get
            {
                if (this._myMC.ConfigHelper.SourcesSettings.CommandSource == CommandSources.StepAndDirection)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets IsPwm visibility
        /// </summary>
        public Visibility IsPwm
        {
            get
            {
                if (this._myMC.ConfigHelper.SourcesSettings.CommandSource == CommandSources.PWM)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets IsInternalSignalGenerator visibility
        /// </summary>
        public Visibility IsInternalSignalGenerator
        {
            get
            {
                if (this._myMC.ConfigHelper.SourcesSettings.CommandSource == CommandSources.InternalGenerator)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets the internal generator gpio color
        /// </summary>
        public Brush IsDigitalOutputSignalingColor
        {
            get
            {
                // update property by color
                if (SettingsIO.GetGPOMappingParameterIndex(this._myMC, GPOMappingParameter.GEN) != SettingsIO.GetGPOMappingParameterSyncIndex(this._myMC, GPOMappingParameter.GEN))
                {
                    return LayoutValues.ModifiedBrush;
                }

                return LayoutValues.BaseBrush;
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the updates on the settings are integer values or not
        /// </summary>
        public bool IsIntegerPosition
        {
            get
            {
                return this._myMC.UnitsConverter.IsIntegerPosition();
            }
        }

        /// <summary>
        /// Gets the position units of the current user
        /// </summary>
        public string PositionUnits
        {
            get
            {
                return this._myMC.UnitsConverter.PositionUnit;
            }
        }

        /// <summary>
        /// Gets the position units warning visibility
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                // check warning message
                var checkMessage = this._myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.IncompatibleUnitsCombination);

                if (checkMessage.Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets the position units warning message
        /// </summary>
        public string PositionUnitsWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.IncompatibleUnitsCombination);
            }
        }
        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified navigation context is navigation target.
        /// </summary>
        /// <param name="navigationContext">
        /// The navigation context.
        /// </param>
        /// <returns>
        /// False to force a new view to be created each time it is navigated. 
        /// True to reuse an existing instance in cases where the active view instance already exists and supports navigation.
        /// </returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets an existing instance be reused whenever the region still holds
            // it.
            return true;
        }

        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="navigationContext">
        /// The navigation context.
        /// </param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                // store drive name
                string driveName = navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = driveName;

                this._myMC = MCManagerClass.Instance.getOnlineMCByName(driveName);

                // The handler is removed before it is added, so navigating to the same drive twice
                // does not subscribe twice.
                this._myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(this.UnitsConverter_PropertyChanged);
                this._myMC.UnitsConverter.PropertyChanged += new PropertyChangedEventHandler(this.UnitsConverter_PropertyChanged);

                // messages update
                this._myMC.ConfigHelper.Warnings.CollectionChanged -= this.Warnings_CollectionChanged;
                this._myMC.ConfigHelper.Warnings.CollectionChanged += this.Warnings_CollectionChanged;

                this.GetParameters();

                // The toolbar holds one delegate for each of read and write. This page takes both
                // over while active and clears them in OnNavigatedFrom.
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(this.AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(this.AfterReadWriteParameters);

                // create empty warnings
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.CommandSource, this._myMC);

                // This refreshes again after CategoryHelper has rebuilt the models, so the
                // bindings see the updated values and warnings.
                this.AfterReadWriteParameters();
            }
        }

        /// <summary>
        /// Called when [navigated from].
        /// </summary>
        /// <param name="navigationContext">
        /// The navigation context.
        /// </param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // update drive settings only if the device is connected
            if (this._myMC != null)
            {
                // The dictionary is written back from the model only while the drive is still
                // connected. Event handlers are detached in either case.
                if (!this._myMC.ConnectionLost)
                {
                    // update drive dictionary
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.CommandSource, this._myMC);

                    // check if parameters are synchronized
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(
                        CategoryHelper.GetNodeCategoryPath(Category.CommandSource, this._myMC), this._myMC);
                }

                this._myMC.UnitsConverter.PropertyChanged -= new PropertyChangedEventHandler(this.UnitsConverter_PropertyChanged);

                // messages update
                this._myMC.ConfigHelper.Warnings.CollectionChanged -= this.Warnings_CollectionChanged;
            }

            // These are cleared even when no drive was set, so the toolbar never calls into a page
            // that has been left.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // force complete reload
            // done in order to reread variables if the category is loaded again
            this.ResetLocalModelSettingsVariables();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance is keep alive.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                // False lets the region discard this view on navigation away. A later visit builds
                // a fresh instance.
                return false;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets or sets the goes to I/O page.
        /// </summary>
        /// <value>
        /// The IO navigation command.
        /// </value>
        public ICommand IONavigationCommand { get; set; }

        /// <summary>
        /// Navigates to I/O page
        /// </summary>
        /// <param name="arg">unused parameter</param>
        public void OnIONavigate(object arg)
        {
            // navigate
            var info = new NavigationInfo
            {
                type = this._myMC.NavInfo.type,
                object_id = this._myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.IO)
            };

            Tree.Instance.RequestNavigate(info);

            // set selected node
            Tree.Instance.SelectNode(
                CategoryHelper.GetNodeCategoryPath(Category.IO, this._myMC));
        }

        /// <summary>
        /// Gets or sets the goes to motion setting page.
        /// </summary>
        /// <value>
        /// The motion setting navigation command.
        /// </value>
        public ICommand MotionSettingNavigationCommand { get; set; }

        /// <summary>
        /// Navigates to motion setting page
        /// </summary>
        /// <param name="arg">unused parameter</param>
        public void OnMotionSettingNavigate(object arg)
        {
            // navigate
            var info = new NavigationInfo
            {
                type = this._myMC.NavInfo.type,
                object_id = this._myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.Motion)
            };

            Tree.Instance.RequestNavigate(info);

            // set selected node
            Tree.Instance.SelectNode(
                CategoryHelper.GetNodeCategoryPath(Category.Motion, this._myMC));
        }

        /// <summary>
        /// Gets or sets the goes to system limits page.
        /// </summary>
        /// <value>
        /// The system limits setting navigation command.
        /// </value>
        public ICommand SystemLimitsSettingNavigationCommand { get; set; }

        /// <summary>
        /// Navigates to system limits page
        /// </summary>
        /// <param name="arg">unused parameter</param>
        public void OnSystemLimitsSettingNavigate(object arg)
        {
            // navigate
            var info = new NavigationInfo
            {
                type = this._myMC.NavInfo.type,
                object_id = this._myMC.NavInfo.object_id,
                page_url = CategoryHelper.GetPageURIFromCategory(Category.MotionLimits)
            };

            Tree.Instance.RequestNavigate(info);

            // set selected node
            Tree.Instance.SelectNode(
                CategoryHelper.GetNodeCategoryPath(Category.MotionLimits, this._myMC));
        }

        /// <summary>
        /// Gets or sets the create analog input motion chart command.
        /// </summary>
        /// <value>
        /// The create analog input motion chart command.
        /// </value>
        public ICommand CreateAnalogInputMotionChartCommand { get; private set; }

        /// <summary>
        /// Executes CreateAnalogInputMotionChartCommand
        /// </summary>
        /// <param name="arg">
        /// unused parameter
        /// </param>
        public void OnCreateAnalogInputMotionChart(object arg)
        {
            // Only one calculation runs at a time. A request that arrives while the worker is busy
            // is remembered, and the calculation is started again on completion, so several quick
            // edits collapse into at most one extra run.
            if (!this._bWorkerAnalogInputMotionCalc.IsBusy)
            {
                // ExecuteCreateAnalogInputMotionChart has been called, so reset value
                this._mustExecuteCreateAnalogInputMotionChartCommand = false;
                // The flag is cleared before starting so that a request arriving during this run
                // sets it again.
                this._bWorkerAnalogInputMotionCalc.RunWorkerAsync();
            }
            else
            { 
                // ExecuteCreateAnalogInputMotionChart has to be executed when the background worker is completed
                this._mustExecuteCreateAnalogInputMotionChartCommand = true;
            }
        }

        /// <summary>
        /// Gets or sets the create PWM motion chart command.
        /// </summary>
        /// <value>
        /// The create PWM motion chart command.
        /// </value>
        public ICommand CreatePWMMotionChartCommand { get; private set; }

        /// <summary>
        /// Executes CreatePWMMotionChartCommand
        /// </summary>
        /// <param name="arg">
        /// unused parameter
        /// </param>
        public void OnCreatePWMMotionChart(object arg)
        {
            // Same single-run and rerun rule as the analog chart, applied to the PWM worker.
            if (!this._bWorkerPWMMotionCalc.IsBusy)
            {
                // ExecuteCreatePWMMotionChart has been called, so reset value
                this._mustExecuteCreatePWMMotionChartCommand = false;
                this._bWorkerPWMMotionCalc.RunWorkerAsync();
            }
            else
            {
                // ExecuteCreatePWMMotionChart has to be executed when the background worker is completed
                this._mustExecuteCreatePWMMotionChartCommand = true;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Methods to be called after read or write parameters methods have been completed
        /// </summary>
        private void AfterReadWriteParameters()
        {
            // Values are refreshed before visibilities and colors, so the warning visibility
            // getters see current values.
            this.UpdateParameterValues();
            this.UpdateVisibilities();
            this.UpdateParameterColors();
        }

        /// <summary>
        /// Called when [settings property changed].
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change in either settings object also raises the matching Color property, so
            // the modified brush updates. Listing a setting here relies on the Color property name
            // being the setting name plus "Color".
            this.OnPropertyChanged(e.PropertyName);
            this.OnPropertyChanged(e.PropertyName + "Color");

            // update visibility for all commands
            if (e.PropertyName == "CommandSource")
            {
                this.UpdateCommandSourcesVisibility();
            }

            // if analog input been changed, the motion channel has to be updated also
            if (e.PropertyName == "AnalogInputUsed")
            {
                this.AnalogInputQuickTestSelectionStart = this.MinRealAnalogInputRange;
                this.AnalogInputQuickTestSelectionEnd = this.MaxRealAnalogInputRange;

                this.OnPropertyChanged("AnalogInputVoltageRange");
                this.OnPropertyChanged("AnalogInputUnits");
                this.OnPropertyChanged("MaxRealAnalogInputRange");
                this.OnPropertyChanged("MinRealAnalogInputRange");
                this.OnPropertyChanged("AnalogInputQuickTestSelectionStart");
                this.OnPropertyChanged("AnalogInputQuickTestSelectionEnd");
                this.OnPropertyChanged("QuickTestMediumValue");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }

            // if motion range been changed, the motion channel has to be updated also
            if (e.PropertyName == "AnalogInputMotionRange")
            {
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }

            // if motion range polarity been changed, the motion channel has to be updated also
            if (e.PropertyName == "IsAnalogInputMotionRangeReverse")
            {
                this.OnPropertyChanged("AnalogInputMotionRange");
                this.OnPropertyChanged("AnalogInputMotionRangeColor");
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }

            // if deadband been changed, the motion channel has to be updated also
            if (e.PropertyName == "VelocityDeadband")
            {
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }

            // if offset been changed, the motion channel has to be updated also
            if (e.PropertyName == "AnalogInputMotionOffset")
            {
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }

            // if PWM mode been changed, the axis values change
            if (e.PropertyName == "PwmMode")
            {
                this.OnPropertyChanged("PWMDualInputQuickTestVisibility");
                this.OnPropertyChanged("PWMMotionOffsetVisibility");
                this.OnPropertyChanged("MinimumHorizontalLinearAxisPWM");
                this.OnPropertyChanged("MajorStepHorizontalLinearAxisPWM");
            }

            // if motion range been changed, the motion channel has to be updated also
            if (e.PropertyName == "PWMMotionRange")
            {
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }

            // if motion range polarity been changed, the motion channel has to be updated also
            if (e.PropertyName == "IsPWMMotionRangeReverse")
            {
                this.OnPropertyChanged("PWMMotionRange");
                this.OnPropertyChanged("PWMMotionRangeColor");
                this.OnPropertyChanged("MaxPWMVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }

            // if offset been changed, the motion channel has to be updated also
            if (e.PropertyName == "PWMMotionOffset")
            {
                this.OnPropertyChanged("MaxVelocityDeadband");
                this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }

            // if deadband been changed, the motion channel has to be updated also
            if (e.PropertyName == "PWMVelocityDeadband")
            {
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Called when UnitsConverter property changed
        /// </summary>
        /// <param name="sender">
        /// unused parameter
        /// </param>
        /// <param name="e">
        /// unused parameter
        /// </param>
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unit changes rescale every displayed value. Nothing is recalculated when no drive is
            // set or the connection is lost.
            if (this._myMC != null && !this._myMC.ConnectionLost)
            {
                this.UpdateParameterValues();
                this.UpdateAnalogInputQuickTest();
                this.CreateAnalogInputMotionChartCommand.Execute(null);
                this.UpdatePWMQuickTest();
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Called when Warnings ObservableCollection has been changed.
        /// </summary>
        /// <param name="sender">unused parameter</param>
        /// <param name="e">unused parameter</param>
        private void Warnings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("OperationModeWarningVisibility");
            this.OnPropertyChanged("OperationModeWarningMessage");
            this.OnPropertyChanged("OperationModeWarningImage");
        }

        /// <summary>
        /// Update values on analog input quick test
        /// </summary>
        public void UpdateAnalogInputQuickTest()
        {
            // For the analog quick test, the selected input is mapped onto the chart line and
            // clamped to the system limits. For example, offset 0, range 100, input -10 to 10 and
            // a selection end of 5 give 100 * 15 / 20 = 75.
            this.QuickTestMaximumMotionValue =
                Math.Round(
                    Math.Max(
                        Math.Min(
                            this.AnalogInputMotionOffset +
                            (((this.IsAnalogInputMotionRangeReverse ? -1 : 1) * this.AnalogInputMotionRange) *
                             (this.AnalogInputQuickTestSelectionEnd - this.MinRealAnalogInputRange) /
                             (this.MaxRealAnalogInputRange - this.MinRealAnalogInputRange)),
                            this.MotionMaxSystemLimit),
                             this.MotionMinSystemLimit),
                    2);

            // The minimum is clamped with Max first and Min second. For values inside the limits
            // the result is the same as for the maximum.
            this.QuickTestMinimumMotionValue =
                Math.Round(
                    Math.Min(
                        Math.Max(
                            this.AnalogInputMotionOffset +
                            (((this.IsAnalogInputMotionRangeReverse ? -1 : 1) * this.AnalogInputMotionRange) *
                             (this.AnalogInputQuickTestSelectionStart - this.MinRealAnalogInputRange) /
                             (this.MaxRealAnalogInputRange - this.MinRealAnalogInputRange)),
                            this.MotionMinSystemLimit),
                             this.MotionMaxSystemLimit),
                    2);

            // The medium value uses the midpoint of the selection, so it lies halfway between the
            // minimum and maximum motion values before they are clamped.
            this.QuickTestMediumMotionValue =
                Math.Round(
                    Math.Max(
                        Math.Min(
                            this.AnalogInputMotionOffset +
                            (((this.IsAnalogInputMotionRangeReverse ? -1 : 1) * this.AnalogInputMotionRange) *
                             (this.QuickTestMediumValue - this.MinRealAnalogInputRange) /
                             (this.MaxRealAnalogInputRange - this.MinRealAnalogInputRange)),
                            this.MotionMaxSystemLimit),
                             this.MotionMinSystemLimit),
                    2);

            // check deadband
            if (this.VelocityDeadbandVisibility == Visibility.Visible)
            {
                // Any quick test value whose magnitude is inside the deadband is shown as 0,
                // matching the flat part of the chart.
                if (Math.Abs(this.QuickTestMaximumMotionValue) < this.VelocityDeadband)
                {
                    this.QuickTestMaximumMotionValue = 0;
                }

                if (Math.Abs(this.QuickTestMinimumMotionValue) < this.VelocityDeadband)
                {
                    this.QuickTestMinimumMotionValue = 0;
                }

                if (Math.Abs(this.QuickTestMediumMotionValue) < this.VelocityDeadband)
                {
                    this.QuickTestMediumMotionValue = 0;
                }
            }

            this.OnPropertyChanged("QuickTestMediumValue");
            this.OnPropertyChanged("QuickTestMaximumMotionValue");
            this.OnPropertyChanged("QuickTestMinimumMotionValue");
            this.OnPropertyChanged("QuickTestMediumMotionValue");
        }

        /// <summary>
        /// Update values on PWM quick test
        /// </summary>
        public void UpdatePWMQuickTest()
        {
            // update selection value using new limits
            // calculate min and max limits
            // check current mode
            if (this.PwmMode == "Single Input")
            {
                // In single input mode a duty of 0..100 % maps onto offset + range, as on the
                // chart. For example, offset 0, range 200 and an end of 50 give 100.
                this.QuickTestPWMMaximumMotionValue =
                    Math.Round(
                        Math.Max(
                            Math.Min(
                                this.PWMMotionOffset + (((this.IsPWMMotionRangeReverse ? -1 : 1) * this.PWMMotionRange) * this.PWMQuickTestSelectionEnd / 100),
                                this.MotionMaxSystemLimit),
                                 this.MotionMinSystemLimit),
                        2);

                this.QuickTestPWMMinimumMotionValue =
                    Math.Round(
                        Math.Min(
                            Math.Max(
                                this.PWMMotionOffset + (((this.IsPWMMotionRangeReverse ? -1 : 1) * this.PWMMotionRange) * this.PWMQuickTestSelectionStart / 100),
                                this.MotionMinSystemLimit),
                                 this.MotionMaxSystemLimit),
                        2);

                this.QuickTestPWMMediumMotionValue =
                    Math.Round(
                        Math.Max(
                            Math.Min(
                                this.PWMMotionOffset + (((this.IsPWMMotionRangeReverse ? -1 : 1) * this.PWMMotionRange) * this.QuickTestPWMMediumValue / 100),
                                this.MotionMaxSystemLimit),
                                 this.MotionMinSystemLimit),
                        2);
            }
            else
            {
                // In dual input mode the selection runs from -100 to 100 and maps onto
                // -range/2..+range/2, as on the chart. For example, range 200 and an end of 50
                // give 50.
                this.QuickTestPWMMaximumMotionValue =
                    Math.Round(
                        Math.Max(
                            Math.Min(
                                (this.IsPWMMotionRangeReverse ? -1 : 1) * (this.PWMMotionRange / 2) * this.PWMQuickTestSelectionEnd / 100,
                                this.MotionMaxSystemLimit),
                                 this.MotionMinSystemLimit),
                        2);

                this.QuickTestPWMMinimumMotionValue =
                    Math.Round(
                        Math.Max(
                            Math.Min(
                                (this.IsPWMMotionRangeReverse ? -1 : 1) * (this.PWMMotionRange / 2) * this.PWMQuickTestSelectionStart / 100,
                                this.MotionMaxSystemLimit),
                                 this.MotionMinSystemLimit),
                        2);

                // calculate medium value
                this.QuickTestPWMMediumMotionValue = (this.QuickTestPWMMaximumMotionValue + this.QuickTestPWMMinimumMotionValue) / 2;
            }

            // check deadband
            if (this.VelocityDeadbandVisibility == Visibility.Visible)
            {
                // PWM quick test values inside the PWM deadband are shown as 0, but only in
                // velocity modes where the deadband is visible.
                if (Math.Abs(this.QuickTestPWMMaximumMotionValue) < this.PWMVelocityDeadband)
                {
                    this.QuickTestPWMMaximumMotionValue = 0;
                }

                if (Math.Abs(this.QuickTestPWMMinimumMotionValue) < this.PWMVelocityDeadband)
                {
                    this.QuickTestPWMMinimumMotionValue = 0;
                }

                if (Math.Abs(this.QuickTestPWMMediumMotionValue) < this.PWMVelocityDeadband)
                {
                    this.QuickTestPWMMediumMotionValue = 0;
                }
            }

            this.OnPropertyChanged("QuickTestPWMMediumValue");
            this.OnPropertyChanged("QuickTestPWMMaximumMotionValue");
            this.OnPropertyChanged("QuickTestPWMMinimumMotionValue");
            this.OnPropertyChanged("QuickTestPWMMediumMotionValue");
        }

        /// <summary>
        /// Reset local variables that holds a copy of the application model or the drive dictionary
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (this._commandSource != null)
            {
                // The handler is detached from both objects before the references are dropped, so
                // shared settings objects do not keep calling into a discarded view model.
                this._commandSource.PropertyChanged -= new PropertyChangedEventHandler(this._settings_PropertyChanged);
            }

            if (this._commandSourceSynch != null)
            {
                this._commandSourceSynch.PropertyChanged -= new PropertyChangedEventHandler(this._settings_PropertyChanged);
            }

            this._commandSource = null;
            this._commandSourceSynch = null;
        }

        /// <summary>
        /// Update values for all UI parameters
        /// </summary>
        private void UpdateParameterValues()
        {
            this.OnPropertyChanged("CommandSource");
            this.OnPropertyChanged("SupportedCommandSources");
            this.OnPropertyChanged("AnalogInputUsed");
            this.OnPropertyChanged("AnalogInputVoltageRange");
            this.OnPropertyChanged("AnalogInputUnits");
            this.OnPropertyChanged("MaxRealAnalogInputRange");
            this.OnPropertyChanged("MinRealAnalogInputRange");
            this.OnPropertyChanged("AnalogInputUsedValues");
            this.OnPropertyChanged("AnalogInputOffset");
            this.OnPropertyChanged("AnalogInputMotionRange");
            this.OnPropertyChanged("IsAnalogInputMotionRangeReverse");
            this.OnPropertyChanged("MotionRangeUnits");
            this.OnPropertyChanged("VelocityDeadbandPercentage");
            this.OnPropertyChanged("VelocityDeadband");
            this.OnPropertyChanged("MaxVelocityDeadband");
            this.OnPropertyChanged("VelocityDeadbandMinAnalogInputValue");
            this.OnPropertyChanged("VelocityDeadbandMaxAnalogInputValue");
            this.OnPropertyChanged("AnalogInputMotionOffset");
            this.OnPropertyChanged("MaxMotionOffset");
            this.OnPropertyChanged("MinMotionOffset");
            this.OnPropertyChanged("MaxMotionRange");
            this.OnPropertyChanged("MinMotionRange");
            this.OnPropertyChanged("CurrentMotionMode");
            this.OnPropertyChanged("AnalogInputMotionChannel");
            this.OnPropertyChanged("MotionMaxSystemLimit");
            this.OnPropertyChanged("MotionMinSystemLimit");
            this.OnPropertyChanged("AnalogInputChartHorizontalAxisTitle");
            this.OnPropertyChanged("ChartVerticalAxisTitle");
            this.OnPropertyChanged("AnalogInputQuickTestSelectionStart");
            this.OnPropertyChanged("AnalogInputQuickTestSelectionEnd");
            this.OnPropertyChanged("QuickTestMediumValue");
            this.OnPropertyChanged("QuickTestPWMMediumValue");
            this.OnPropertyChanged("QuickTestMaximumMotionValue");
            this.OnPropertyChanged("QuickTestMinimumMotionValue");
            this.OnPropertyChanged("QuickTestMediumMotionValue");
            this.OnPropertyChanged("InputGear");
            this.OnPropertyChanged("OutputGear");
            this.OnPropertyChanged("StepValue");
            this.OnPropertyChanged("PwmMode");
            this.OnPropertyChanged("PwmModeValues");
            this.OnPropertyChanged("AreMotionSettingsIntegerValues");
            this.OnPropertyChanged("PWMMotionRange");
            this.OnPropertyChanged("IsPWMMotionRangeReverse");
            this.OnPropertyChanged("VelocityDeadbandMinPWMValue");
            this.OnPropertyChanged("VelocityDeadbandMaxPWMValue");
            this.OnPropertyChanged("PWMMotionOffset");
            this.OnPropertyChanged("PWMVelocityDeadband");
            this.OnPropertyChanged("MaxPWMVelocityDeadband");
            this.OnPropertyChanged("QuickTestPWMMaximumMotionValue");
            this.OnPropertyChanged("QuickTestPWMMinimumMotionValue");
            this.OnPropertyChanged("QuickTestPWMMediumMotionValue");
            this.OnPropertyChanged("PWMQuickTestSelectionStart");
            this.OnPropertyChanged("PWMQuickTestSelectionEnd");
            this.OnPropertyChanged("PWMMotionChannel");
            this.OnPropertyChanged("ISignalFunctionType");
            this.OnPropertyChanged("ISignalFunctionTypeValues");
            this.OnPropertyChanged("ISignalAmplitude");
            this.OnPropertyChanged("ISignalFrequency");
            this.OnPropertyChanged("ISignalDigOutSignaling");
            this.OnPropertyChanged("ISignalDigOutSignalingValues");
            this.OnPropertyChanged("InternalGeneratorGPO");
            this.OnPropertyChanged("IsIntegerPosition");
            this.OnPropertyChanged("PositionUnits");
            this.OnPropertyChanged("OperationModeWarningVisibility");
            this.OnPropertyChanged("OperationModeWarningMessage");
            this.OnPropertyChanged("OperationModeWarningImage");
        }

        /// <summary>
        /// Update visibilities for all UI parameters
        /// </summary>
        private void UpdateVisibilities()
        {
            this.OnPropertyChanged("NewAnalogInputConfigurationVisibility");
            this.OnPropertyChanged("VelocityDeadbandVisibility");
            this.OnPropertyChanged("AnalogInputMotionRangeWarningImageVisibility");
            this.OnPropertyChanged("PWMMotionRangeWarningImageVisibility");
            this.OnPropertyChanged("PWMDualInputQuickTestVisibility");
            this.OnPropertyChanged("PWMMotionOffsetVisibility");
            this.OnPropertyChanged("NewPWMConfigurationVisibility");
            this.OnPropertyChanged("IsOldGPIOConfigurationVisibility");
            this.OnPropertyChanged("IsInternalGeneratorConfiguredVisibility");
            this.OnPropertyChanged("IsInternalGeneratorNotConfiguredVisibility");
            this.OnPropertyChanged("PositionUnitsWarningVisibility");
            // These names are raised for bindings that may not exist on this class. A notification
            // for an unknown name is ignored by WPF.
            this.OnPropertyChanged("InternalGeneratorWarningVisibility");
            this.OnPropertyChanged("ElectronicGearingWarningVisibility");

            // update command sources visibility
            this.UpdateCommandSourcesVisibility();
        }

        /// <summary>
        /// Update visibility for command sources parameters
        /// </summary>
        private void UpdateCommandSourcesVisibility()
        {
            this.OnPropertyChanged("IsAnalogInput");
            this.OnPropertyChanged("IsEletronicGearing");
            this.OnPropertyChanged("IsStepAndDirection");
            this.OnPropertyChanged("IsPwm");
            this.OnPropertyChanged("IsInternalSignalGenerator");
        }

        /// <summary>
        /// Update colors for all UI parameters
        /// </summary>
        private void UpdateParameterColors()
        {
            this.OnPropertyChanged("CommandSourceColor");
            this.OnPropertyChanged("AnalogInputUsedColor");
            this.OnPropertyChanged("AnalogInputOffsetColor");
            this.OnPropertyChanged("IsAnalogInputMotionRangeReverseColor");
            this.OnPropertyChanged("AnalogInputMotionRangeColor");
            this.OnPropertyChanged("VelocityDeadbandPercentageColor");
            this.OnPropertyChanged("VelocityDeadbandColor");
            this.OnPropertyChanged("AnalogInputMotionOffsetColor");
            this.OnPropertyChanged("CurrentMotionModeColor");
            this.OnPropertyChanged("InputGearColor");
            this.OnPropertyChanged("OutputGearColor");
            this.OnPropertyChanged("StepValueColor");
            this.OnPropertyChanged("PwmModeColor");
            this.OnPropertyChanged("PWMMotionRangeColor");
            this.OnPropertyChanged("IsPWMMotionRangeReverseColor");
            this.OnPropertyChanged("PWMMotionOffsetColor");
            this.OnPropertyChanged("PWMVelocityDeadbandColor");
            this.OnPropertyChanged("ISignalFunctionTypeColor");
            this.OnPropertyChanged("ISignalAmplitudeColor");
            this.OnPropertyChanged("ISignalFrequencyColor");
            this.OnPropertyChanged("ISignalDigOutSignalingColor");
            this.OnPropertyChanged("IsDigitalOutputSignalingColor");
        }

        /// <summary>
        /// Gets the parameters from drive dictionary
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // The view model edits the ConfigHelper settings object in place. The
                // ConfigHelperSync copy holds the values as written on the drive, and each Color
                // property compares the two.
                this._commandSource = this._myMC.ConfigHelper.SourcesSettings;
                this._commandSource.PropertyChanged += new PropertyChangedEventHandler(this._settings_PropertyChanged);
                this._commandSourceSynch = this._myMC.ConfigHelperSync.SourcesSettings;
                this._commandSourceSynch.PropertyChanged += new PropertyChangedEventHandler(this._settings_PropertyChanged);

                // Values are refreshed before the limits below are computed, so bindings read
                // during this refresh still see the previous or default limits. The chart commands
                // after the switch use the new limits.
                this.AfterReadWriteParameters();

                // The limits used for clamping come from the synchronized drive values and depend
                // on the operation mode group. The case comments name the groups; every other mode
                // is treated as a position mode.
                switch ((int)this._myMC.ConfigHelper.MotionSettings.OperationMode)
                {
                    // velocity operation modes
                    case 3:
                    case 9:
                        // Velocity modes use the smaller of the profiler velocity limit and the
                        // motor speed limit, capped to int range. The minimum is the mirror of the
                        // maximum.
                        this._i32MaxMotionLimit = (int)Math.Min(
                            Math.Min(int.MaxValue, this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumProfilerVelocity),
                            this._myMC.ConfigHelperSync.MotorSettings.MaxMotorSpeed);
                        this._i32MinMotionLimit = -1 * this._i32MaxMotionLimit;
                        break;

                    // torque operation modes
                    case 4:
                    case 10:
                        // Torque modes are capped to the short range and to the peak torque
                        // derived as peak current * rated torque / rated current, converted to
                        // rated units. The lower limit mirrors the same peak torque.
                        this._i32MaxMotionLimit = (int)Math.Min(
                            Math.Min(short.MaxValue, this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumTorque),
                             this._myMC.UnitsConverter.torqueValueToRated((double)(this._myMC.ConfigHelperSync.MotorSettings.PeakCurrent * this._myMC.ConfigHelperSync.MotorSettings.MotorRatedTorque / this._myMC.ConfigHelperSync.MotorSettings.MotorRatedCurrent)));
                        this._i32MinMotionLimit = (int)Math.Max(
                            Math.Max(short.MinValue, this._myMC.ConfigHelperSync.MotionLimitsSettings.MinimumTorque),
                            -this._myMC.UnitsConverter.torqueValueToRated((double)(this._myMC.ConfigHelperSync.MotorSettings.PeakCurrent * this._myMC.ConfigHelperSync.MotorSettings.MotorRatedTorque / this._myMC.ConfigHelperSync.MotorSettings.MotorRatedCurrent)));
                        break;

                    // position operation modes
                    default:
                        // Position modes take the position limits directly. Until this runs, the
                        // fields stay at int.MinValue and int.MaxValue from the constructor.
                        this._i32MaxMotionLimit = (int)this._myMC.ConfigHelperSync.MotionLimitsSettings.MaximumPosition;
                        this._i32MinMotionLimit = (int)this._myMC.ConfigHelperSync.MotionLimitsSettings.MinimumPosition;
                        break;
                }

                // Both charts are recalculated once the limits are known, because every chart
                // point is clamped to them.
                this.CreateAnalogInputMotionChartCommand.Execute(null);
                this.CreatePWMMotionChartCommand.Execute(null);
            }
            catch (Exception err)
            {
                MCManagerClass.ShowError(err.Message);
            }
        }
        #endregion

        #region workerThread

        /// <summary>
        /// Calculate the analog input motion chart
        /// </summary>
        /// <param name="sender">unused parameter</param>
        /// <param name="e">unused parameter</param>
        private void WorkerTrajectoryCalcDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // save old point count
            int numberOfPointsOnAnalogInputMotionChart = this._analogInputMotionChannel.Count;

            try
            {
                // the collection used on motion
                RadObservableCollection<ChartPoint> analogInputMotionPoints = new RadObservableCollection<ChartPoint>();

                // set color
                SolidColorBrush color = new SolidColorBrush((Color)ConfigParametersManager.Instance.GetValue("quick_test_color"));

                // Fifty samples per input unit. For an input range of -10 to 10, the loop runs 20
                // * 50 = 1000 steps, giving 1001 points spaced 0.02 apart and covering both ends.
                int analogInputVoltageScaleFactor = 50;
                double analogInputValue = this.MinRealAnalogInputRange;
                double analogInputMotionRange = this.AnalogInputMotionRange;
                double analogInputMotionOffset = this.AnalogInputMotionOffset;
                int analogInputVoltageRange = this.MaxRealAnalogInputRange - this.MinRealAnalogInputRange;

                int minInputAnalogValue = this.MinRealAnalogInputRange;
                double velocityDeadband = this.VelocityDeadband;
                bool vdStarted = false;

                // Double.MaxValue means no deadband edge was found. Both bounds keep that value
                // when the deadband is hidden or no sample falls inside it.
                this.dVelocityDeadbandMinAnalogInputValue = Double.MaxValue;
                this.dVelocityDeadbandMaxAnalogInputValue = Double.MaxValue;

                for (int i = 0; i <= (this.MaxRealAnalogInputRange - this.MinRealAnalogInputRange) * analogInputVoltageScaleFactor; i++)
                {
                    // The motion value is a linear map from input to offset + range. With offset
                    // 0, range 100, input -10 to 10 and a sample at 0, the motion is 100 * 10 / 20
                    // = 50. With reverse set, the slope is negated.
                    double motionValue = analogInputMotionOffset + ((this.IsAnalogInputMotionRangeReverse ? -1 : 1) * analogInputMotionRange * (analogInputValue - minInputAnalogValue) / analogInputVoltageRange);

                    // apply deadband
                    if (this.VelocityDeadbandVisibility == Visibility.Visible)
                    {
                        if (Math.Abs(motionValue) < velocityDeadband)
                        {
                            motionValue = 0;
                            // The lowest input whose motion falls inside the deadband. Samples are
                            // visited in rising order, so this is the first such sample.
                            this.dVelocityDeadbandMinAnalogInputValue = Math.Min(this.dVelocityDeadbandMinAnalogInputValue, analogInputValue);
                            vdStarted = true;
                        }
                        else
                        {
                            if (vdStarted)
                            {
                                // The first input after the deadband region has started whose
                                // motion leaves the band again. Math.Min keeps the earliest one,
                                // because later exits can only be larger.
                                this.dVelocityDeadbandMaxAnalogInputValue = Math.Min(this.dVelocityDeadbandMaxAnalogInputValue, analogInputValue);
                            }
                        }
                    }

                    // Each plotted point is clamped to the system limits so the curve matches what
                    // the quick test values report.
                    analogInputMotionPoints.Add(new ChartPoint(analogInputValue, Math.Max(this.MotionMinSystemLimit, Math.Min(this.MotionMaxSystemLimit, motionValue))));

                    analogInputValue += (1 / (double)analogInputVoltageScaleFactor);
                }

                // update chart
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        // New points are appended before the old ones are removed, so the chart
                        // always has a full curve to show during a redraw. While both sets are
                        // present, the collection briefly holds two curves.
                        this.AnalogInputMotionChannel.AddRange(analogInputMotionPoints);
                        this.OnPropertyChanged("AnalogInputMotionChannel");
                        this.OnPropertyChanged("VelocityDeadbandMinAnalogInputValue");
                        this.OnPropertyChanged("VelocityDeadbandMaxAnalogInputValue");
                    },
                    DispatcherPriority.Normal);
            }
            catch (Exception err)
            {
                // check exception
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        MCManagerClass.ShowError(err.Message);
                    },
                    DispatcherPriority.Normal);
            }

            // remove old points
            this.RemovePreviousChartPoints(numberOfPointsOnAnalogInputMotionChart);
        }

        /// <summary>
        /// Methods to be called after the backgroundworker has completed
        /// </summary>
        /// <param name="sender">backgroundworker instance</param>
        /// <param name="e">RunWorkerCompleted event arguments</param>
        private void WorkerTrajectoryCalcWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // check if the command has to be executed again
            if (this._mustExecuteCreateAnalogInputMotionChartCommand)
            {
                // The rerun is started from the completed event. At that point IsBusy is already
                // false, so the command starts the worker rather than setting the flag again.
                this.CreateAnalogInputMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Remove old points from the analog input chart
        /// </summary>
        /// <param name="numberOfPointsToRemoveFromChannel0">the number of points to remove from channel</param>
        private void RemovePreviousChartPoints(int numberOfPointsToRemoveFromChannel0)
        {
            // Removal always takes from the front, which is where the previous run's points sit.
            // The count check stops once the collection is empty.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // The loop stops removing once the collection is empty, so a count larger than
                    // the collection is harmless.
                    for (int i = 0; i < numberOfPointsToRemoveFromChannel0; i++)
                    {
                        if (this.AnalogInputMotionChannel.Count > 0)
                        {
                            this.AnalogInputMotionChannel.RemoveAt(0);
                        }
                    }

                    this.OnPropertyChanged("AnalogInputMotionChannel");
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Calculate the PWM motion chart
        /// </summary>
        /// <param name="sender">unused parameter</param>
        /// <param name="e">unused parameter</param>
        private void WorkerPWMTrajectoryCalcDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // save old point count
            int numberOfPointsOnPWMMotionChart = this._pwmMotionChannel.Count;

            try
            {
                // the collection used on motion
                RadObservableCollection<ChartPoint> pwmMotionPoints = new RadObservableCollection<ChartPoint>();

                // set color
                SolidColorBrush color = new SolidColorBrush((Color)ConfigParametersManager.Instance.GetValue("quick_test_color"));

                // The loop runs 500 steps and gives 501 points. In single input mode it covers 0
                // to 100 in steps of 0.2. In dual input mode it covers -100 to 100 in steps of
                // 0.4.
                int inputScaleFactor = 500;
                double motionRange = this.PWMMotionRange;
                double motionOffset = this.PWMMotionOffset;
                double velocityDeadband = this.PWMVelocityDeadband;
                bool vdStarted = false;

                bool isSingleInput = this.PwmMode == "Single Input";
                double pwmId = isSingleInput ? 0 : -100;

                this.dVelocityDeadbandMinPWMValue = Double.MaxValue;
                this.dVelocityDeadbandMaxPWMValue = Double.MaxValue;

                for (int i = 0; i <= inputScaleFactor; i++)
                {
                    double motionValue;
                    if (isSingleInput)
                    {
                        // In single input mode the duty value 0..100 maps to offset + range. For
                        // example, offset 10, range 200 and 50 % give 10 + 100 = 110.
                        motionValue = motionOffset + ((this.IsPWMMotionRangeReverse ? -1 : 1) * motionRange * pwmId / 100);
                    }
                    else
                    {
                        // In dual input mode the span -100..100 maps to -range/2..+range/2 with no
                        // offset. For example, range 200 at 100 gives 100, and at -100 gives -100.
                        motionValue = ((this.IsPWMMotionRangeReverse ? -1 : 1) * pwmId * motionRange) / 200;
                    }

                    // apply deadband
                    if (this.VelocityDeadbandVisibility == Visibility.Visible)
                    {
                        if (Math.Abs(motionValue) < velocityDeadband)
                        {
                            motionValue = 0;

                            // set deadband values
                            this.dVelocityDeadbandMinPWMValue = Math.Min(this.dVelocityDeadbandMinPWMValue, pwmId);
                            vdStarted = true;
                        }
                        else
                        {
                            if (vdStarted)
                            {
                                this.dVelocityDeadbandMaxPWMValue = Math.Min(this.dVelocityDeadbandMaxPWMValue, pwmId);
                            }
                        }
                    }

                    pwmMotionPoints.Add(new ChartPoint(pwmId, Math.Max(this.MotionMinSystemLimit, Math.Min(this.MotionMaxSystemLimit, motionValue))));

                    pwmId += (isSingleInput ? 0.2 : 0.4);
                }

                // update chart
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        this.PWMMotionChannel.AddRange(pwmMotionPoints);
                        this.OnPropertyChanged("PWMMotionChannel");
                        this.OnPropertyChanged("VelocityDeadbandMinPWMValue");
                        this.OnPropertyChanged("VelocityDeadbandMaxPWMValue");
                    },
                    DispatcherPriority.Normal);
            }
            catch (Exception err)
            {
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        // show error
                        MCManagerClass.ShowError(err.Message);
                    },
                    DispatcherPriority.Normal);
            }

            // remove old points
            this.RemovePreviousPWMChartPoints(numberOfPointsOnPWMMotionChart);
        }

        /// <summary>
        /// Methods to be called after the backgroundworker has completed
        /// </summary>
        /// <param name="sender">backgroundworker instance</param>
        /// <param name="e">RunWorkerCompleted event arguments</param>
        private void WorkerPWMTrajectoryCalcWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // check if the command has to be executed again
            if (this._mustExecuteCreatePWMMotionChartCommand)
            {
                // The rerun is started when a PWM request arrived while the previous calculation
                // was running.
                this.CreatePWMMotionChartCommand.Execute(null);
            }
        }

        /// <summary>
        /// Remove old points from the PWM chart
        /// </summary>
        /// <param name="numberOfPointsToRemoveFromChannel0">the number of points to remove from channel</param>
        private void RemovePreviousPWMChartPoints(int numberOfPointsToRemoveFromChannel0)
        {
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // Removes the previous PWM curve from the front. Points added by the current
                    // run stay at the end.
                    for (int i = 0; i < numberOfPointsToRemoveFromChannel0; i++)
                    {
                        if (this.PWMMotionChannel.Count > 0)
                        {
                            this.PWMMotionChannel.RemoveAt(0);
                        }
                    }

                    this.OnPropertyChanged("PWMMotionChannel");
                },
                DispatcherPriority.Normal);
        }
        #endregion
    }
}
