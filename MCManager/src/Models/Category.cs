namespace MCManager.Models
{
    /// <summary>
    /// The drive's setting categories: one tree node, one settings page and one read/write group each.
    /// GenericMCObjects holds the drive objects of no settings page.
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
        FrictionCompensation,
        Shunt,
        GenericMCObjects
    }
}
