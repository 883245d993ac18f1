using System;
using System.IO;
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

        private static void WithDrive(Action<MotionController> test)
        {
            try
            {
                MotionController mc = MCManagerClass.Instance.connectControllers()[0];
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                test(mc);
            }
            finally
            {
                MCManagerClass.Instance.removeAllControllers();
            }
        }

        private static long OnDrive(MotionController mc, string index, string subIndex)
        {
            return DataConverter.getNumericValue32(mc.readMCObjectFromNetwork(mc.getObjectByIndex(index, subIndex)).Value);
        }

        /// <summary>Saves the program as the IxvaVex screen does (a Program element) and loads it into the other one.</summary>
        private static void SaveAndLoad(ProgramViewModel from, ProgramViewModel to)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("Program");
                writer.WriteAttributeString("ID", from.ProjectName);
                from.SaveApplicationSettings(writer);
                writer.WriteEndElement();
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.ReadToFollowing("Program");
                to.LoadApplicationSettings(reader);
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
                P101ViewModel p101 = new P101ViewModel(mc) { E1Position = 1234, HomingOffset1 = 56 };
                p101.OutputsViewModel.IsType9Checked = true;
                p101.LoadProgram();
                Assert.Equal(3, OnDrive(mc, "0x2C10", "0x01"));
                Assert.Equal(1234, OnDrive(mc, "0x2C00", "0x1F"));

                P101ViewModel loaded = new P101ViewModel(mc);
                SaveAndLoad(p101, loaded);
                Assert.Equal(1234, loaded.E1Position);
                Assert.Equal(56, loaded.HomingOffset1);
                Assert.True(loaded.OutputsViewModel.IsType9Checked);
                Assert.Equal(0, OnDrive(mc, "0x2C10", "0x01"));
            });
        }

        [Fact]
        public void AC101FileKeepsFractionalOutputVelocities()
        {
            WithDrive(mc =>
            {
                C101ViewModel c101 = new C101ViewModel(mc);
                c101.OutputsViewModel.T2O1S1Velocity = 12.5;
                C101ViewModel loaded = new C101ViewModel(mc);
                SaveAndLoad(c101, loaded);
                Assert.Equal(12.5, loaded.OutputsViewModel.T2O1S1Velocity);
            });
        }
    }
}
