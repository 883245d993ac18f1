/*
 * Builds the full paths of the program's HTML documentation pages, each named after its section
 * and kept in a Documentation folder beside the program. The folder path is fixed once from the
 * application's base directory. Each public field is built from it once and never changes. The
 * paths are built whether or not the files exist, so callers check AreSectionLinksAvailable before
 * offering them.
 */
using System;
using System.IO;

namespace MCManager
{
    /// <summary>
    /// The program's documentation: one HTML file per section in the Documentation folder
    /// beside the program, opened with the system's handler.
    /// </summary>
    public static class DocumentationLinks
    {
        /// <summary>
        /// This must stay above the section fields, because static fields are set in textual order;
        /// moved below them, Section would get a null folder and Path.Combine would throw. Using
        /// the base directory rather than the working directory keeps the path the same however the
        /// program is started.
        /// </summary>
        private static readonly String _sFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Documentation");

        /// <summary>
        /// The pages show their section links only when the documentation is installed.
        /// </summary>
        public static bool AreSectionLinksAvailable
        {
            // Checked again on every read, so a folder added or removed while running is seen;
            // only the folder is tested, not any single page.
            get { return Directory.Exists(_sFolder); }
        }

        private static String Section(String sName)
        {
            // The name is used as given, so Section("motor") gives
            // "<base>\Documentation\motor.html".
            return Path.Combine(_sFolder, sName + ".html");
        }

        public static readonly String sCActuator = Section("actuator");
        public static readonly String sCEnableDisable = Section("enable_disable");
        public static readonly String sCLimits = Section("motion_limits");
        public static readonly String sCSystemProtections = Section("system_protections");
        public static readonly String sCMotor = Section("motor");
        public static readonly String sCBrake = Section("brake");
        public static readonly String sCIO = Section("io");
        public static readonly String sCThresholds = Section("thresholds");
        public static readonly String sCMotion = Section("motion");
        public static readonly String sCSources = Section("command_sources");
        public static readonly String sCCommutation = Section("commutation");
        public static readonly String sCDigEncoder = Section("digital_encoder");
        public static readonly String sCAbsEncoder = Section("absolute_encoder");
        public static readonly String sCDigHalls = Section("digital_halls");
        public static readonly String sCAnHalls = Section("analog_halls");
        public static readonly String sCAnSignal = Section("analog_signal");
        public static readonly String sCSinCosEncoder = Section("sincos_encoder");
        public static readonly String sCTachometer = Section("tachometer");
        public static readonly String sCLoopsPosition = Section("position_loop");
        public static readonly String sCLoopVelocity = Section("velocity_loop");
        public static readonly String sCLoopsCurrent = Section("current_loop");
        public static readonly String sCProfiler = Section("profiler");
        public static readonly String sCPDO = Section("pdo_mapping");
        public static readonly String sCHoming = Section("homing");
        public static readonly String sCGenericAppDocumentation = Section("generic_application");
        public static readonly String sCComposer = Section("composer");
        public static readonly String sCDriveFaultsDocumentation = Section("drive_faults");
    }
}
