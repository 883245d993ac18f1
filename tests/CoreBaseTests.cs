/*
 * Tests of the core's drive-independent parts. They cover text-to-number parsing and range
 * clamping in DataConverter, enum descriptions from the resource texts, per-drive object
 * dictionaries looked up by hex or decimal index, the application parameters and the user settings
 * file, and the units converter. CoreIdentityTests connects the simulated drives instead, so it
 * joins the SimulatedDrive collection. It sets MCLIB_SIM_NODES around the connect and restores the
 * variable and removes the drives afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MCLocalization.Resources;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using Xunit;

namespace Tests
{
    public class CoreBaseTests
    {
        [Fact]
        public void ObjectValuesParseByType()
        {
            // Text starting with "0x" is read as hex and other text as decimal, so both lines give
            // the same number.
            Assert.Equal(0x6041u, DataConverter.getNumericValueU32("0x6041"));
            Assert.Equal(24641u, DataConverter.getNumericValueU32("24641"));
            // Signed getters keep the hex bit pattern: 0xFFFF as a 16-bit signed value is -1,
            // while the unsigned getter returns 65535.
            Assert.Equal(-1, DataConverter.getNumericValue16("0xFFFF"));
            Assert.Equal((ushort)65535, DataConverter.getNumericValueU16("0xFFFF"));
            Assert.Equal(-40000, DataConverter.getNumericValue32("-40000"));
            Assert.Equal((sbyte)-3, "-3".getNumericValue8());
            Assert.Equal(0x602C004000000004UL, DataConverter.getNumericValueU64("0x602C004000000004"));
            // checkBoundaries clamps to the type's range: 1000 is above UNSIGNED8's top, so it
            // becomes 255.
            Assert.Equal(255u, DataConverter.checkBoundaries(1000, DataTypeValue.UNSIGNED8));
        }

        [Fact]
        public void EnumTextsComeFromTheResourceTexts()
        {
            Assert.Equal(ResourceTexts.CurrentPosition, HomingMethods.HomePosition.GetLocalizedDescription());
            // An enum value without a resource text comes back as its own name.
            Assert.Equal("Reserved15", HomingMethods.Reserved15.GetLocalizedDescription());
        }

        [Fact]
        public void DriveObjectsAreFoundByHexAndDecimalIndex()
        {
            MotionController mc = new MotionController("Drive 1", MotionControllerType.MC7X, true);
            // The same object is found by hex text ("0x6041", "0x0") and by decimal text ("24641",
            // "0"); Assert.Same checks that it is the same instance, not a copy.
            MCObject statusword = mc.getObjectByIndex("0x6041", "0x0");
            Assert.Equal("Statusword", statusword.Name);
            Assert.Same(statusword, mc.getObjectByIndex("24641", "0"));
            // An index the dictionary lacks gives null rather than an exception.
            Assert.Null(mc.getObjectByIndex("0x5FFF", "0x00"));
            Assert.Equal(8, mc.getObjectByIndex("0x1003", "0x00").SubNumber);
            // A record such as 0x1018 has a parent name, while a plain variable such as 0x6041
            // gives String.Empty.
            Assert.Equal("Identity object", mc.getParentObjectName("0x1018"));
            Assert.Equal(String.Empty, mc.getParentObjectName("0x6041"));

            // Each drive has its own objects.
            MotionController other = new MotionController("Drive 2", MotionControllerType.MC7X, true);
            // Each MotionController builds its own dictionary, so a value set on one drive leaves
            // the other's object at "0".
            statusword.Value = "0x0237";
            Assert.Equal("0", other.getObjectByIndex("0x6041", "0x00").Value);
        }

        [Fact]
        public void ApplicationParametersAreRead()
        {
            // GetValue returns typed objects (string, List<string>, bool), so the asserts cast or
            // compare boxed values.
            ConfigParametersManager.Instance.LoadConfigurationParameters();
            Assert.Equal("VisualStudio2013", ConfigParametersManager.Instance.GetValue("theme"));
            Assert.Equal("MotionLab", ConfigParametersManager.Instance.GetValue("app_name_text"));
            Assert.Contains("en-US", (List<string>)ConfigParametersManager.Instance.GetValue("supported_languages"));
            Assert.Equal(false, ConfigParametersManager.Instance.GetValue("serial_rs232_active"));
        }

        [Fact]
        public void UserSettingsSurviveSaveAndReload()
        {
            // The real settings file is kept as bytes so that the finally block can put it back.
            string path = ConfigurationManager.FilePath;
            byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                ConfigurationManager.Instance.SetValue("HARDWARE_ENABLED", true);
                ConfigurationManager.Instance.SetValue("MacrosPollingTime", 350u);
                ConfigurationManager.Instance.SaveConfiguration();

                // A new instance reads the file, as the next start of the program does.
                ConfigurationManager reloaded = (ConfigurationManager)Activator.CreateInstance(typeof(ConfigurationManager), true);
                // Activator with nonPublic true calls the private constructor, so this instance
                // reads the saved file and not the singleton's memory.
                Assert.True((Boolean)reloaded.GetValue("HARDWARE_ENABLED"));
                Assert.Equal(350u, reloaded.GetValue("MacrosPollingTime"));
            }
            finally
            {
                // If no file existed before the test, the one it saved is deleted.
                if (before != null) File.WriteAllBytes(path, before); else File.Delete(path);
            }
        }

        [Fact]
        public void UnitsRoundTripThroughDriveUnits()
        {
            MotionController mc = new MotionController("Drive 1", MotionControllerType.MC7X, true);
            // 0x608F sub 1 over sub 2 gives 10000 / 4 = 2500 drive units per revolution.
            mc.getObjectByIndex("0x608F", "0x01").SyncValue = "10000";
            mc.getObjectByIndex("0x608F", "0x02").SyncValue = "4";
            mc.UnitsConverter.PositionUnit = "deg";
            mc.UnitsConverter.VelocityUnit = "rpm";
            mc.UnitsConverter.RotaryTorqueUnit = "mNm";

            // With 2500 units per revolution, 90 deg (a quarter turn) is 2500 / 4 = 625.
            Assert.Equal(625.0, mc.UnitsConverter.GetPositionDriveValue(90.0));
            Assert.Equal(90.0, mc.UnitsConverter.GetPositionUserValue(625.0));
            // 120 rpm is 2 revolutions per second, and 2 × 2500 = 5000.
            Assert.Equal(5000u, mc.UnitsConverter.GetVelocityDriveValue(120.0));
            // The comparison allows rounding from the floating-point division, to 9 decimal
            // places.
            Assert.Equal(120.0, mc.UnitsConverter.GetVelocityUserValue(5000), 9);
            // 250 mNm of a 500 mNm rated torque is 500 per mille.
            Assert.Equal((short)500, mc.UnitsConverter.GetTorqueDriveValue(250.0));
            Assert.Equal(250.0, mc.UnitsConverter.GetTorqueUserValue(500));
            Assert.False(mc.UnitsConverter.IsIntegerPosition());
        }
    }

    /// <summary>What the core reads of a drive when it is added: its identity, and the type it takes from it.</summary>
    [Collection("SimulatedDrive")]
    public class CoreIdentityTests
    {
        [Fact]
        public void EachDriveTakesItsTypeFromItsProductCode()
        {
            // The old value is kept so the finally block can restore it.
            string sNodes = Environment.GetEnvironmentVariable("MCLIB_SIM_NODES");
            // Three simulated nodes, one for each expected drive type.
            Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", "3");
            try
            {
                List<MotionController> drives = MCManagerClass.Instance.connectControllers();
                // The drives come back in node order, and each drive's type is set by what the
                // core reads from it.
                Assert.Equal(new[] { MotionControllerType.MC7X, MotionControllerType.DigitalIN4P, MotionControllerType.Jallanex }, drives.Select(mc => mc.Type).ToArray());
                // A drive opened from a file keeps the catalog's identity, of no model known: taken as an MC7X.
                Assert.Equal(MotionControllerType.MC7X, MCManagerClass.Instance.openOfflineController("Drive file").Type);
            }
            finally
            {
                // A null saved value removes the variable again, as SetEnvironmentVariable does
                // with null.
                Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", sNodes);
                MCManagerClass.Instance.removeAllControllers();
            }
        }
    }
}
