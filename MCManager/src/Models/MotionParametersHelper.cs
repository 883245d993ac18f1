/*
 * Decides, for each setting of the motion chain, whether it should be offered for editing. Most
 * checks combine the drive's current operation mode with whether the drive reports a
 * representative object (index and sub-index as hex text) as writable. A setting is configurable
 * only when both hold. The private helpers group the modes: open loop (scalar or vector), profiled
 * (profile position, velocity, torque and homing), and position or velocity as SettingsMotion
 * classifies them. Nothing is cached, so each call reflects the mode and settings at that moment.
 */
using System;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// Which parts of the motion chain the user can set up: a part is configurable when the
    /// drive has its objects (writable) and the mode of operation uses it.
    /// </summary>
    public static class MotionParametersHelper
    {
        /// <summary>
        /// The mode is read through ConfigHelper.MotionSettings on each call, so both must be set
        /// before any check runs.
        /// </summary>
        private static OperationMode Mode(MotionController motionController)
        {
            return motionController.ConfigHelper.MotionSettings.OperationMode;
        }

        private static bool IsOpenLoop(MotionController motionController)
        {
            return Mode(motionController) == OperationMode.OpenLoopScalar || Mode(motionController) == OperationMode.OpenLoopVector;
        }

        private static bool IsProfiled(MotionController motionController)
        {
            OperationMode mode = Mode(motionController);
            // Homing counts as profiled, so the profiler settings are offered while homing too.
            return mode == OperationMode.ProfilePosition || mode == OperationMode.ProfileVelocity || mode == OperationMode.ProfileTorque || mode == OperationMode.Homing;
        }

        private static bool IsPosition(MotionController motionController) { return SettingsMotion.IsPositionOperationMode(Mode(motionController)); }
        private static bool IsVelocity(MotionController motionController) { return SettingsMotion.IsVelocityOperationMode(Mode(motionController)); }

        #region Parts of the chain
        public static bool IsTargetsSourceConfigurable(MotionController motionController)
        {
            // Depends only on the object being writable, not on the mode.
            return motionController.IsWritable("0x2430", "0x00");
        }

        public static bool AreThresholdsConfigurable(MotionController motionController)
        {
            // The following error window object stands for the whole thresholds group.
            return !IsOpenLoop(motionController) && motionController.IsWritable("0x6065", "0x00");
        }

        public static bool IsProfilerConfigurable(MotionController motionController)
        {
            // The profile acceleration object stands for the profiler group.
            return IsProfiled(motionController) && motionController.IsWritable("0x6083", "0x00");
        }

        public static bool AreLimitsConfigurable(MotionController motionController)
        {
            // Same rule and object as IsMinMaxTorqueConfigurable, so the two always agree.
            return !IsOpenLoop(motionController) && motionController.IsWritable("0x60e0", "0x00");
        }

        /// <summary>
        /// The position loop runs in position modes, and in velocity modes set to use it.
        /// </summary>
        public static bool IsPositionLoopConfigurable(MotionController motionController)
        {
            // Compares with the exact text "Yes". In a velocity mode whose setting holds any other
            // text this is false, even when 0x2500:01 is writable.
            return motionController.IsWritable("0x2500", "0x01") && (IsPosition(motionController) ||
                   (IsVelocity(motionController) && motionController.ConfigHelper.LoopsConfigSettings.VelocityModeUsePositionLoopValue == "Yes"));
        }

        public static bool IsVelocityLoopConfigurable(MotionController motionController)
        {
            // Configurable in position and velocity modes only, not in modes SettingsMotion counts
            // as neither.
            return motionController.IsWritable("0x2501", "0x01") && (IsPosition(motionController) || IsVelocity(motionController));
        }

        public static bool IsTorqueLoopConfigurable(MotionController motionController)
        {
            // Offered in every closed-loop mode, torque modes included.
            return !IsOpenLoop(motionController) && motionController.IsWritable("0x2502", "0x01");
        }

        /// <summary>
        /// Position and velocity modes may skip the torque loop.
        /// </summary>
        public static bool IsTorqueLoopEnableConfigurable(MotionController motionController)
        {
            // Sub-index 2 of 0x2506; sub-index 1 of the same record gates the position-loop choice
            // below.
            return motionController.IsWritable("0x2506", "0x02") && (IsPosition(motionController) || IsVelocity(motionController));
        }

        public static bool IsUsePositionLoopForVelocityModesConfigurable(MotionController motionController)
        {
            // Only velocity modes can choose to use the position loop; IsPositionLoopConfigurable
            // reads that choice.
            return motionController.IsWritable("0x2506", "0x01") && IsVelocity(motionController);
        }

        public static bool CouldPositionControlBeConfigurable(MotionController motionController)
        {
            // Mode only; no object is checked for writability.
            return IsPosition(motionController) || IsVelocity(motionController);
        }

        public static bool IsSystemPolarityConfigurable(MotionController motionController)
        {
            // Polarity does not depend on the mode.
            return motionController.IsWritable("0x607e", "0x00");
        }
        #endregion

        #region Limits and profile
        public static bool IsMinMaxPositionConfigurable(MotionController motionController)
        {
            // Checked through sub-index 1 of 0x607d.
            return IsPosition(motionController) && motionController.IsWritable("0x607d", "0x01");
        }

        public static bool IsMaxProfilerVelocityConfigurable(MotionController motionController)
        {
            return IsProfiled(motionController) && motionController.IsWritable("0x607f", "0x00");
        }

        public static bool IsMaxProfilerAccelerationAndDecelerationConfigurable(MotionController motionController)
        {
            return IsProfiled(motionController) && motionController.IsWritable("0x60c5", "0x00");
        }

        public static bool IsMinMaxTorqueConfigurable(MotionController motionController)
        {
            return !IsOpenLoop(motionController) && motionController.IsWritable("0x60e0", "0x00");
        }

        public static bool IsMaxTorqueAtCteSpeedConfigurable(MotionController motionController)
        {
            return !IsOpenLoop(motionController) && motionController.IsWritable("0x6072", "0x00");
        }

        public static bool IsProfileVelocityConfigurable(MotionController motionController)
        {
            OperationMode mode = Mode(motionController);
            // Narrower than IsProfiled: ProfileVelocity and ProfileTorque are excluded.
            return (mode == OperationMode.ProfilePosition || mode == OperationMode.Homing) && motionController.IsWritable("0x6081", "0x00");
        }

        public static bool IsProfileAccelerationAndDecelerationConfigurable(MotionController motionController)
        {
            // Same object as IsProfilerConfigurable but without ProfileTorque. In ProfileTorque
            // the profiler is offered while acceleration is not, and the torque slope below is
            // offered instead.
            return IsProfiled(motionController) && Mode(motionController) != OperationMode.ProfileTorque && motionController.IsWritable("0x6083", "0x00");
        }

        public static bool IsTorqueSlopeConfigurable(MotionController motionController)
        {
            // Offered only in ProfileTorque.
            return Mode(motionController) == OperationMode.ProfileTorque && motionController.IsWritable("0x6087", "0x00");
        }
        #endregion

        #region Thresholds
        /// <summary>
        /// The position thresholds need a position mode.
        /// </summary>
        public static bool IsPositionWindowConfigurable(MotionController motionController) { return IsPosition(motionController) && motionController.IsWritable("0x6067", "0x00"); }
        public static bool IsPositionWindowTimeConfigurable(MotionController motionController) { return IsPosition(motionController) && motionController.IsWritable("0x6068", "0x00"); }
        /// <summary>
        /// Uses the same object that gates AreThresholdsConfigurable.
        /// </summary>
        public static bool IsFollowingErrorWindowConfigurable(MotionController motionController) { return IsPosition(motionController) && motionController.IsWritable("0x6065", "0x00"); }
        public static bool IsFollowingErrorTimeoutConfigurable(MotionController motionController) { return IsPosition(motionController) && motionController.IsWritable("0x6066", "0x00"); }
        /// <summary>
        /// The velocity window needs a velocity mode, while the velocity threshold below needs only
        /// closed loop.
        /// </summary>
        public static bool IsVelocityWindowConfigurable(MotionController motionController) { return IsVelocity(motionController) && motionController.IsWritable("0x606d", "0x00"); }
        public static bool IsVelocityWindowTimeConfigurable(MotionController motionController) { return IsVelocity(motionController) && motionController.IsWritable("0x606e", "0x00"); }
        public static bool IsVelocityThresholdConfigurable(MotionController motionController) { return !IsOpenLoop(motionController) && motionController.IsWritable("0x606f", "0x00"); }
        public static bool IsVelocityThresholdTimeConfigurable(MotionController motionController) { return !IsOpenLoop(motionController) && motionController.IsWritable("0x6070", "0x00"); }
        /// <summary>
        /// Sub-index 1 of 0x2510 is the torque window; sub-index 2 is its time.
        /// </summary>
        public static bool IsTorqueWindowConfigurable(MotionController motionController) { return SettingsMotion.IsTorqueOperationMode(Mode(motionController)) && motionController.IsWritable("0x2510", "0x01"); }
        public static bool IsTorqueWindowTimeConfigurable(MotionController motionController) { return SettingsMotion.IsTorqueOperationMode(Mode(motionController)) && motionController.IsWritable("0x2510", "0x02"); }
        #endregion
    }
}
