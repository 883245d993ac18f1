using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.InteropServices;

namespace MCLIB_NET
{
    /// <summary>
    /// Capability flags are read live from native code. The supported-item lists are plain managed
    /// fields.
    /// </summary>
    public class DriveCapabilities
    {
        /// <summary>
        /// The only member that native reads go through. It must be non-null before any Boolean
        /// property is read.
        /// </summary>
        unsafe private MCLIB.DriveCapabilities* _driveCapabilities;

        /// <summary>
        /// The constructor fills these lists from the native capabilities.
        /// </summary>
        private List<EFeedbacksManaged> _supportedFeedbacks;
        private List<ECommunicationInterfacesManaged> _supportedCommunicationInterfaces;
        private List<EDriveModesManaged> _supportedDriveModes;
        private List<ECommandSourcesManaged> _supportedCommandSources;
        private List<EMotorTypesManaged> _supportedMotorTypes;

        //======================= private =======================

        //======================= protected =======================

        //======================= internal =======================
        unsafe internal DriveCapabilities(MCLIB.DriveCapabilities** driveCapabilities)
        {
            this._driveCapabilities = *driveCapabilities;

            _supportedFeedbacks = MCLIB.DriveCapabilitiesPrimitivesWrapper.getSupportedFeedbacks(_driveCapabilities).Select(i => (EFeedbacksManaged)i).ToList();
            _supportedCommunicationInterfaces = MCLIB.DriveCapabilitiesPrimitivesWrapper.getSupportedCommunicationInterfaces(_driveCapabilities).Select(i => (ECommunicationInterfacesManaged)i).ToList();
            _supportedDriveModes = MCLIB.DriveCapabilitiesPrimitivesWrapper.getSupportedDriveModes(_driveCapabilities).Select(i => (EDriveModesManaged)i).ToList();
            _supportedCommandSources = MCLIB.DriveCapabilitiesPrimitivesWrapper.getSupportedCommandSources(_driveCapabilities).Select(i => (ECommandSourcesManaged)i).ToList();
            _supportedMotorTypes = MCLIB.DriveCapabilitiesPrimitivesWrapper.getSupportedMotorTypes(_driveCapabilities).Select(i => (EMotorTypesManaged)i).ToList();
        }

        //======================= Properties =======================

        /// <summary>
        /// Returns true if node is shipped with fixed HW (node id is defined from HW).
        /// </summary>
        unsafe public Boolean IsNodeIdFixedByHW
        {
            // Return is marshalled as a one-byte boolean to match the native bool.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Each access queries native code, so repeated reads can differ if the node
                // changes.
                return MCLIB.DriveCapabilitiesPrimitivesWrapper.bIsNodeIdFixedByHW(_driveCapabilities);
            }
        }

        /// <summary>
        /// Returns true if node supports non volatile memory.
        /// </summary>
        unsafe public Boolean HasNonVolatileMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MCLIB.DriveCapabilitiesPrimitivesWrapper.bHasNonVolatileMemory(_driveCapabilities);
            }
        }

        /// <summary>
        /// Returns true if node has a brake
        /// </summary>
        unsafe public Boolean HasBrake
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MCLIB.DriveCapabilitiesPrimitivesWrapper.bHasBrake(_driveCapabilities);
            }
        }

        /// <summary>
        /// Returns true if drive supports configuration of digital encoder.
        /// </summary>
        unsafe public Boolean CanConfigureDigitalEncoder
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MCLIB.DriveCapabilitiesPrimitivesWrapper.bCanConfigureDigitalEncoder(_driveCapabilities);
            }
        }

        /// <summary>
        /// Returns true if drive supports configuration of digital halls.
        /// </summary>
        unsafe public Boolean CanConfigureDigitalHalls
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MCLIB.DriveCapabilitiesPrimitivesWrapper.bCanConfigureDigitalHalls(_driveCapabilities);
            }
        }

        /// <summary>
        /// Returns all supported feedbacks
        /// </summary>
        public List<EFeedbacksManaged> SupportedFeedbacks
        {
            // This returns the live list instance, not a copy. Caller changes alter what later
            // callers see.
            get { return _supportedFeedbacks; }
        }

        /// <summary>
        /// Returns all supported communication interfaces
        /// </summary>
        public List<ECommunicationInterfacesManaged> SupportedCommunicationInterfaces
        {
            // Same shared-instance rule as SupportedFeedbacks.
            get { return _supportedCommunicationInterfaces; }
        }

        /// <summary>
        /// Returns all supported drive modes
        /// </summary>
        public List<EDriveModesManaged> SupportedDriveModes
        {
            // Shared list instance, not copied on read.
            get { return _supportedDriveModes; }
        }

        /// <summary>
        /// Returns all supported command sources
        /// </summary>
        public List<ECommandSourcesManaged> SupportedCommandSources
        {
            // Shared list instance, not copied on read.
            get { return _supportedCommandSources; }
        }

        /// <summary>
        /// Returns all supported motor types
        /// </summary>
        public List<EMotorTypesManaged> SupportedMotorTypes
        {
            // Shared list instance, not copied on read.
            get { return _supportedMotorTypes; }
        }


        //======================= Function =======================
    }
}
