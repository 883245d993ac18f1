/*
 * Plugs the motion-controller settings screens into a Prism application. When the module is
 * initialized, each view type is registered in the shared Unity container under a string key, so
 * other code can create a view by asking the container for an Object with that key. The container
 * and region manager arrive through the constructor, which rejects null for either. No key
 * resolves until Initialize has run.
 */
using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using MCSettings.ViewModels;
using MCSettings.Views;
using System.Windows;

namespace MCSettings
{
    public class MCSettingsModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Both dependencies are required. A null for either throws ArgumentNullException naming
        /// that parameter, so a module is never built with one missing.
        /// </summary>
        public MCSettingsModule(IUnityContainer container, IRegionManager regionManager)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (regionManager == null)
                throw new ArgumentNullException("regionManager");

            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // Registering with Object as the source type plus a name means lookups go by key
            // alone. With no lifetime manager given, Unity builds a new view instance on each
            // resolve.
            _container.RegisterType<Object, ActuatorSettingsView>("ActuatorSettings");
            _container.RegisterType<Object, EnableDisableSettingsView>("EnableDisableSettings");
            _container.RegisterType<Object, MotionLimitsSettingsView>("MotionLimitsSettings");
            _container.RegisterType<Object, SystemProtectionsSettingsView>("SystemProtectionsSettings");
            _container.RegisterType<Object, MotorSettingsView>("MotorSettings");
            _container.RegisterType<Object, BrakeSettingsView>("BrakeSettings");
            _container.RegisterType<Object, IOSettingsView>("IOSettings");
            _container.RegisterType<Object, ThresholdsSettingsView>("ThresholdsSettings");
            _container.RegisterType<Object, MotionSettingsView>("MotionSettings");
            _container.RegisterType<Object, SourcesSettingsView>("SourcesSettings");
            _container.RegisterType<Object, CommutationSettingsView>("CommutationSettings");
            _container.RegisterType<Object, SensorDigitalEncoderView>("SensorDigitalEncoder");
            _container.RegisterType<Object, SensorAbsoluteEncoderView>("SensorAbsoluteEncoder");
            _container.RegisterType<Object, SensorDigitalHallsView>("SensorDigitalHalls");
            _container.RegisterType<Object, SensorAnalogHallsView>("SensorAnalogHalls");
            // Keys do not all follow the view name minus its suffix. This one keeps the View
            // suffix, and the control views below are keyed PositionLoop, VelocityLoop and
            // TorqueLoop, so callers must use these exact strings.
            _container.RegisterType<Object, SensorAnalogSignalView>("SensorAnalogSignalView");
            _container.RegisterType<Object, SensorSinCosView>("SensorSinCos");
            _container.RegisterType<Object, SensorTachometerView>("SensorTachometer");
            _container.RegisterType<Object, PositionControlView>("PositionLoop");
            _container.RegisterType<Object, VelocityControlView>("VelocityLoop");
            _container.RegisterType<Object, TorqueControlView>("TorqueLoop");
            _container.RegisterType<Object, ProfilerSettingsView>("ProfilerSettings");
            _container.RegisterType<Object, PDOSettingsView>("PDOSettings");
            _container.RegisterType<Object, HomingSettingsView>("HomingSettings");
            _container.RegisterType<Object, FrictionCompensationView>("FrictionCompensationSettings");
            _container.RegisterType<Object, ShuntSettingsView>("ShuntSettings");
        }
    }
}
