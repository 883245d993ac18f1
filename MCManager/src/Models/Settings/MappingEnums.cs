using MCLocalization.Resources;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models
{
    /// <summary>
    /// Functions of the general purpose inputs, with the code an input's configuration
    /// (0x2A10:n) holds for them.
    /// </summary>
    public enum GPIMappingParameter
    {
        PositiveSwitch = 1,
        NegativeSwitch,
        HomeSwitch,
        EnableMotor,
        FaultReset
    }

    /// <summary>
    /// Functions of the general purpose outputs, with the code an output's configuration
    /// (0x2A11:n) holds for them; GEN signals the internal generator, MAP_SB drives the shunt.
    /// </summary>
    public enum GPOMappingParameter
    {
        Brake = 1,
        Health,
        GEN,
        InternalLimit,
        TargetReached,
        MAP_SB
    }

    public enum PDOType
    {
        TPDO,
        RPDO
    }

    /// <summary>
    /// How a PDO is sent; a receive PDO is Synchronous or EventDriven (asynchronous).
    /// </summary>
    public enum PDOTransmissionType
    {
        [LocalizableDescription("TransmissionTypeTPDOSyncAcyclicText", typeof(ResourceTexts))]
        Synchronous,
        [LocalizableDescription("TransmissionTypeTPDOEventDrivenText", typeof(ResourceTexts))]
        EventDriven,
        [LocalizableDescription("TransmissionTypeTPDOSyncCyclicText", typeof(ResourceTexts))]
        SynchronousCyclic,
        [LocalizableDescription("TransmissionTypeTPDORTROnlyText", typeof(ResourceTexts))]
        RemoteRequestOnly
    }

    /// <summary>
    /// Buffer of the interpolated position mode (0x60C4:03).
    /// </summary>
    public enum BufferOrganization
    {
        [LocalizableDescription("BufferOrganizationFIFO", typeof(ResourceTexts))]
        FIFO,
        [LocalizableDescription("BufferOrganizationRing", typeof(ResourceTexts))]
        Ring
    }
}
