using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MCComposer.Models;
using MCComposer.ViewModels;
using MCLIB_NET;
using MCManager.Models;
using MCManager.ViewModels;
using Microsoft.Practices.Prism.Regions;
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

        /// <summary>
        /// Macro 3: a jump to "tgt", force, position (both switched to a register after they were made), a disabled
        /// stop, motor off (commented, labelled "tgt"), profile force on a register.
        /// </summary>
        internal static ComposerMacro NewMacro()
        {
            ComposerMacro macro = new ComposerFile("t.ximf").GetMacro(3);
            macro.Description = "three";
            JumpFunction jump = (JumpFunction)Step(EFunctionType.Jump);
            jump.JumpType = EJumpFunctionType.Label;
            jump.LabelName = "tgt";
            ForceFunction force = (ForceFunction)Step(EFunctionType.Force);
            force.TargetForceMethod = EForceFunctionTargetForce.Variable;
            force.RegisterForceIndex = "0x6077";
            PositionFunction position = (PositionFunction)Step(EFunctionType.Position);
            position.TargetPositonMethod = EPositionFunctionTargetPositon.Variable;
            IComposerFunction stop = Step(EFunctionType.Stop);
            stop.Active = false;
            MotorFunction motor = (MotorFunction)Step(EFunctionType.Motor);
            motor.Position = EMotorPosition.Off;
            motor.Comment = "off";
            motor.Label = "tgt";
            ProfileForceFuncion profile = (ProfileForceFuncion)Step(EFunctionType.ProfileForce);
            profile.TargetForceMethod = EForceFunctionTargetForce.Variable;
            profile.RegisterForceIndex = "0x6077";
            foreach (IComposerFunction step in new[] { jump, force, position, stop, motor, profile })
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
            Assert.Equal(EMotorPosition.Off, ((MotorFunction)loaded.Functions[4]).Position);
            Assert.Equal(EStopFunctionMode.Quickstop, ((StopFunction)loaded.Functions[3]).Mode);
            // The force steps keep their register (0x6077:00), so the code is the same word for word.
            Assert.Equal("Variable0x6077", ((ForceFunction)loaded.Functions[1]).TargetForceMethod + ((ForceFunction)loaded.Functions[1]).RegisterForceIndex);
            Assert.Equal("Variable0x6077", ((ProfileForceFuncion)loaded.Functions[5]).TargetForceMethod + ((ProfileForceFuncion)loaded.Functions[5]).RegisterForceIndex);
            Assert.Equal(Code(macro.getMacroCode()), Code(loaded.getMacroCode()));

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

            // The macro's page is closed after an undo and opened again (it clears the history, then keeps the steps).
            macro.ClearMemento();
            macro.CreateUnDo();
            ((MotorFunction)macro.Functions[0]).Comment = "reopened";
            macro.CreateUnDo();
            macro.UnDo();
            Assert.Equal(new[] { "" }, macro.Functions.Select(f => f.Comment ?? ""));
        }

        [Fact]
        public void NegativeConstantsElseBranchesAndConditionalWaitsCompileToTheirWords()
        {
            // Acc += -1: the constant fills the word's low 32 bits and leaves its command intact.
            SetVariableFunction set = (SetVariableFunction)Step(EFunctionType.SetVariable);
            set.Operation = ESetVariableOperationType.Add;
            set.ConstantValue = "-1";
            Assert.Contains(0x012C0140FFFFFFFFUL, set.getMacroCode().Instructions.Select(i => DataConverter.getNumericValueU64(i.Value)));

            // If the motor is in fault, reset it, else continue: the jump to the else branch lands on its (last) word.
            IfFunction test = (IfFunction)Step(EFunctionType.If);
            test.Condition = EIfFunctionCondition.MotorStatus;
            test.ConditionMotor = EIfFunctionMotorOptions.Error;
            List<MacroInstruction> code = test.getMacroCode().Instructions.Where(i => i.Subindex == "0x03").ToList();
            int iElse = code.FindIndex(i => i.Comment == "Jump to Else");
            Assert.Equal(code.Count - 1, iElse + (int)(DataConverter.getNumericValueU64(code[iElse].Value) & 0xFFFFFFFF));

            // A wait for a position counts every word it writes, as jumps past it rely on.
            WaitFunction wait = (WaitFunction)Step(EFunctionType.Wait);
            wait.WaitType = EWaitFunctionType.Conditional;
            wait.Condition = EWaitFunctionCondition.ActualPosition;
            Assert.Equal(wait.getMacroCode().Instructions.Count(i => i.Subindex == "0x03"), (int)wait.Size);
        }

        [Fact]
        public void CopyOntoAFullerMacroCopiesOntoItselfKeepsAndAMoveEmptiesTheSource()
        {
            ComposerFile file = new ComposerFile("t.ximf");
            for (int i = 0; i < 40; i++)
            {
                file.GetMacro(9).addFunction(Step(EFunctionType.Motor), null);
            }
            file.GetMacro(5).addFunction(Step(EFunctionType.Homing), null);
            file.GetMacro(5).addFunction(Step(EFunctionType.Stop), null);
            // The composer's memory charts: macro 9 uses 120 of its 128 words, macro 5 13.
            file.RecalcMemoryUsage();

            file.MoveMacroFunctions(5, 9, false);
            Assert.Equal(new[] { "Homing", "Stop" }, file.GetMacro(9).Functions.Select(f => f.Type.ToString()));
            file.MoveMacroFunctions(5, 5, false);
            Assert.Equal(2, file.GetMacro(5).Functions.Count);

            file.MoveMacroFunctions(5, 7, true);
            Assert.Equal(new[] { "Homing", "Stop" }, file.GetMacro(7).Functions.Select(f => f.Type.ToString()));
            Assert.Empty(file.GetMacro(5).Functions);
            file.RecalcMemoryUsage();
            Assert.Equal(26, file.Memory.UsedMemory);
        }
    }

    [Collection("SimulatedDrive")]
    public class ComposerDriveTests
    {
        /// <summary>A macro's words in the drive's macro memory, slot by slot until its end marker.</summary>
        private static List<ulong> DriveWords(MotionController mc, ushort u16Macro)
        {
            INode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
            List<ulong> words = new List<ulong>();
            long i64Word;
            Assert.Equal(0u, node.WriteObject(0x2C05, 1, 2, u16Macro));
            for (ushort slot = 0; node.WriteObject(0x2C05, 2, 2, slot) == 0 && node.ReadObject(0x2C05, 3, out i64Word) == 0 && i64Word != unchecked((long)0xFFFFFFF1FFFFFFFF); slot++)
            {
                words.Add((ulong)i64Word);
            }
            return words;
        }

        /// <summary>The words (0x2C05:03 values) of a macro's code, in order.</summary>
        private static IEnumerable<ulong> Words(EmclMacro macro)
        {
            return macro.Instructions.Where(i => i.Subindex == "0x03").Select(i => DataConverter.getNumericValueU64(i.Value));
        }

        private static void Invoke(object vm, string sWorker)
        {
            vm.GetType().GetMethod(sWorker, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { null, null });
        }

        [Fact]
        public void AJumpOverADisabledStepReachesItsLabelOnTheDrive()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                ComposerMacro macro = ComposerTests.NewMacro();
                new MainRegion().Install();
                Telerik.Windows.Controls.DelegateCommand none = new Telerik.Windows.Controls.DelegateCommand(arg => { });
                MacroViewModel page = new MacroViewModel(null, mc, macro, none, none, none, () => { });
                // Memory use as the steps compile: jump 1, force 5, position 7, motor 3, profile force 6.
                Assert.Equal(22, macro.Memory.UsedMemory);
                // The worker of the Write button (run after the user confirms).
                Invoke(page, "WorkerDoDownloadMacro");

                List<ulong> words = DriveWords(mc, 3);
                Assert.Equal(Words(macro.getMacroCode()), words);
                Assert.Equal(22, words.Count);
                // The jump (slot 0) goes to slot 13, the motor's first word.
                Assert.Equal(0x052C04400000000DUL, words[0]);
                Assert.Equal(Words(macro.Functions[4].getMacroCode()).First(), words[13]);
            }
            finally
            {
                manager.removeAllControllers();
            }
        }

        [Fact]
        public void TheComposerOpensForADriveAndWritesTheReservedMemory()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                // The composer writes the reserved memory itself when it opens (the worker below); that window
                // cannot open under Mono, so it opens as after the user chose not to write it.
                mc.BiosDownloaded = true;
                ComposerViewModel composer = new ComposerViewModel(mc.Name);
                Assert.True(mc.ComposerWindowOpen);
                Assert.Equal("COMPOSER: " + mc.DisplayName, composer.WindowHeader);
                Assert.Same(ComposerFileManager.Instance.GetDriveFile(mc.Name), composer.ComposerFile);
                Assert.Same(composer.DownloadBiosCommand, composer.ToolbarItems.OfType<ToolbarButton>().Single(b => b.Text == "Write reserved memory").ToolbarCommand);

                // "Write reserved memory" reads macros\bios.mlm beside the program: the file MotionLab ships.
                string sDir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(sDir, "MotionLab")))
                {
                    sDir = Path.GetDirectoryName(sDir.TrimEnd('/', '\\'));
                }
                // The path as the worker joins it (with backslashes, one folder name under Mono).
                string sBios = Path.Combine(manager.GetCurrentDirectory() + "\\macros\\", "bios.mlm");
                Directory.CreateDirectory(Path.GetDirectoryName(sBios));
                File.Copy(Path.Combine(sDir, "MotionLab", "macros", "bios.mlm"), sBios, true);
                mc.BiosDownloaded = false;
                typeof(ComposerViewModel).GetField("_loadingViewModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(composer, new LoadingViewModel());
                Invoke(composer, "WorkerDoDownloadBIOS");
                Assert.True(mc.BiosDownloaded);
                Assert.Equal(new[] { 0x022C044000000000UL }, DriveWords(mc, 0));

                composer.onWindowClosed();
                Assert.False(mc.ComposerWindowOpen);
            }
            finally
            {
                manager.removeAllControllers();
            }
        }

        [Fact]
        public void TheDriveMacrosPageReadsTheDrivesMacros()
        {
            MCManagerClass manager = MCManagerClass.Instance;
            try
            {
                MotionController mc = manager.connectControllers()[0];
                foreach (MacroInstruction instruction in ComposerTests.NewMacro().getMacroCode().Instructions.Where(i => i.Index != ""))
                {
                    Assert.False(mc.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value).ErrorFound);
                }
                // The page reads the drive when it is shown (its worker, below); that window cannot open under Mono.
                mc.MacrosInfoUpdated = true;
                DriveMacrosViewModel page = new DriveMacrosViewModel();
                NavigationContext nav = MainRegion.Nav(mc.Name);
                page.OnNavigatedTo(nav);
                mc.MacrosInfoUpdated = false;
                Invoke(page, "WorkerDoRefreshMacroInfo");
                Assert.True(mc.MacrosInfoUpdated);

                page.CurrentMacro = 3;
                Assert.Equal("22 / 128", page.CurrentMacroInstructions);
                Assert.Equal(DriveWords(mc, 3), Words(mc.MacrosInfoData.ElementAt(3).MacroCode));
                page.OnNavigatedFrom(nav);
            }
            finally
            {
                manager.removeAllControllers();
            }
        }
    }
}
