/*
 * Builds one drive's settings models, loads them from and stores them to the drive objects, and
 * keeps that drive's warnings list. The constructor registers each model through Add, which sets
 * this helper as the model's Owner and subscribes to its PropertyChanged. On the working copy, a
 * model change then asks the controller to check warnings again, unless a Load is running. Load
 * raises a counter around the model loads so their change notices are ignored, then asks for one
 * check itself. Store writes models back with no check, and Counterpart maps a model of the other
 * copy to this copy's model by runtime type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The settings models of one drive. A drive has two: ConfigHelper, the values being edited
    /// (from the objects' Value), and ConfigHelperSync, the values last read from or written to
    /// the drive (from the objects' SyncValue). The working copy also keeps the configuration
    /// warnings and checks them again whenever one of its settings changes.
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// Every model in the order Add registered it; Load and Store with no argument walk this
        /// list in that order, and Counterpart searches it.
        /// </summary>
        private readonly List<SettingsBase> _models = new List<SettingsBase>();
        /// <summary>
        /// Nesting depth of running Load calls; while above zero, model change notices start no
        /// warning check. Being a counter, a Load entered inside another Load leaves checks off
        /// until the outer one ends.
        /// </summary>
        private int _iLoading;

        /// <summary>
        /// bSync picks the copy: only the working copy (false) checks warnings, both on model
        /// changes and after Load.
        /// </summary>
        internal ConfigHelper(MotionController motionController, bool bSync)
        {
            Controller = motionController;
            IsSync = bSync;
            Warnings = new ObservableCollection<DriveConfigurationMessage>();
            // Each Add both records the model in _models and wires its change handler, so the
            // order of these calls is the order Load and Store use.
            MotorSettings = Add(new SettingsMotor());
            BrakeSettings = Add(new SettingsBrake());
            FeedbacksSettings = Add(new SettingsFeedbacks());
            EnableDisableSettings = Add(new SettingsEnableDisable());
            MotionLimitsSettings = Add(new SettingsMotionLimits());
            SystemProtectionSettings = Add(new SettingsSystemProtections());
            IOSettings = Add(new SettingsIO());
            ThresholdsSettings = Add(new SettingsThresholds());
            MotionSettings = Add(new SettingsMotion());
            LoopsConfigSettings = Add(new SettingsLoopsConfig());
            SourcesSettings = Add(new SettingsSources());
            CommutationSettings = Add(new SettingsCommutation());
            SensorsSettings = Add(new SettingsSensors());
            PositionLoopSettings = Add(new SettingsPositionLoop());
            VelocityLoopSettings = Add(new SettingsVelocityLoop());
            CurrentLoopSettings = Add(new SettingsCurrentLoop());
            ProfilerSettings = Add(new SettingsProfiler());
            PDOsSettings = Add(new SettingsPDOs());
            HomingSettings = Add(new SettingsHoming());
            FrictionCompensationSettings = Add(new SettingsFrictionCompensation());
            ShuntSettings = Add(new SettingsShunt());
        }

        internal MotionController Controller { get; private set; }
        internal bool IsSync { get; private set; }

        #region Models
        public SettingsMotor MotorSettings { get; private set; }
        public SettingsBrake BrakeSettings { get; private set; }
        public SettingsFeedbacks FeedbacksSettings { get; private set; }
        public SettingsEnableDisable EnableDisableSettings { get; private set; }
        public SettingsMotionLimits MotionLimitsSettings { get; private set; }
        public SettingsSystemProtections SystemProtectionSettings { get; private set; }
        public SettingsIO IOSettings { get; private set; }
        public SettingsThresholds ThresholdsSettings { get; private set; }
        public SettingsMotion MotionSettings { get; private set; }
        public SettingsLoopsConfig LoopsConfigSettings { get; private set; }
        public SettingsSources SourcesSettings { get; private set; }
        public SettingsCommutation CommutationSettings { get; private set; }
        public SettingsSensors SensorsSettings { get; private set; }
        public SettingsPositionLoop PositionLoopSettings { get; private set; }
        public SettingsVelocityLoop VelocityLoopSettings { get; private set; }
        public SettingsCurrentLoop CurrentLoopSettings { get; private set; }
        public SettingsProfiler ProfilerSettings { get; private set; }
        public SettingsPDOs PDOsSettings { get; private set; }
        public SettingsHoming HomingSettings { get; private set; }
        public SettingsFrictionCompensation FrictionCompensationSettings { get; private set; }
        public SettingsShunt ShuntSettings { get; private set; }

        /// <summary>
        /// Returns the same model, so the constructor can register and assign in one expression.
        /// </summary>
        private T Add<T>(T model) where T : SettingsBase
        {
            model.Owner = this;
            model.PropertyChanged += Model_PropertyChanged;
            _models.Add(model);
            return model;
        }
        #endregion

        #region Warnings
        public ObservableCollection<DriveConfigurationMessage> Warnings { get; private set; }

        /// <summary>
        /// Adds the warning once; a warning already in the list stays as it is.
        /// </summary>
        public void AddWarning(MessageContent messageContent, Category category)
        {
            // Duplicates are judged by MessageContent alone: a second call with the same content
            // but another category keeps the first entry and its category.
            if (!Warnings.Any(warning => warning.MessageContent == messageContent))
            {
                Warnings.Add(new DriveConfigurationMessage(messageContent, category));
            }
        }

        public void RemoveWarning(MessageContent messageContent)
        {
            // ToList copies the matches first, because removing from the collection while Where is
            // still enumerating it would throw; with no match, nothing changes.
            foreach (DriveConfigurationMessage warning in Warnings.Where(w => w.MessageContent == messageContent).ToList())
            {
                Warnings.Remove(warning);
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // During Load the per-property notices are held back, so Load runs one check at the
            // end instead of one per changed value.
            if (!IsSync && _iLoading == 0)
            {
                Controller.UpdateWarnings();
            }
        }
        #endregion

        /// <summary>
        /// Loads the models from the drive objects (all models when none are given); the warnings
        /// are checked once at the end.
        /// </summary>
        internal void Load(IEnumerable<SettingsBase> models = null)
        {
            // Lowered in finally, so a model's Load that throws still restores the counter; the
            // exception then skips the warnings check below.
            _iLoading++;
            try
            {
                foreach (SettingsBase model in models ?? _models)
                {
                    model.Load();
                }
            }
            finally
            {
                _iLoading--;
            }
            // Runs after the counter is back down, so this check is not suppressed by the Load
            // that asks for it.
            if (!IsSync)
            {
                Controller.UpdateWarnings();
            }
        }

        internal void Store(IEnumerable<SettingsBase> models = null)
        {
            // No counter here, so any PropertyChanged a model raises while storing is handled as
            // an ordinary change.
            foreach (SettingsBase model in models ?? _models)
            {
                model.Store();
            }
        }

        /// <summary>
        /// This copy's model of the same kind as a model of the other copy.
        /// </summary>
        internal SettingsBase Counterpart(SettingsBase model)
        {
            // First throws InvalidOperationException when no model has exactly that runtime type;
            // a subclass of a registered model would not match.
            return _models.First(m => m.GetType() == model.GetType());
        }
    }
}
