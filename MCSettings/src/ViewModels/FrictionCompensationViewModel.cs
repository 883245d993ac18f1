/*
 * Backs a settings page that edits a motion controller's friction and voltage compensation
 * parameters and shows its live velocity and acceleration. Each editable property reads and writes
 * an edit model taken from the controller's ConfigHelper, converting between stored drive values
 * and displayed numbers. Each matching Color property compares that model with the copy from
 * ConfigHelperSync. OnNavigatedTo binds the page to the controller named by the "ID" parameter,
 * hooks model and unit-change events, registers toolbar callbacks and starts a polling worker.
 * OnNavigatedFrom writes edits back to the category dictionary, unhooks those events and cancels
 * the worker.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    public class FrictionCompensationViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Assigned only in OnNavigatedTo; the unit, deadband and Coulomb/breakaway properties
        /// dereference it, so they rely on a navigation with an "ID" having happened first.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Edit model that every setter below writes into.
        /// </summary>
        private SettingsFrictionCompensation _frictionCompensation;
        /// <summary>
        /// Comparison copy that the Color properties read; its change events are forwarded too, so
        /// an update to either model refreshes the view.
        /// </summary>
        private SettingsFrictionCompensation _frictionCompensationSynch;
        /// <summary>
        /// Readouts show "-" until the worker's first successful read replaces them.
        /// </summary>
        private string _actualVelocity;
        private string _actualAcceleration;
        /// <summary>
        /// Cancellation support is switched on in the constructor, so the
        /// WorkerSupportsCancellation checks elsewhere always pass and CancelAsync is always
        /// called.
        /// </summary>
        private BackgroundWorker _bWorker;
        public FrictionCompensationViewModel()
        {
            this._regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Both models stay null until GetParameters assigns them, so the model-backed
            // properties cannot be read before then.
            ResetLocalModelSettingsVariables();
            _actualVelocity = "-";
            _actualAcceleration = "-";
            _bWorker = new BackgroundWorker();
            _bWorker.DoWork += WorkerDoWork;
            _bWorker.WorkerSupportsCancellation = true;
        }
        
        #region Properties
        public Visibility AreSectionLinksAvailable
        {
            // Collapses the documentation links when DocumentationLinks reports that none are
            // available.
            get { return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed; }
        }
        public string InfoImage
        {
            // Resolves the image path through the shared converter, passing the file name as the
            // converter parameter and null for the other arguments.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null); }
        }
        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "profiler_48.png", null); }
        }
        /// <summary>
        /// Written by the polling worker as an already formatted string; the setter raises the
        /// change so bindings refresh.
        /// </summary>
        public string ActualVelocity
        {
            get { return _actualVelocity; }
            set
            {
                _actualVelocity = value;
                this.OnPropertyChanged(() => ActualVelocity);
            }
        }
        public string VelocityUnits
        {
            // The worker also passes this unit string into its conversion, so the readout and the
            // unit label follow the same setting.
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }
        public bool IsIntegerVelocity
        {
            get { return _myMC.UnitsConverter.IsIntegerVelocity(); }
        }
        public string ActualAcceleration
        {
            get { return _actualAcceleration; }
            set
            {
                _actualAcceleration = value;
                this.OnPropertyChanged(() => ActualAcceleration);
            }
        }
        public string AccelerationUnits
        {
            get { return _myMC.UnitsConverter.AccelerationUnit; }
        }
        public bool IsIntegerAcceleration
        {
            get { return _myMC.UnitsConverter.IsIntegerAcceleration(); }
        }
        /// <summary>
        /// Setters here change only the model and raise nothing themselves; the view updates
        /// through the model's own PropertyChanged (forwarded by _settings_PropertyChanged) or
        /// through UpdateParameterValues.
        /// </summary>
        public bool IsFrictionCompensationEnabled
        {
            get { return _frictionCompensation.IsFrictionCompensationEnabled; }
            set { _frictionCompensation.IsFrictionCompensationEnabled = value; }
        }
        public Brush IsFrictionCompensationEnabledColor
        {
            // Returns ModifiedBrush whenever the edit model and the sync copy disagree, otherwise
            // BaseBrush; every Color property below follows this pattern.
            get { return _frictionCompensation.IsFrictionCompensationEnabled != _frictionCompensationSynch.IsFrictionCompensationEnabled ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public uint MotorShaftRevolutionsValue
        {
            get { return _frictionCompensation.MotorShaftRevolutionsValue; }
            set { _frictionCompensation.MotorShaftRevolutionsValue = value; }
        }
        public Brush MotorShaftRevolutionsValueColor
        {
            get { return _frictionCompensation.MotorShaftRevolutionsValue != _frictionCompensationSynch.MotorShaftRevolutionsValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public uint DrivingShaftRevolutionsValue
        {
            get { return _frictionCompensation.DrivingShaftRevolutionsValue; }
            set { _frictionCompensation.DrivingShaftRevolutionsValue = value; }
        }
        public Brush DrivingShaftRevolutionsValueColor
        {
            get { return _frictionCompensation.DrivingShaftRevolutionsValue != _frictionCompensationSynch.DrivingShaftRevolutionsValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double InertiaValue
        {
            // The getter maps the stored drive value to the displayed number through the static
            // helper, and the setter maps it back; inertia and viscous friction share this
            // conversion pair.
            get { return SettingsFrictionCompensation.GetInertiaOrViscousFrictionCoeffAppValue(_frictionCompensation.InertiaValue); }
            set { _frictionCompensation.InertiaValue = SettingsFrictionCompensation.GetInertiaOrViscousFrictionCoeffDriveValue(value); }
        }
        public Brush InertiaValueColor
        {
            // Colours compare the stored drive values rather than the converted ones, so a change
            // of display units alone never alters a colour.
            get { return _frictionCompensation.InertiaValue != _frictionCompensationSynch.InertiaValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double ViscousFrictionCoeffValue
        {
            get { return SettingsFrictionCompensation.GetInertiaOrViscousFrictionCoeffAppValue(_frictionCompensation.ViscousFrictionCoeffValue); }
            set { _frictionCompensation.ViscousFrictionCoeffValue = SettingsFrictionCompensation.GetInertiaOrViscousFrictionCoeffDriveValue(value); }
        }
        public Brush ViscousFrictionCoeffValueColor
        {
            get { return _frictionCompensation.ViscousFrictionCoeffValue != _frictionCompensationSynch.ViscousFrictionCoeffValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double CoulombFrictionCoeffValue
        {
            // Unlike the inertia conversion, the Coulomb and breakaway conversions also take the
            // controller, so the displayed number depends on that controller's settings.
            get { return SettingsFrictionCompensation.GetCoulombAndBreakawayFrictionCoeffAppValue(_frictionCompensation.CoulombFrictionCoeffValue, _myMC); }
            set { _frictionCompensation.CoulombFrictionCoeffValue = SettingsFrictionCompensation.GetCoulombAndBreakawayFrictionCoeffDriveValue(value, _myMC); }
        }
        public Brush CoulombFrictionCoeffValueColor
        {
            get { return _frictionCompensation.CoulombFrictionCoeffValue != _frictionCompensationSynch.CoulombFrictionCoeffValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double BreakawayFrictionCoeffValue
        {
            get { return SettingsFrictionCompensation.GetCoulombAndBreakawayFrictionCoeffAppValue(_frictionCompensation.BreakawayFrictionCoeffValue, _myMC); }
            set { _frictionCompensation.BreakawayFrictionCoeffValue = SettingsFrictionCompensation.GetCoulombAndBreakawayFrictionCoeffDriveValue(value, _myMC); }
        }
        public Brush BreakawayFrictionCoeffValueColor
        {
            get { return _frictionCompensation.BreakawayFrictionCoeffValue != _frictionCompensationSynch.BreakawayFrictionCoeffValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public bool IsVoltageCompensationEnabled
        {
            get { return _frictionCompensation.IsVoltageCompensationEnabled; }
            set { _frictionCompensation.IsVoltageCompensationEnabled = value; }
        }
        public Brush IsVoltageCompensationEnabledColor
        {
            get { return _frictionCompensation.IsVoltageCompensationEnabled != _frictionCompensationSynch.IsVoltageCompensationEnabled ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double StartRampVoltageValue
        {
            // Both ramp voltages go through the same voltage conversion pair.
            get { return SettingsFrictionCompensation.GetVoltageAppValue(_frictionCompensation.StartRampVoltageValue); }
            set { _frictionCompensation.StartRampVoltageValue = SettingsFrictionCompensation.GetVoltageDriveValue(value); }
        }
        public Brush StartRampVoltageValueColor
        {
            get { return _frictionCompensation.StartRampVoltageValue != _frictionCompensationSynch.StartRampVoltageValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double EndRampVoltageValue
        {
            get { return SettingsFrictionCompensation.GetVoltageAppValue(_frictionCompensation.EndRampVoltageValue); }
            set { _frictionCompensation.EndRampVoltageValue = SettingsFrictionCompensation.GetVoltageDriveValue(value); }
        }
        public Brush EndRampVoltageValueColor
        {
            get { return _frictionCompensation.EndRampVoltageValue != _frictionCompensationSynch.EndRampVoltageValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double InertiaAccelerationDeadbandValue
        {
            // The conversion uses the controller's current acceleration unit, so the displayed
            // number changes with the unit while the stored value does not; the setter casts the
            // converted result to uint before storing it.
            get { return _myMC.UnitsConverter.GetAccelerationUserValue(_frictionCompensation.InertiaAccelerationDeadbandValue); }
            set { _frictionCompensation.InertiaAccelerationDeadbandValue = (uint)_myMC.UnitsConverter.GetAccelerationDriveValue(value); }
        }
        public Brush InertiaAccelerationDeadbandValueColor
        {
            get { return _frictionCompensation.InertiaAccelerationDeadbandValue != _frictionCompensationSynch.InertiaAccelerationDeadbandValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double FrictionVelocityDeadbandValue
        {
            // The velocity deadband and the breakaway threshold share the velocity conversion, so
            // both follow the current velocity unit.
            get { return _myMC.UnitsConverter.GetVelocityUserValue(_frictionCompensation.FrictionVelocityDeadbandValue); }
            set { _frictionCompensation.FrictionVelocityDeadbandValue = (uint)_myMC.UnitsConverter.GetVelocityDriveValue(value); }
        }
        public Brush FrictionVelocityDeadbandValueColor
        {
            get { return _frictionCompensation.FrictionVelocityDeadbandValue != _frictionCompensationSynch.FrictionVelocityDeadbandValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        public double BreakawayVelocityThresholdValue
        {
            get { return _myMC.UnitsConverter.GetVelocityUserValue(_frictionCompensation.BreakawayVelocityThresholdValue); }
            set { _frictionCompensation.BreakawayVelocityThresholdValue = (uint)_myMC.UnitsConverter.GetVelocityDriveValue(value); }
        }
        public Brush BreakawayVelocityThresholdValueColor
        {
            get { return _frictionCompensation.BreakawayVelocityThresholdValue != _frictionCompensationSynch.BreakawayVelocityThresholdValue ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush; }
        }
        #endregion

        #region INavigationAware / IRegionMemberLifetime

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse an existing instance for any navigation request to
            // this view.
            return true;
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter the method does nothing, and the page keeps whatever
            // controller and models it already had.
            if (navigationContext.Parameters["ID"] != null)
            {
                var mcName = (string)navigationContext.Parameters["ID"];
                MCManagerClass.Instance.CurrentDriveInfo.Name = mcName;
                _myMC = MCManagerClass.Instance.getOnlineMCByName(mcName);
                // Removing before adding keeps exactly one subscription when the page is navigated
                // to again with the same controller.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
                GetParameters();
                // After a read or write started from the toolbar, values and colours refresh here;
                // the callbacks are cleared in OnNavigatedFrom so they only reach the active page.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;
                // Loads this category's values from the dictionary into the models, then refreshes
                // so bindings show them.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.FrictionCompensation, _myMC);
                AfterReadWriteParameters();
                // RunWorkerAsync throws if the worker is already running, hence the IsBusy guard.
                if (!_bWorker.IsBusy) _bWorker.RunWorkerAsync();
                // Lets the controller stop the polling worker when settings close; removed again
                // in OnNavigatedFrom.
                _myMC.addCloseSettingDelegate(OnCloseSetting);
                }
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                // Edits are copied to the dictionary, and the tree's not-synced marker is
                // refreshed, only while the connection is up.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.FrictionCompensation, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.FrictionCompensation, _myMC), _myMC);
                }
                // The unit handler is detached even when the connection is lost.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            // CancelAsync only requests a stop; the worker sees it on its next loop pass.
            if (_bWorker.WorkerSupportsCancellation) _bWorker.CancelAsync();
            if (_myMC != null) _myMC.removeCloseSettingDelegate(OnCloseSetting);
        }
        public bool KeepAlive
        {
            get
            {
                // False makes Prism remove the view from the region on navigation away, so each
                // visit gets a new instance with its own worker.
                return false;
            }
        }
        /// <summary>
        /// Requests that the worker stop and then blocks the calling thread for 100 ms; the worker
        /// checks CancellationPending once per loop pass.
        /// </summary>
        private void OnCloseSetting()
        {
            // Close the BackgroundWorker here.
            if (_bWorker.WorkerSupportsCancellation) _bWorker.CancelAsync();
            Thread.Sleep(100);
        }
        #endregion

        #region Event Handling
        private void AfterReadWriteParameters()
        {
            UpdateParameterValues();
            UpdateParameterColors();
        }
        /// <summary>
        /// Relies on each Color property being named after its value property plus "Color", and on
        /// the model's property names matching this class's; otherwise the forwarded notifications
        /// match no binding.
        /// </summary>
        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
        }
        private void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only values are re-raised, because colours compare raw stored values that a unit
            // change does not touch.
            if ((_myMC != null) && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }
        #endregion

        #region Private Methods
        private void ResetLocalModelSettingsVariables()
        {
            // Handlers are detached before the references are dropped, so discarded models stop
            // raising events into this page.
            if (_frictionCompensation != null) _frictionCompensation.PropertyChanged -= _settings_PropertyChanged;
            if (_frictionCompensationSynch != null) _frictionCompensationSynch.PropertyChanged -= _settings_PropertyChanged;
            _frictionCompensation = null;
            _frictionCompensationSynch = null;
        }
        private void UpdateParameterValues()
        {
            // Raising ActualVelocity does not re-read it; the string changes only on the next
            // poll, so after a unit change it keeps the old-unit number for up to one poll period.
            OnPropertyChanged(() => ActualVelocity);
            OnPropertyChanged(() => VelocityUnits);
            OnPropertyChanged(() => AccelerationUnits);
            OnPropertyChanged(() => IsIntegerVelocity);
            OnPropertyChanged(() => IsIntegerAcceleration);
            OnPropertyChanged(() => IsFrictionCompensationEnabled);
            OnPropertyChanged(() => MotorShaftRevolutionsValue);
            OnPropertyChanged(() => DrivingShaftRevolutionsValue);
            OnPropertyChanged(() => InertiaValue);
            OnPropertyChanged(() => ViscousFrictionCoeffValue);
            OnPropertyChanged(() => CoulombFrictionCoeffValue);
            OnPropertyChanged(() => BreakawayFrictionCoeffValue);
            OnPropertyChanged(() => IsVoltageCompensationEnabled);
            OnPropertyChanged(() => StartRampVoltageValue);
            OnPropertyChanged(() => EndRampVoltageValue);
            OnPropertyChanged(() => InertiaAccelerationDeadbandValue);
            OnPropertyChanged(() => FrictionVelocityDeadbandValue);
            OnPropertyChanged(() => BreakawayVelocityThresholdValue);
            OnPropertyChanged(() => IsFrictionCompensationEnabled);
            OnPropertyChanged(() => IsFrictionCompensationEnabled);
            OnPropertyChanged(() => IsFrictionCompensationEnabled);
        }
        private void UpdateParameterColors()
        {
            OnPropertyChanged(() => IsFrictionCompensationEnabledColor);
            OnPropertyChanged(() => MotorShaftRevolutionsValueColor);
            OnPropertyChanged(() => DrivingShaftRevolutionsValueColor);
            OnPropertyChanged(() => InertiaValueColor);
            OnPropertyChanged(() => ViscousFrictionCoeffValueColor);
            OnPropertyChanged(() => CoulombFrictionCoeffValueColor);
            OnPropertyChanged(() => BreakawayFrictionCoeffValueColor);
            OnPropertyChanged(() => IsVoltageCompensationEnabledColor);
            OnPropertyChanged(() => StartRampVoltageValueColor);
            OnPropertyChanged(() => EndRampVoltageValueColor);
            OnPropertyChanged(() => InertiaAccelerationDeadbandValueColor);
            OnPropertyChanged(() => FrictionVelocityDeadbandValueColor);
            OnPropertyChanged(() => BreakawayVelocityThresholdValueColor);
        }
        private void GetParameters()
        {
            try
            {
                // Handlers are attached to both models so that a change in either one refreshes
                // the matching value and colour.
                _frictionCompensation = _myMC.ConfigHelper.FrictionCompensationSettings;
                _frictionCompensation.PropertyChanged += _settings_PropertyChanged;
                _frictionCompensationSynch = _myMC.ConfigHelperSync.FrictionCompensationSettings;
                _frictionCompensationSynch.PropertyChanged += _settings_PropertyChanged;
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // Any failure while attaching the models is shown as an error message instead of
                // propagating out of navigation.
                MCManagerClass.ShowError(ex.Message);
            }
        }
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is _bWorker, whose cancellation flag the loop polls.
            BackgroundWorker worker = sender as BackgroundWorker;
            // Both objects are looked up by index and subindex. If the velocity object is missing
            // the method returns without polling, and acceleration is read only when velocity
            // exists.
            var vel_mco = _myMC.getObjectByIndex("0x606C", "0x0");
            var acc_mco = _myMC.getObjectByIndex("0x2315", "0x0");
            if (vel_mco != null)
            {
                try
                {
                    // The first read happens right away so the readouts appear without a 200 ms
                    // wait; read errors are swallowed, leaving "-" or the previous value.
                    vel_mco = _myMC.readMCObjectFromNetwork(vel_mco);
                    // The raw value is taken as a 32-bit number, converted with the current unit
                    // string and formatted by ToString using the current culture.
                    ActualVelocity = _myMC.UnitsConverter.velocityNativeToUser((double)DataConverter.getNumericValue32(vel_mco.Value), VelocityUnits).ToString();
                    if (acc_mco != null)
                    {
                        acc_mco = _myMC.readMCObjectFromNetwork(acc_mco);
                        ActualAcceleration = _myMC.UnitsConverter.accelerationNativeToUser((double)DataConverter.getNumericValue32(acc_mco.Value), AccelerationUnits).ToString();
                     }
                }
                catch (Exception) { }
                var timer = new MCManager.Models.Timer();
                // Poll period in milliseconds.
                uint timerTick = 200;
                timer.getTick();
                long timerCount = timer.getTick();
                // The loop ends only through cancellation; read failures never stop it.
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    long now = timer.getTick();
                    double actual_time = timer.getEllapsedMilliseconds(timerCount, now);
                    // For example, an elapsed time of 150 ms sleeps 50 ms, while 230 ms triggers a
                    // read; exactly 200 ms is not greater, so the loop sleeps 0 ms and checks
                    // again.
                    if (actual_time > timerTick)
                    {
                        try
                        {
                            vel_mco = _myMC.readMCObjectFromNetwork(vel_mco);
                            ActualVelocity = _myMC.UnitsConverter.velocityNativeToUser((double)DataConverter.getNumericValue32(vel_mco.Value), VelocityUnits).ToString();
                            if (acc_mco != null)
                            {
                                acc_mco = _myMC.readMCObjectFromNetwork(acc_mco);
                                ActualAcceleration = _myMC.UnitsConverter.accelerationNativeToUser((double)DataConverter.getNumericValue32(acc_mco.Value), AccelerationUnits).ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // The count restarts after the reads finish, so each period is 200 ms plus
                        // the time the reads take.
                        timerCount = timer.getTick();
                    }
                    else
                    {
                        // The cast truncates the elapsed time, so 199.7 ms gives a 1 ms sleep.
                        // This branch only runs when the elapsed time is at most 200 ms, so the
                        // difference is never negative.
                        Thread.Sleep(Math.Max((int)(timerTick - (uint)actual_time), 0));
                    }
                }
            }
        }
        #endregion
    }
}
