/*
 * Byte-sized register categories that choose axis titles and unit conversions for scope values.
 */
namespace MCTools.Models {
    public enum RegisterType : byte {
        Regular, 
        Motion,
        Position,
        Velocity,
        Acceleration,
        Torque,
        Current
    }
}
