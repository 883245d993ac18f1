namespace MCManager.Models
{
    /// <summary>
    /// The drive's setting categories: one tree node, one settings page and one read/write group each.
    /// </summary>
    public enum Category
    {
        Actuator,
        EnableDisable,
        MotionLimits,
        SystemProtections,
        Motor,
        Brake,
        IO,
        MotionThresholds,
        Motion,
        CommandSource,
        Commutation,
        DigitalEncoder,
        SSIAbsoluteEncoder,
        DigitalHalls,
        AnalogHalls,
        AnalogSignal,
        SinCosEncoder,
        Tachometer,
        PositionLoop,
        VelocityLoop,
        CurrentLoop,
        Profiler,
        PDO,
        Homing,
        FrictionCompensation
    }
}
