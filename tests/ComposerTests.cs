using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MCComposer.Models;
using MCComposer.ViewModels;
using MCLIB_NET;
using MCManager.Models;
using Xunit;

namespace Tests
{
    public class ComposerTests
    {
        private static readonly MotionController Drive = new MotionController("Composer drive", MotionControllerType.Jallanex, false);

        private static IComposerFunction Step(EFunctionType type)
        {
            return FunctionFactory.Create(type, () => { }, Drive);
        }

        /// <summary>Macro 3: motor off (commented), a disabled stop, a jump to the label of the first step.</summary>
        internal static ComposerMacro NewMacro()
        {
            ComposerMacro macro = new ComposerFile("t.ximf").GetMacro(3);
            macro.Description = "three";
            MotorFunction motor = (MotorFunction)Step(EFunctionType.Motor);
            motor.Position = EMotorPosition.Off;
            motor.Comment = "off";
            motor.Label = "start";
            JumpFunction jump = (JumpFunction)Step(EFunctionType.Jump);
            jump.JumpType = EJumpFunctionType.Label;
            jump.LabelName = "start";
            IComposerFunction stop = Step(EFunctionType.Stop);
            stop.Active = false;
            foreach (IComposerFunction step in new[] { motor, stop, jump })
            {
                macro.addFunction(step, null);
            }
            return macro;
        }

        internal static string Code(EmclMacro macro)
        {
            return string.Join(" ", macro.Instructions.Where(i => i.Index != "").Select(i => i.Subindex + "=" + i.Value));
        }

        [Fact]
        public void AMacroComesBackFromBothFileFormats()
        {
            ComposerMacro macro = NewMacro();
            string dir = Path.GetTempPath();

            ComposerFileManager.Instance.SaveSingleMacroToFile(dir, "composer_test.ximf", macro);
            ComposerMacro loaded = ComposerFileManager.Instance.LoadComposerFile(dir, "composer_test.ximf", () => { }, Drive).Macros.Single();
            Assert.Equal(new ushort[] { 3 }, new[] { loaded.Number });
            Assert.Equal("three", loaded.Description);
            Assert.Equal(macro.Functions.Select(f => f.Type + f.Comment + f.Label + f.Active), loaded.Functions.Select(f => f.Type + f.Comment + f.Label + f.Active));
            Assert.Equal(EMotorPosition.Off, ((MotorFunction)loaded.Functions[0]).Position);
            Assert.Equal(EStopFunctionMode.Quickstop, ((StopFunction)loaded.Functions[1]).Mode);
            // The label jump resolves to the first step: 0x052C0440... + 0.
            Assert.Equal(Code(macro.getMacroCode()), Code(loaded.getMacroCode()));
            Assert.EndsWith("=0x52C044000000000", Code(loaded.getMacroCode()));

            new MacroFileSerializer().SaveSingleMacroToMlmFile(dir, "composer_test.mlm", macro.getMacroCode());
            List<EmclMacro> mlm = new MacroFileSerializer().LoadMacrosFromMlmFile(dir, "composer_test.mlm");
            Assert.Equal(Code(macro.getMacroCode()), Code(mlm.Single()));
            Assert.Equal("0x3", mlm[0].Instructions[0].Value);
        }

        [Fact]
        public void UndoAndRedoOfAStepEdit()
        {
            ComposerMacro macro = new ComposerFile("t.ximf").GetMacro(0);
            MotorFunction motor = (MotorFunction)Step(EFunctionType.Motor);
            macro.addFunction(motor, null);
            ((MotorFunction)macro.Functions[0]).Position = EMotorPosition.Off;
            macro.CreateUnDo();

            macro.UnDo();
            Assert.Equal(EMotorPosition.On, ((MotorFunction)macro.Functions.Single()).Position);
            macro.ReDo();
            Assert.Equal(EMotorPosition.Off, ((MotorFunction)macro.Functions.Single()).Position);

            // An edit after an undo must not change the state the next undo returns to.
            macro.UnDo();
            ((MotorFunction)macro.Functions[0]).Comment = "edited";
            macro.CreateUnDo();
            macro.UnDo();
            Assert.Equal(new[] { "" }, macro.Functions.Select(f => f.Comment ?? ""));
        }
    }

    [Collection("SimulatedDrive")]
    public class ComposerDriveTests
    {
        private class NoServices : ServiceLocatorImplBase
        {
            protected override object DoGetInstance(Type serviceType, string key) { return null; }
            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) { yield break; }
        }

        [Fact]
        public void WritingAMacroPutsItsInstructionsOnTheDrive()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
                ComposerMacro macro = ComposerTests.NewMacro();
                ServiceLocator.SetLocatorProvider(() => new NoServices());
                Telerik.Windows.Controls.DelegateCommand none = new Telerik.Windows.Controls.DelegateCommand(arg => { });
                MacroViewModel page = new MacroViewModel(null, mc, macro, none, none, none, () => { });
                // The worker of the Write button (run after the user confirms).
                typeof(MacroViewModel).GetMethod("WorkerDoDownloadMacro", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, null });

                // The drive's macro memory, slot by slot until its end marker.
                List<string> words = new List<string>();
                long i64Word;
                Assert.Equal(0u, node.WriteObject(0x2C05, 1, 2, 3));
                for (ushort slot = 0; node.WriteObject(0x2C05, 2, 2, slot) == 0 && node.ReadObject(0x2C05, 3, out i64Word) == 0 && i64Word != unchecked((long)0xFFFFFFF1FFFFFFFF); slot++)
                {
                    words.Add("0x02=" + slot + " 0x03=0x" + i64Word.ToString("X"));
                }
                Assert.Equal(ComposerTests.Code(macro.getMacroCode()).Replace("0x01=0x3 ", ""), string.Join(" ", words));
                Assert.Equal(4, words.Count);
            }
            finally
            {
                manager.removeAllControllers();
            }
        }
    }
}
