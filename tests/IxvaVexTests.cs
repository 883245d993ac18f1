using System;
using System.IO;
using System.Linq;
using System.Xml;
using IxvaVex.ViewModels;
using MCLIB_NET;
using MCManager.Models;
using Xunit;

namespace Tests
{
    /// <summary>The IxvaVex programs against the simulated drive: loaded to the drive, saved to and loaded from XML.</summary>
    [Collection("SimulatedDrive")]
    public class IxvaVexTests
    {
        public IxvaVexTests()
        {
            // The programs read config/Parameters.xml from the current folder, as beside the program.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Runs the test on the simulated bus's node of that number (2: a DigitalIN4P drive, 3: a Jallanex drive).</summary>
        private static void WithDrive(Action<MotionController> test, int iNode = 1)
        {
            string sNodes = Environment.GetEnvironmentVariable("MCLIB_SIM_NODES");
            Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", iNode.ToString());
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[iNode - 1];
                MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;   // the custom application's window is the current drive's
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                test(mc);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MCLIB_SIM_NODES", sNodes);
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        private static long OnDrive(MotionController mc, string index, string subIndex)
        {
            return DataConverter.getNumericValue32(mc.readMCObjectFromNetwork(mc.getObjectByIndex(index, subIndex)).Value);
        }

        /// <summary>
        /// Saves as the IxvaVex SAVE does (the Program element, then the toolbar adds the drive's section
        /// to the file) and loads as its LOAD does (the Program element into the other program; the
        /// toolbar gets what follows the first line holding its end tag, less that line's first ten
        /// characters). <paramref name="between"/> runs between the two.
        /// </summary>
        private static void SaveAndLoad(ProgramViewModel from, ProgramViewModel to, Action between = null)
        {
            string file = Path.GetTempFileName();
            try
            {
                using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Program");
                    writer.WriteAttributeString("ID", from.ProjectName);
                    from.SaveApplicationSettings(writer);
                    writer.WriteEndElement();
                }
                Toolbar.Instance.SaveFileCommand.Execute(file);
                between?.Invoke();
                using (XmlReader reader = XmlReader.Create(file))
                {
                    reader.ReadToFollowing("Program");
                    to.LoadApplicationSettings(reader);
                }
                string[] lines = File.ReadAllLines(file);
                int end = Array.FindIndex(lines, line => line.Contains("</Program>"));
                File.WriteAllLines(file, end < 0 ? new string[0] : new[] { lines[end].Remove(0, "</Program>".Length) }.Concat(lines.Skip(end + 1)));
                Toolbar.Instance.LoadFileCommand.Execute(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AConveyorBeltLoadsItsV101ProgramToTheDriveAndKeepsItsProjectInItsFile()
        {
            WithDrive(mc =>
            {
                ConveyorBeltPWMViewModel belt = new ConveyorBeltPWMViewModel(mc);
                V101ViewModel v101 = new V101ViewModel(mc) { IsInput5_PWM = true };
                v101.OutputsViewModel.IsType1Checked = false;
                v101.OutputsViewModel.IsType2Checked = true;
                belt.RelatedExpertProgramViewModel = v101;

                belt.RelatedExpertProgramViewModel.LoadProgram();
                Assert.Equal(2, OnDrive(mc, "0x2C10", "0x01"));
                Assert.Equal(2, OnDrive(mc, "0x2C00", "0x01"));
                Assert.Equal(2, OnDrive(mc, "0x2C00", "0x15"));

                ConveyorBeltPWMViewModel loaded = new ConveyorBeltPWMViewModel(mc) { ProjectName = "" };
                SaveAndLoad(belt, loaded);
                Assert.Equal("V101", loaded.ProjectName);
            });
        }

        [Fact]
        public void AnExpertProgramIsLoadedToTheDriveAndItsSettingsComeBackFromItsFile()
        {
            WithDrive(mc =>
            {
                mc.writeMCObjectToNetworkConfirmed("0x2101", "0x02", "48500");   // a warning level of 48.5 V
                uint u32Torque = mc.ConfigHelper.MotorSettings.MotorRatedTorque + 10;
                P101ViewModel p101 = new P101ViewModel(mc) { E1Position = 1234, HomingOffset1 = 56, ApproachSpeed = 60, ContinuousTorque = u32Torque, IsShuntEnabled = true, IsShuntDisabled = false };
                p101.OutputsViewModel.IsType9Checked = true;
                P101ViewModel loaded = new P101ViewModel(mc) { IsShuntDisabled = true };   // showing the shunt off
                p101.LoadProgram();
                Assert.Equal(3, OnDrive(mc, "0x2C10", "0x01"));
                Assert.Equal(1234, OnDrive(mc, "0x2C00", "0x1F"));
                Assert.Equal(48500, OnDrive(mc, "0x2101", "0x02"));

                SaveAndLoad(p101, loaded);
                Assert.Equal(1234, loaded.E1Position);
                Assert.Equal(56, loaded.HomingOffset1);
                Assert.Equal(60, loaded.ApproachSpeed);
                Assert.Equal(u32Torque, loaded.ContinuousTorque);
                Assert.False(loaded.IsShuntDisabled);
                Assert.True(loaded.OutputsViewModel.IsType9Checked);
                Assert.Equal(0, OnDrive(mc, "0x2C10", "0x01"));
            }, 2);
        }

        [Fact]
        public void WormGearProportionalLoadsItsP201ProgramAndKeepsItsSettingsInItsFile()
        {
            WithDrive(mc =>
            {
                // Joined as its screen joins them: the P201 expert program, given the monitoring shown beside it.
                WormGearProportionalViewModel worm = new WormGearProportionalViewModel(mc) { Stroke = 50, OffsetPosition1 = 0.5 };
                worm.RelatedExpertProgramViewModel = new P201ViewModel(mc) { monitoringViewModel = new MonitoringViewModel(mc) };
                worm.RelatedExpertProgramViewModel.LoadProgram();
                Assert.Equal(9, OnDrive(mc, "0x2C10", "0x01"));
                Assert.Equal((long)Math.Round(50 * worm.MechanicalRatioNumerator / worm.MechanicalRatioDenominator * 4096 / worm.ScrewStep), OnDrive(mc, "0x2C00", "0x28"));
                // Half a millimetre's offset, in counts: 0.5 × 2 / 1 × 4096 / 2.
                Assert.Equal(2048, OnDrive(mc, "0x2C00", "0x0B"));

                WormGearProportionalViewModel loaded = new WormGearProportionalViewModel(mc);
                SaveAndLoad(worm, loaded);
                Assert.Equal(50, loaded.Stroke);
            });
        }

        [Fact]
        public void Valve4PositionsTurnsItsLoadButtonsOffWhenTheValveTorqueGoesOverItsLimit()
        {
            WithDrive(mc =>
            {
                Valve4PositionsViewModel valve = new Valve4PositionsViewModel(mc) { HomingTorque = 10000 };   // 2 × 10000 × 50 / 1000: at the limit
                bool bEnabled = valve.AreLoadProgramAndExpertModeButtonsEnabled;
                // As the screen's bindings do: each property raised is read then.
                valve.PropertyChanged += (s, e) =>
                {
                    object value = typeof(Valve4PositionsViewModel).GetProperty(e.PropertyName).GetValue(valve);
                    if (e.PropertyName == "AreLoadProgramAndExpertModeButtonsEnabled")
                    {
                        bEnabled = (bool)value;
                    }
                };
                Assert.True(bEnabled);
                valve.RatioValveMotor = 60;
                Assert.False(bEnabled);
            });
        }

        [Fact]
        public void ThePeristalticPumpsFileHandsTheToolbarTheDrivesSection()
        {
            WithDrive(mc =>
            {
                PeristalticPumpViewModel pump = new PeristalticPumpViewModel(mc);
                pump.RelatedExpertProgramViewModel = new V201ViewModel(mc);
                pump.RelatedExpertProgramViewModel.LoadProgram();
                Assert.Equal(11, OnDrive(mc, "0x2C10", "0x01"));

                // The drive's output type comes back from the file's drive section.
                MCObject output = mc.getObjectByIndex("0x2C00", "0x01");
                SaveAndLoad(pump, new PeristalticPumpViewModel(mc), () => output.Value = "0");
                Assert.Equal("11", output.Value);
            }, 3);
        }
    }
}
