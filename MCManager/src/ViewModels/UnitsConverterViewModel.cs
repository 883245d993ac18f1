/*
 * Exposes one drive's UnitsConverter, and the unit lists to choose from, to the units window. A
 * null drive is allowed: Converter is then null and the header shows N/A.
 */
using System;
using System.Collections.Generic;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels
{
    /// <summary>
    /// The units the current drive's values are shown in; changing one tells every page through
    /// the drive's UnitsConverter.
    /// </summary>
    public class UnitsConverterViewModel : ViewModelBase
    {
        public UnitsConverterViewModel(MotionController motionController)
        {
            MotionController = motionController;
        }

        public MotionController MotionController { get; private set; }

        public UnitsConverter Converter
        {
            // Pages share the drive's own converter instance, so a unit chosen here reaches them
            // through it.
            get { return MotionController == null ? null : MotionController.UnitsConverter; }
        }

        public String WindowHeader
        {
            get { return "UNITS: " + (MotionController == null ? "N/A" : MotionController.DisplayName); }
        }

        /// <summary>
        /// The unit lists come from UnitsConverter's static members, so they are the same whichever
        /// drive is shown.
        /// </summary>
        public IEnumerable<String> PositionUnits { get { return UnitsConverter.PositionUnits; } }
        public IEnumerable<String> VelocityUnits { get { return UnitsConverter.VelocityUnits; } }
        public IEnumerable<String> AccelerationUnits { get { return UnitsConverter.AccelerationUnits; } }
        public IEnumerable<String> RotaryTorqueUnits { get { return UnitsConverter.RotaryTorqueUnits; } }
    }
}
