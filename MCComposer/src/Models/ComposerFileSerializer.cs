/*
 * Reads and writes macro project files as XML. LoadComposerFile turns one document into a
 * ComposerFile holding its interruptions and macros, and SaveAllMacrosToFile and
 * SaveSingleMacroToFile write the same element layout back. Each macro step is stored as a
 * Function element whose Type attribute passes through GetFunctionTypeToString when saving and
 * GetFunctionTypeFromString when loading; the six constants at the end map stored names to enum
 * members. Per-type settings are written by CreateFunctionPropertiesByType and read by
 * GetFunctionFromNode, so the element names in those two switches must stay paired. Most errors
 * are rethrown as plain Exceptions carrying only a message, prefixed on the way out with a macro
 * number or a method name.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using MCManager;
using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// Holds no fields other than the six type-name constants, so each call works only on its
    /// arguments and one instance can serve any number of loads and saves, in any order.
    /// </summary>
    public class ComposerFileSerializer
    {
        #region Constructor

        /// <summary>
        /// Empty because the class keeps no per-instance state to set up.
        /// </summary>
        public ComposerFileSerializer()
        {
        }
        #endregion

        #region Open ComposerFile

        /// <summary>
        /// Builds a ComposerFile from the XML at sFilePath + sFileName. Interruptions are read
        /// first, then macros; any failure aborts the whole load with an exception rather than
        /// returning a partial file.
        /// </summary>
        internal ComposerFile LoadComposerFile(string sFilePath, string sFileName, OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // Every exception raised in the body, including the macro-prefixed ones thrown further
            // down, ends in the catch at the bottom. The caller therefore gets either a complete
            // ComposerFile or an Exception, never a partly filled object.
            try
            {
                // Only the file name, without the directory part, is handed to the ComposerFile
                // constructor.
                ComposerFile newComposerFile = new ComposerFile(sFileName);

                // Both collections are filled locally and attached to newComposerFile only after
                // every interruption and every macro has loaded. A failure halfway through
                // therefore leaves nothing assigned on the object that would have been returned.
                ObservableCollection<ComposerMacro> myComposerMacros = new ObservableCollection<ComposerMacro>();
                ObservableCollection<ComposerInterruption> myComposerInterrupts = new ObservableCollection<ComposerInterruption>();

                // XmlDocument.Load parses the whole file into memory before any element is
                // examined. Malformed XML throws XmlException there, and a missing file throws an
                // IO exception; both reach the outer catch and lose their exception type.
                XmlDocument xmlSourceDoc = new XmlDocument();
                // No resolver, so external DTDs and entities referenced by the file are not
                // fetched while loading.
                xmlSourceDoc.XmlResolver = null;
                // Path and name are concatenated directly, so sFilePath must already end with a
                // directory separator.
                xmlSourceDoc.Load(sFilePath + sFileName);

                //Get Interruptions
                XmlNodeList myXmlInterruptionsList = xmlSourceDoc.GetElementsByTagName("Interruption");
                // Interruption elements are collected in document order from anywhere in the file;
                // SaveAllMacrosToFile places them under InterruptionsInfo. A file written by
                // SaveSingleMacroToFile has none, so this loop does nothing and Interruptions ends
                // up as an empty collection rather than null.
                foreach (XmlNode oInterruptionItem in myXmlInterruptionsList)
                {
                    // Vector, Source and MacroNumber are required; a missing one throws
                    // NullReferenceException, rethrown below with only its message.
                    string sInterruptionVector = oInterruptionItem.Attributes["Vector"].Value;
                    string sInterruptionSource = oInterruptionItem.Attributes["Source"].Value;
                    // MacroNumber is kept as the raw attribute text. Nothing here checks that a
                    // macro with that number exists in the same file or that the text is numeric.
                    string sInterruptionRelatedMacroNumber = oInterruptionItem.Attributes["MacroNumber"].Value;
                    bool isActive = true;
                    // Active is optional so older interruption entries default to active.
                    XmlNode nodeActiveAttribute = oInterruptionItem.Attributes["Active"];
                    if (nodeActiveAttribute != null)
                    {
                        // For example, Active="False" gives false and "true" gives true, but "0"
                        // or "no" makes Convert.ToBoolean throw FormatException. That aborts the
                        // whole load, and the message carries no macro number because
                        // interruptions are read outside the per-macro try.
                        isActive = Convert.ToBoolean(nodeActiveAttribute.Value);
                    }

                    // The constructor receives vector and source; MacroNumber and IsActive are set
                    // afterwards as properties.
                    ComposerInterruption oComposerInterruption = new ComposerInterruption(sInterruptionVector, sInterruptionSource);
                    oComposerInterruption.MacroNumber = sInterruptionRelatedMacroNumber;
                    oComposerInterruption.IsActive = isActive;
                    myComposerInterrupts.Add(oComposerInterruption);
                }


                // GetElementsByTagName searches the whole document, so any element named Macro at
                // any depth is taken as a macro, in document order.
                XmlNodeList myXmlMacroList = xmlSourceDoc.GetElementsByTagName("Macro");

                // Each Macro element is handled on its own. Numbers are not compared, so two
                // elements with the same Number both load as separate entries, in the order they
                // appear in the file.
                foreach (XmlNode oMacroItem in myXmlMacroList)
                {
                    // Number is required; a missing attribute throws here, outside the per-macro
                    // catch, so the error carries no macro number.
                    string sMacroNumber = oMacroItem.Attributes["Number"].Value;
                    // The conversion happens before the per-macro try, so a bad Number reaches the
                    // outer catch carrying only DataConverter's message. The raw text
                    // sMacroNumber, not the converted value, is what later error messages show.
                    UInt16 number = DataConverter.getNumericValueU16(sMacroNumber);
                    // Traced failure: a macro with Number "5" that holds a Wait step without a
                    // Time element makes GetFunctionFromNode throw "Unable to load WaitFunction";
                    // the catch below turns it into "Macro 5: Unable to load WaitFunction", and
                    // the outer catch passes that text on unchanged.
                    try
                    {
                        // Description is optional on load and defaults to an empty string; both
                        // save methods always write the attribute.
                        string description = "";
                        XmlNode nodeDescriptionAttribute = oMacroItem.Attributes["Description"];
                        if (nodeDescriptionAttribute != null)
                        {
                            description = nodeDescriptionAttribute.Value;
                        }

                        // The macro object is built before any of its steps, so a step failure
                        // below discards it entirely and nothing is added to myComposerMacros.
                        ComposerMacro oUdeComposerMacro = new ComposerMacro(number, description);

                        // A Macro element with no children keeps whatever Functions the
                        // ComposerMacro constructor set instead of an empty collection.
                        if (oMacroItem.HasChildNodes)
                        {
                            // A fresh collection replaces whatever the constructor set, even when
                            // no step loads, for example when the Functions element exists but is
                            // empty.
                            ObservableCollection<IComposerFunction> myUdeComposerFunctions = new ObservableCollection<IComposerFunction>();
                            // XmlDocument drops whitespace-only text between elements by default,
                            // because PreserveWhitespace is false, so the indentation written by
                            // the save methods does not become a child node and Item(0) is the
                            // Functions element.
                            XmlNodeList oMacroFunctionList = oMacroItem.ChildNodes;

                            // Only the first child of a Macro is read as its function list; the
                            // saver always writes the Functions element as that first child.
                            // Whitespace or comment nodes placed first would hide the functions.
                            if (oMacroFunctionList.Item(0).HasChildNodes)
                            {
                                // Child nodes are visited in document order, so step order in the
                                // macro equals element order in the file. A comment node here has
                                // no attributes, so GetFunctionFromNode fails before it can read
                                // Type, returns null, and the step is skipped.
                                foreach (XmlNode oFunctionItem in oMacroFunctionList.Item(0).ChildNodes)
                                {
                                    IComposerFunction oUdeComposerFunction = GetFunctionFromNode(oFunctionItem, valuesDelegate, mc);
                                    // Only a null result is filtered out. Any exception from
                                    // GetFunctionFromNode goes to the per-macro catch and stops
                                    // the whole load, so one bad step rejects the entire file.
                                    if (oUdeComposerFunction != null)
                                    {
                                        myUdeComposerFunctions.Add(oUdeComposerFunction);
                                    }
                                }
                            }
                            oUdeComposerMacro.Functions = myUdeComposerFunctions;
                            // Undo goes back to the loaded steps, not to an empty macro.
                            oUdeComposerMacro.ClearMemento();
                            oUdeComposerMacro.CreateUnDo();
                        }

                        // Memory usage is recomputed after Functions is assigned so it reflects
                        // the loaded steps.
                        oUdeComposerMacro.UpdateMemoryUsage();
                        // A macro is added only after all of its steps, undo setup and memory
                        // usage have succeeded.
                        myComposerMacros.Add(oUdeComposerMacro);
                    }
                    catch (Exception ex)
                    {
                        // Prefixes the macro number so the user can tell which macro failed; only
                        // the message is kept, not the stack trace or exception type.
                        throw new Exception("Macro " + sMacroNumber + ": " + ex.Message);
                    }
                }
                newComposerFile.Macros = myComposerMacros;
                newComposerFile.Interruptions = myComposerInterrupts;

                return newComposerFile;
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message; the caller sees a plain Exception whatever
                // the cause.
                throw new Exception(ex.Message);
            }
        }

        #endregion

        #region Save ComposerFile

        /// <summary>
        /// Writes one macro in the same layout as a full save but without an InterruptionsInfo
        /// element, so loading it yields one macro and no interruptions. Returns true or throws;
        /// false is never returned.
        /// </summary>
        internal bool SaveSingleMacroToFile(string sFilePath, string sFileName, ComposerMacro macro)
        {
            // Any failure, from creating the file to a step whose type has no name mapping, is
            // rethrown with "ComposerMacroFileSerializer.SaveSingleMacroToFile: " in front of the
            // original message.
            try
            {
                // The XML declaration written by WriteStartDocument names this encoding, so the
                // file and its header agree.
                Encoding encoding = System.Text.Encoding.UTF8;
                // The file is created or overwritten immediately. If an exception occurs before
                // Close, the writer is not closed, so the file may stay open and partly written.
                XmlTextWriter xmlWriter = new XmlTextWriter(sFilePath + sFileName, encoding);

                // Indented output puts each element on its own line for readability. Loading does
                // not depend on it, because whitespace between elements is dropped when the file
                // is read.
                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();

                // LoadComposerFile never reads the root element or its version attribute; it only
                // finds Interruption and Macro elements by tag name. These two values therefore
                // label the file without affecting how it is loaded.
                xmlWriter.WriteStartElement("JallanexMacros");
                xmlWriter.WriteAttributeString("MotionLabVersion", CommonValues.sCSoftwareVersion);

                // The single Macro sits directly under the root, in the same shape each macro has
                // in a full save, so one loader reads both kinds of file.
                xmlWriter.WriteStartElement("Macro");

                // Number is written with ToString and read back through
                // DataConverter.getNumericValueU16, so reloading depends on that converter
                // accepting the text written here.
                xmlWriter.WriteAttributeString("Number", macro.Number.ToString());
                // WriteAttributeString with a null Description writes an empty attribute, which
                // reloads as an empty string, not null.
                xmlWriter.WriteAttributeString("Description", macro.Description);

                // An empty Functions collection still writes an empty Functions element, which
                // reloads as a macro with no steps.
                xmlWriter.WriteStartElement("Functions");

                //IComposerFunction
                foreach (IComposerFunction function in macro.Functions)
                {
                    // Each step becomes one Function element, in collection order. The loader
                    // rebuilds steps in that same order, so the sequence of steps in a macro
                    // survives a save and reload.
                    xmlWriter.WriteStartElement("Function");
                    // Type, Comment, Active and Label are written as attributes before the child
                    // elements because the loader reads them from attributes; Active uses
                    // bool.ToString ("True"/"False") to match Convert.ToBoolean on load.
                    xmlWriter.WriteAttributeString("Type", GetFunctionTypeToString(function.Type));
                    xmlWriter.WriteAttributeString("Comment", function.Comment);
                    xmlWriter.WriteAttributeString("Active", function.Active.ToString());
                    xmlWriter.WriteAttributeString("Label", function.Label.ToString());
                    // Child element names written here must match the names GetFunctionFromNode
                    // selects, or the step fails to reload.
                    CreateFunctionPropertiesByType(xmlWriter, function);

                    xmlWriter.WriteEndElement();
                }
                // These three calls close Functions, Macro and the root, in that order;
                // WriteEndDocument then finishes the document.
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                // Close flushes buffered output and releases the file, so the complete document is
                // on disk only after this call returns.
                xmlWriter.Close();
                return true;
            }
            catch (Exception ex)
            {
                // The original exception type and stack are lost; only the text after the
                // method-name prefix identifies the cause.
                throw new Exception("ComposerMacroFileSerializer.SaveSingleMacroToFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole project: InterruptionsInfo first, then each macro in collection order.
        /// Returns true or throws.
        /// </summary>
        internal bool SaveAllMacrosToFile(string sFilePath, string sFileName, ComposerFile composerFile)
        {
            // Same structure as SaveSingleMacroToFile, but with InterruptionsInfo first and every
            // macro after it. The loader collects Interruption and Macro elements separately, so
            // it does not rely on this order.
            try
            {
                Encoding encoding = System.Text.Encoding.UTF8;
                // As in the single-macro save, the target path is the plain concatenation of
                // sFilePath and sFileName, and the file is created or overwritten as soon as the
                // writer is constructed.
                XmlTextWriter xmlWriter = new XmlTextWriter(sFilePath + sFileName, encoding);

                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("JallanexMacros");
                xmlWriter.WriteAttributeString("MotionLabVersion", CommonValues.sCSoftwareVersion);

                // InterruptionsInfo is written even when there are no interruptions, as an empty
                // element, and loading that file gives an empty interruption list.
                xmlWriter.WriteStartElement("InterruptionsInfo");
                // Source is written from interruption.Name and read back as the constructor's
                // second argument; the order of these attributes does not matter to the loader.
                foreach (ComposerInterruption interruption in composerFile.Interruptions)
                {
                    xmlWriter.WriteStartElement("Interruption");
                    xmlWriter.WriteAttributeString("Vector", interruption.InterruptVector);
                    xmlWriter.WriteAttributeString("Source", interruption.Name);
                    xmlWriter.WriteAttributeString("MacroNumber", interruption.MacroNumber);
                    // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back
                    // exactly; a file without the attribute would instead load the interruption as
                    // active.
                    xmlWriter.WriteAttributeString("Active", interruption.IsActive.ToString());
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                // Macros are written in collection order, and the loader appends them in document
                // order, so their order is the same after a save and reload.
                foreach (ComposerMacro iMacro in composerFile.Macros)
                {
                    xmlWriter.WriteStartElement("Macro");

                    xmlWriter.WriteAttributeString("Number", iMacro.Number.ToString());
                    xmlWriter.WriteAttributeString("Description", iMacro.Description);

                    // Functions must be the first child of Macro, because the loader only reads
                    // ChildNodes.Item(0).
                    xmlWriter.WriteStartElement("Functions");

                    //IComposerFunction
                    foreach (IComposerFunction function in iMacro.Functions)
                    {
                        // The Function layout here must stay identical to the one in
                        // SaveSingleMacroToFile, because files from both methods are read by the
                        // same GetFunctionFromNode.
                        xmlWriter.WriteStartElement("Function");
                        xmlWriter.WriteAttributeString("Type", GetFunctionTypeToString(function.Type));
                        xmlWriter.WriteAttributeString("Comment", function.Comment);
                        xmlWriter.WriteAttributeString("Active", function.Active.ToString());
                        xmlWriter.WriteAttributeString("Label", function.Label.ToString());
                        // The type-specific child elements are written after the four attributes,
                        // inside the same Function element, and are closed together with it by the
                        // next WriteEndElement.
                        CreateFunctionPropertiesByType(xmlWriter, function);

                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                xmlWriter.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Rethrown with this method's name as prefix. The method never returns false;
                // failure is only ever reported by the exception.
                throw new Exception("ComposerMacroFileSerializer.SaveAllMacrosToFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the type-specific settings as child elements of the current Function element. A
        /// type with no case writes nothing, and the loader then throws for it.
        /// </summary>
        private void CreateFunctionPropertiesByType(XmlTextWriter textWriter, IComposerFunction function)
        {
            // Round-trips the type through its stored name, so the switch below sees
            // ProfilePosition for both the stored "Position" and the enum value; a type without a
            // mapping here throws from GetFunctionTypeFromString and aborts the save.
            string sType = GetFunctionTypeToString(function.Type);
            // Example: a ProfilePositionFunction gives "Position" from GetFunctionTypeToString and
            // EFunctionType.ProfilePosition back, while a PositionFunction gives "PositionSimple"
            // and EFunctionType.Position. Either way the switch lands on the type the function
            // started with.
            EFunctionType functionType = GetFunctionTypeFromString(sType);

            // Each case casts function to its concrete class. A function whose Type disagrees with
            // its class makes the cast throw InvalidCastException, which aborts the save through
            // the caller's catch.
            switch (functionType)
            {
                case EFunctionType.Oscillation:
                    {
                        OscillationFunction tempFunction = (OscillationFunction)function;
                        // The element named "Type" is the oscillation type; it does not clash with
                        // the function's Type attribute.
                        textWriter.WriteElementString("Type", tempFunction.OscillationType.ToString());
                        // Amplitude and frequency are strings and are written exactly as held; no
                        // numeric check is made on either side of the round trip.
                        textWriter.WriteElementString("Amplitude", tempFunction.AmplitudeConstant);
                        textWriter.WriteElementString("Frequency", tempFunction.FrequencyConstant);
                    }
                    break;

                case EFunctionType.Force:
                    {
                        ForceFunction tempFunction = (ForceFunction)function;
                        // Enum values are written by member name and turned back with Enum.Parse
                        // on load, so renaming an enum member stops files saved under the old name
                        // from loading that step.
                        textWriter.WriteElementString("TargetForceMethod", tempFunction.TargetForceMethod.ToString());
                        // The element is named TargetForce although the property is
                        // TargetForceConstant; GetFunctionFromNode reads the same element name
                        // into the same property.
                        textWriter.WriteElementString("TargetForce", tempFunction.TargetForceConstant);
                        textWriter.WriteElementString("RegisterForceIndex", tempFunction.RegisterForceIndex);
                        textWriter.WriteElementString("RegisterForceSubIndex", tempFunction.RegisterForceSubIndex);
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;

                case EFunctionType.GetVariable:
                    {
                        GetVariableFunction tempFunction = (GetVariableFunction)function;
                        // GetVariable and SetVariable both use the element names Index and
                        // SubIndex. They cannot clash, because each Function element holds the
                        // children of only one type.
                        textWriter.WriteElementString("Index", tempFunction.Index);
                        textWriter.WriteElementString("SubIndex", tempFunction.SubIndex);
                    }
                    break;

                case EFunctionType.Homing:
                    {
                        HomingFunction tempFunction = (HomingFunction)function;
                        // Homing writes four enums and six text values, and the loader requires
                        // all ten, so none of these lines can be dropped without breaking reload.
                        textWriter.WriteElementString("Method", tempFunction.Method.ToString());
                        textWriter.WriteElementString("Direction", tempFunction.Direction.ToString());
                        textWriter.WriteElementString("Switch", tempFunction.Switch.ToString());
                        textWriter.WriteElementString("HomeEdge", tempFunction.HomeEdge.ToString());
                        textWriter.WriteElementString("Acceleration", tempFunction.Acceleration);
                        textWriter.WriteElementString("VelocityStopSearch", tempFunction.VelocityStopSearch);
                        textWriter.WriteElementString("VelocityIndexSearch", tempFunction.VelocityIndexSearch);
                        textWriter.WriteElementString("ForceEndstopDetection", tempFunction.ForceEndstopDetection);
                        textWriter.WriteElementString("Timeout", tempFunction.Timeout);
                        textWriter.WriteElementString("HomeOffset", tempFunction.HomeOffset);
                    }
                    break;
                case EFunctionType.If:
                    {
                        IfFunction tempFunction = (IfFunction)function;
                        // If writes every field, including ConditionMotor, ActionMotorThen and the
                        // jump fields that the loader treats as optional, so files saved here
                        // always contain all of them.
                        textWriter.WriteElementString("Condition", tempFunction.Condition.ToString());
                        textWriter.WriteElementString("AnalogInput", tempFunction.AnalogInput.ToString());
                        textWriter.WriteElementString("DigitalInput", tempFunction.DigitalInput.ToString());
                        textWriter.WriteElementString("RegisterIfIndex", tempFunction.RegisterIfIndex);
                        textWriter.WriteElementString("RegisterIfSubIndex", tempFunction.RegisterIfSubIndex);
                        textWriter.WriteElementString("ConditionValue", tempFunction.ConditionValue.ToString());
                        textWriter.WriteElementString("ConditionDigitalInput", tempFunction.ConditionDigitalInput.ToString());
                        textWriter.WriteElementString("ConditionMotor", tempFunction.ConditionMotor.ToString());
                        textWriter.WriteElementString("Threshold", tempFunction.Threshold.ToString());
                        textWriter.WriteElementString("ConstantCondition", tempFunction.ConstantCondition);
                        textWriter.WriteElementString("RegisterConditionIndex", tempFunction.RegisterConditionIndex);
                        textWriter.WriteElementString("RegisterConditionSubIndex", tempFunction.RegisterConditionSubIndex);
                        textWriter.WriteElementString("ActionThen", tempFunction.ActionThen.ToString());
                        textWriter.WriteElementString("ActionMotorThen", tempFunction.ActionMotorThen.ToString());
                        textWriter.WriteElementString("MacroNumberThen", tempFunction.MacroNumberThen);
                        textWriter.WriteElementString("ActionElse", tempFunction.ActionElse.ToString());
                        textWriter.WriteElementString("MacroNumberElse", tempFunction.MacroNumberElse);
                        textWriter.WriteElementString("ThenJumpType", tempFunction.ThenJumpType.ToString());
                        // Instruction numbers are written with ToString and read back with
                        // Convert.ToUInt32; for example, 12 is written as "12" and reloads as 12.
                        textWriter.WriteElementString("ThenInstructionNumber", tempFunction.ThenInstructionNumber.ToString());
                        textWriter.WriteElementString("ThenLabelName", tempFunction.ThenLabelName);
                        textWriter.WriteElementString("ElseJumpType", tempFunction.ElseJumpType.ToString());
                        textWriter.WriteElementString("ElseInstructionNumber", tempFunction.ElseInstructionNumber.ToString());
                        textWriter.WriteElementString("ElseLabelName", tempFunction.ElseLabelName);
                    }
                    break;
                case EFunctionType.Macro:
                    {
                        MacroFunction tempFunction = (MacroFunction)function;
                        textWriter.WriteElementString("Action", tempFunction.Action.ToString());
                        // Both numbers are written with ToString and read back through
                        // DataConverter.getNumericValueU8 on load.
                        textWriter.WriteElementString("MacroNumber", tempFunction.MacroNumber.ToString());
                        textWriter.WriteElementString("NumRepetitions", tempFunction.NumRepetitions.ToString());
                    }
                    break;

                case EFunctionType.Motor:
                    {
                        MotorFunction tempFunction = (MotorFunction)function;
                        // Motor carries a single enum, Position, which is read back with
                        // Enum.Parse.
                        textWriter.WriteElementString("Position", tempFunction.Position.ToString());
                    }
                    break;

                case EFunctionType.Position:
                    {
                        PositionFunction tempFunction = (PositionFunction)function;
                        textWriter.WriteElementString("Mode", tempFunction.Mode.ToString());
                        // "TargetPositonMethod" is spelled as the loader expects; correcting the
                        // spelling on one side only breaks reading of saved files.
                        textWriter.WriteElementString("TargetPositonMethod", tempFunction.TargetPositonMethod.ToString());
                        textWriter.WriteElementString("TargetPositionConstant", tempFunction.TargetPositionConstant);
                        textWriter.WriteElementString("RegisterPositionIndex", tempFunction.RegisterPositionIndex);
                        textWriter.WriteElementString("RegisterPositionSubIndex", tempFunction.RegisterPositionSubIndex);
                        // Position and ProfilePosition share the Mode, target, register,
                        // SetpointMode and WaitMode element names and are parsed with the same
                        // enum types on load. ProfilePosition only adds its three profile values
                        // in between.
                        textWriter.WriteElementString("SetpointMode", tempFunction.SetpointMode.ToString());
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;

                case EFunctionType.SetOutput:
                    {
                        SetOutputFunction tempFunction = (SetOutputFunction)function;
                        // SetOutput writes both the digital and the analog settings whatever
                        // Output selects, and the loader requires all five elements.
                        textWriter.WriteElementString("Output", tempFunction.Output.ToString());
                        textWriter.WriteElementString("DigitalOutput", tempFunction.DigitalOutput.ToString());
                        textWriter.WriteElementString("DigitalValue", tempFunction.DigitalValue.ToString());
                        textWriter.WriteElementString("AnalogOutput", tempFunction.AnalogOutput.ToString());
                        textWriter.WriteElementString("AnalogValue", tempFunction.AnalogValue.ToString());
                    }
                    break;

                case EFunctionType.SetVariable:
                    {
                        SetVariableFunction tempFunction = (SetVariableFunction)function;
                        textWriter.WriteElementString("Index", tempFunction.Index);
                        textWriter.WriteElementString("SubIndex", tempFunction.SubIndex);

                        // SetVariable writes the operand choice for every operation, not only the
                        // selected one, and the loader reads every one of them back.
                        textWriter.WriteElementString("Operation", tempFunction.Operation.ToString());
                        textWriter.WriteElementString("AddOperands", tempFunction.AddOperands.ToString());
                        textWriter.WriteElementString("MultiplyOperands", tempFunction.MultiplyOperands.ToString());
                        textWriter.WriteElementString("AndOperands", tempFunction.AndOperands.ToString());
                        textWriter.WriteElementString("OrOperands", tempFunction.OrOperands.ToString());
                        textWriter.WriteElementString("XorOperands", tempFunction.XorOperands.ToString());
                        textWriter.WriteElementString("SubtractOperands", tempFunction.SubtractOperands.ToString());
                        textWriter.WriteElementString("DivideOperands", tempFunction.DivideOperands.ToString());
                        textWriter.WriteElementString("ShiftLeftOperands", tempFunction.ShiftLeftOperands.ToString());
                        textWriter.WriteElementString("ShiftRightOperands", tempFunction.ShiftRightOperands.ToString());
                        textWriter.WriteElementString("ComplementOperands", tempFunction.ComplementOperands.ToString());
                        textWriter.WriteElementString("ConstantValue", tempFunction.ConstantValue);
                        textWriter.WriteElementString("Variable1Index", tempFunction.Variable1Index);
                        textWriter.WriteElementString("Variable1SubIndex", tempFunction.Variable1SubIndex);
                        textWriter.WriteElementString("Variable2Index", tempFunction.Variable2Index);
                        textWriter.WriteElementString("Variable2SubIndex", tempFunction.Variable2SubIndex);
                    }
                    break;

                case EFunctionType.Stop:
                    {
                        StopFunction tempFunction = (StopFunction)function;
                        // Mode is written for Stop but the loader does not read it back.
                        textWriter.WriteElementString("Mode", tempFunction.Mode.ToString());
                    }
                    break;

                case EFunctionType.Velocity:
                    {
                        VelocityFunction tempFunction = (VelocityFunction)function;
                        // Velocity and ProfileVelocity use the same element names for their target
                        // and register fields and are parsed with the same target and wait-mode
                        // enums on load.
                        textWriter.WriteElementString("TargetVelocityMethod", tempFunction.TargetVelocityMethod.ToString());
                        textWriter.WriteElementString("TargetVelocityConstant", tempFunction.TargetVelocityConstant);
                        textWriter.WriteElementString("RegisterVelocityIndex", tempFunction.RegisterVelocityIndex);
                        textWriter.WriteElementString("RegisterVelocitySubIndex", tempFunction.RegisterVelocitySubIndex);
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;

                case EFunctionType.Wait:
                    {
                        WaitFunction tempFunction = (WaitFunction)function;
                        // Wait writes its time settings and its condition settings together. The
                        // loader reads all fifteen elements without a null check, so each one is
                        // required.
                        textWriter.WriteElementString("WaitType", tempFunction.WaitType.ToString());
                        textWriter.WriteElementString("Time", tempFunction.Time);
                        textWriter.WriteElementString("RegisterTimeIndex", tempFunction.RegisterTimeIndex);
                        textWriter.WriteElementString("RegisterTimeSubIndex", tempFunction.RegisterTimeSubIndex);
                        textWriter.WriteElementString("Condition", tempFunction.Condition.ToString());
                        textWriter.WriteElementString("AnalogInput", tempFunction.AnalogInput.ToString());
                        textWriter.WriteElementString("DigitalInput", tempFunction.DigitalInput.ToString());
                        textWriter.WriteElementString("RegisterConditionIndex", tempFunction.RegisterConditionIndex);
                        textWriter.WriteElementString("RegisterConditionSubIndex", tempFunction.RegisterConditionSubIndex);
                        textWriter.WriteElementString("ConditionValue", tempFunction.ConditionValue.ToString());
                        // ConditionInput is parsed on load as EWaitFunctionConditionDigitalOutput,
                        // so the text written here has to be a member name of that enum.
                        textWriter.WriteElementString("ConditionInput", tempFunction.ConditionInput.ToString());
                        textWriter.WriteElementString("Threshold", tempFunction.Threshold.ToString());
                        textWriter.WriteElementString("ConstantValue", tempFunction.ConstantValue);
                        textWriter.WriteElementString("RegisterValueIndex", tempFunction.RegisterValueIndex);
                        textWriter.WriteElementString("RegisterValueSubIndex", tempFunction.RegisterValueSubIndex);
                    }
                    break;

                case EFunctionType.ProfilePosition:
                    {
                        ProfilePositionFunction tempFunction = (ProfilePositionFunction)function;

                        textWriter.WriteElementString("Mode", tempFunction.Mode.ToString());
                        textWriter.WriteElementString("TargetPositonMethod", tempFunction.TargetPositonMethod.ToString());
                        textWriter.WriteElementString("TargetPositionConstant", tempFunction.TargetPositionConstant);
                        textWriter.WriteElementString("RegisterPositionIndex", tempFunction.RegisterPositionIndex);
                        textWriter.WriteElementString("RegisterPositionSubIndex", tempFunction.RegisterPositionSubIndex);
                        textWriter.WriteElementString("ProfileVelocity", tempFunction.ProfileVelocity);
                        textWriter.WriteElementString("ProfileAcceleration", tempFunction.ProfileAcceleration);
                        textWriter.WriteElementString("ProfileDeceleration", tempFunction.ProfileDeceleration);
                        textWriter.WriteElementString("SetpointMode", tempFunction.SetpointMode.ToString());
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;

                case EFunctionType.ProfileVelocity:
                    {
                        ProfileVelocityFunction tempFunction = (ProfileVelocityFunction)function;

                        textWriter.WriteElementString("TargetVelocityMethod", tempFunction.TargetVelocityMethod.ToString());
                        textWriter.WriteElementString("TargetVelocityConstant", tempFunction.TargetVelocityConstant);
                        textWriter.WriteElementString("RegisterVelocityIndex", tempFunction.RegisterVelocityIndex);
                        textWriter.WriteElementString("RegisterVelocitySubIndex", tempFunction.RegisterVelocitySubIndex);
                        textWriter.WriteElementString("ProfileAcceleration", tempFunction.ProfileAcceleration);
                        textWriter.WriteElementString("ProfileDeceleration", tempFunction.ProfileDeceleration);
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;
                case EFunctionType.ProfileForce:
                    {
                        // Writes the same force fields, under the same element names, as the Force
                        // case, plus ProfileSlope before WaitMode.
                        ProfileForceFuncion tempFunction = (ProfileForceFuncion)function;

                        textWriter.WriteElementString("TargetForceMethod", tempFunction.TargetForceMethod.ToString());
                        textWriter.WriteElementString("TargetForce", tempFunction.TargetForceConstant);
                        textWriter.WriteElementString("RegisterForceIndex", tempFunction.RegisterForceIndex);
                        textWriter.WriteElementString("RegisterForceSubIndex", tempFunction.RegisterForceSubIndex);
                        textWriter.WriteElementString("ProfileSlope", tempFunction.ProfileSlope);
                        textWriter.WriteElementString("WaitMode", tempFunction.WaitMode.ToString());
                    }
                    break;
                case EFunctionType.Jump:
                    {
                        JumpFunction tempFunction = (JumpFunction)function;

                        // Unlike the If step's jump fields, JumpType, InstructionNumber and
                        // LabelName are all required when a Jump step is loaded.
                        textWriter.WriteElementString("JumpType", tempFunction.JumpType.ToString());
                        textWriter.WriteElementString("InstructionNumber", tempFunction.InstructionNumber.ToString());
                        textWriter.WriteElementString("LabelName", tempFunction.LabelName);
                    }
                    break;
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Returns one function built from a Function element, or null when its Type attribute is
        /// missing; throws for any other failure.
        /// </summary>
        private IComposerFunction GetFunctionFromNode(XmlNode functionNode, OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            IComposerFunction composerFunction = null;

            // If the Comment attribute is the one that is missing, Type has already been stored
            // here, so that failure is rethrown instead of being skipped.
            string sFunctionType = null;
            try
            {
                // Type and Comment are required attributes; a missing one throws
                // NullReferenceException here, before sFunctionType is set when Type is the
                // missing one.
                sFunctionType = functionNode.Attributes["Type"].Value;
                // Reading Comment after Type is what lets a step with only a missing Comment still
                // be reported rather than silently dropped.
                string sFunctionComment = functionNode.Attributes["Comment"].Value;
                // Label and Active are optional so files without them still load; they default to
                // an empty label and an active step.
                XmlNode nodeLabelAttribute = functionNode.Attributes["Label"];
                string label = "";
                if (nodeLabelAttribute != null)
                {
                    label = nodeLabelAttribute.Value;
                }
                bool isActive = true;
                XmlNode nodeActiveAttribute = functionNode.Attributes["Active"];
                if (nodeActiveAttribute != null)
                {
                    // Convert.ToBoolean accepts "True"/"False" in any case, matching
                    // bool.ToString() used when saving; other text throws.
                    isActive = Convert.ToBoolean(nodeActiveAttribute.Value);
                }
                // The inner try turns every failure after the common attributes into one "Unable
                // to load ..." message. A failure in the common attributes themselves, such as an
                // Active value of "yes", skips it and reaches the outer catch with its own
                // FormatException text.
                try
                {
                    // An unknown type name throws here and is reported through the inner catch;
                    // for example, a stored "Foo" becomes "Unable to load FooFunction".
                    EFunctionType functionType = GetFunctionTypeFromString(sFunctionType);

                    // Every case follows the same pattern, so a new function type needs a case
                    // here, a matching case in CreateFunctionPropertiesByType, and, if its stored
                    // name differs from the enum name, entries in both name-mapping methods.
                    switch (functionType)
                    {
                        case EFunctionType.Oscillation:
                            {
                                // Each case creates the function through FunctionFactory first so
                                // the delegate and controller are attached, then applies the
                                // common attributes and finally the type-specific child elements.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((OscillationFunction)composerFunction).OscillationType = (EOscillationType)Enum.Parse(typeof(EOscillationType), functionNode.SelectSingleNode("Type").InnerText);
                                ((OscillationFunction)composerFunction).AmplitudeConstant = functionNode.SelectSingleNode("Amplitude").InnerText;
                                ((OscillationFunction)composerFunction).FrequencyConstant = functionNode.SelectSingleNode("Frequency").InnerText;
                            }
                            break;

                        case EFunctionType.Force:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((ForceFunction)composerFunction).TargetForceMethod = (EForceFunctionTargetForce)Enum.Parse(typeof(EForceFunctionTargetForce), functionNode.SelectSingleNode("TargetForceMethod").InnerText);
                                ((ForceFunction)composerFunction).TargetForceConstant = functionNode.SelectSingleNode("TargetForce").InnerText;
                                ((ForceFunction)composerFunction).RegisterForceIndex = functionNode.SelectSingleNode("RegisterForceIndex").InnerText;
                                ((ForceFunction)composerFunction).RegisterForceSubIndex = functionNode.SelectSingleNode("RegisterForceSubIndex").InnerText;
                                ((ForceFunction)composerFunction).WaitMode = (EForceFunctionWaitMode)Enum.Parse(typeof(EForceFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;

                        case EFunctionType.GetVariable:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((GetVariableFunction)composerFunction).Index = functionNode.SelectSingleNode("Index").InnerText;
                                ((GetVariableFunction)composerFunction).SubIndex = functionNode.SelectSingleNode("SubIndex").InnerText;
                            }
                            break;
                        case EFunctionType.Homing:
                            {
                                // Homing reads ten required children, four parsed as enums and six
                                // kept as text; a missing one gives a null node whose InnerText
                                // throws NullReferenceException.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((HomingFunction)composerFunction).Method = (EHomingFunctionMethod)Enum.Parse(typeof(EHomingFunctionMethod), functionNode.SelectSingleNode("Method").InnerText);
                                ((HomingFunction)composerFunction).Direction = (EHomingFunctionDirection)Enum.Parse(typeof(EHomingFunctionDirection), functionNode.SelectSingleNode("Direction").InnerText);
                                ((HomingFunction)composerFunction).Switch = (EHomingFunctionSwitch)Enum.Parse(typeof(EHomingFunctionSwitch), functionNode.SelectSingleNode("Switch").InnerText);
                                ((HomingFunction)composerFunction).HomeEdge = (EHomingFunctionEdge)Enum.Parse(typeof(EHomingFunctionEdge), functionNode.SelectSingleNode("HomeEdge").InnerText);
                                ((HomingFunction)composerFunction).Acceleration = functionNode.SelectSingleNode("Acceleration").InnerText;
                                ((HomingFunction)composerFunction).VelocityStopSearch = functionNode.SelectSingleNode("VelocityStopSearch").InnerText;
                                ((HomingFunction)composerFunction).VelocityIndexSearch = functionNode.SelectSingleNode("VelocityIndexSearch").InnerText;
                                ((HomingFunction)composerFunction).ForceEndstopDetection = functionNode.SelectSingleNode("ForceEndstopDetection").InnerText;
                                ((HomingFunction)composerFunction).Timeout = functionNode.SelectSingleNode("Timeout").InnerText;
                                ((HomingFunction)composerFunction).HomeOffset = functionNode.SelectSingleNode("HomeOffset").InnerText;
                            }
                            break;
                        case EFunctionType.If:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((IfFunction)composerFunction).Condition = (EIfFunctionCondition)Enum.Parse(typeof(EIfFunctionCondition), functionNode.SelectSingleNode("Condition").InnerText);
                                ((IfFunction)composerFunction).AnalogInput = (EIfFunctionAnalogInput)Enum.Parse(typeof(EIfFunctionAnalogInput), functionNode.SelectSingleNode("AnalogInput").InnerText);
                                ((IfFunction)composerFunction).DigitalInput = (EIfFunctionDigitalInput)Enum.Parse(typeof(EIfFunctionDigitalInput), functionNode.SelectSingleNode("DigitalInput").InnerText);
                                ((IfFunction)composerFunction).RegisterIfIndex = functionNode.SelectSingleNode("RegisterIfIndex").InnerText;
                                ((IfFunction)composerFunction).RegisterIfSubIndex = functionNode.SelectSingleNode("RegisterIfSubIndex").InnerText;
                                ((IfFunction)composerFunction).ConditionValue = (EIfFunctionConditionValue)Enum.Parse(typeof(EIfFunctionConditionValue), functionNode.SelectSingleNode("ConditionValue").InnerText);
                                ((IfFunction)composerFunction).ConditionDigitalInput = (EIfFunctionConditionDigitalInput)Enum.Parse(typeof(EIfFunctionConditionDigitalInput), functionNode.SelectSingleNode("ConditionDigitalInput").InnerText);
                                // ConditionMotor, ActionMotorThen and the Then/Else jump fields
                                // are optional on load so that If steps saved without them still
                                // open; when absent the properties keep whatever
                                // FunctionFactory.Create set.
                                if (functionNode.SelectSingleNode("ConditionMotor") != null)
                                {
                                    ((IfFunction)composerFunction).ConditionMotor = (EIfFunctionMotorOptions)Enum.Parse(typeof(EIfFunctionMotorOptions), functionNode.SelectSingleNode("ConditionMotor").InnerText);
                                }
                                ((IfFunction)composerFunction).Threshold = (EIFFunctionThreshold)Enum.Parse(typeof(EIFFunctionThreshold), functionNode.SelectSingleNode("Threshold").InnerText);
                                ((IfFunction)composerFunction).ConstantCondition = functionNode.SelectSingleNode("ConstantCondition").InnerText;
                                ((IfFunction)composerFunction).RegisterConditionIndex = functionNode.SelectSingleNode("RegisterConditionIndex").InnerText;
                                ((IfFunction)composerFunction).RegisterConditionSubIndex = functionNode.SelectSingleNode("RegisterConditionSubIndex").InnerText;
                                ((IfFunction)composerFunction).ActionThen = (EIfFunctionAction)Enum.Parse(typeof(EIfFunctionAction), functionNode.SelectSingleNode("ActionThen").InnerText);
                                if (functionNode.SelectSingleNode("ActionMotorThen") != null)
                                {
                                    ((IfFunction)composerFunction).ActionMotorThen = (EIfFunctionMotorActions)Enum.Parse(typeof(EIfFunctionMotorActions), functionNode.SelectSingleNode("ActionMotorThen").InnerText);
                                }
                                ((IfFunction)composerFunction).MacroNumberThen = functionNode.SelectSingleNode("MacroNumberThen").InnerText;
                                ((IfFunction)composerFunction).ActionElse = (EIfFunctionAction)Enum.Parse(typeof(EIfFunctionAction), functionNode.SelectSingleNode("ActionElse").InnerText);
                                ((IfFunction)composerFunction).MacroNumberElse = functionNode.SelectSingleNode("MacroNumberElse").InnerText;
                                // The Then and Else jump settings are each checked separately, so
                                // a file may carry, for example, ThenJumpType without
                                // ThenLabelName; each missing element keeps the value
                                // FunctionFactory.Create gave it.
                                if (functionNode.SelectSingleNode("ThenJumpType") != null)
                                {
                                    ((IfFunction)composerFunction).ThenJumpType = (EIFFunctionJumpType)Enum.Parse(typeof(EIFFunctionJumpType), functionNode.SelectSingleNode("ThenJumpType").InnerText);
                                }
                                if (functionNode.SelectSingleNode("ThenLabelName") != null)
                                {
                                    ((IfFunction)composerFunction).ThenLabelName = functionNode.SelectSingleNode("ThenLabelName").InnerText;
                                }
                                // Convert.ToUInt32 throws on negative, non-numeric or too-large
                                // text, which turns into the "Unable to load" error for the whole
                                // If step.
                                if (functionNode.SelectSingleNode("ThenInstructionNumber") != null)
                                {
                                    ((IfFunction)composerFunction).ThenInstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("ThenInstructionNumber").InnerText);
                                }
                                if (functionNode.SelectSingleNode("ElseJumpType") != null)
                                {
                                    ((IfFunction)composerFunction).ElseJumpType = (EIFFunctionJumpType)Enum.Parse(typeof(EIFFunctionJumpType), functionNode.SelectSingleNode("ElseJumpType").InnerText);
                                }
                                if (functionNode.SelectSingleNode("ElseLabelName") != null)
                                {
                                    ((IfFunction)composerFunction).ElseLabelName = functionNode.SelectSingleNode("ElseLabelName").InnerText;
                                }
                                // Same conversion as for ThenInstructionNumber: "7" sets 7, while
                                // "-1" throws OverflowException, reported as "Unable to load
                                // IfFunction" because the stored type name is "If".
                                if (functionNode.SelectSingleNode("ElseInstructionNumber") != null)
                                {
                                    ((IfFunction)composerFunction).ElseInstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("ElseInstructionNumber").InnerText);
                                }
                            }
                            break;
                        case EFunctionType.Macro:
                            {
                                // The text accepted and the range allowed for these two values are
                                // whatever DataConverter.getNumericValueU8 allows; its failure is
                                // reported as "Unable to load MacroFunction".
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((MacroFunction)composerFunction).Action = (EMacroFunctionAction)Enum.Parse(typeof(EMacroFunctionAction), functionNode.SelectSingleNode("Action").InnerText);
                                ((MacroFunction)composerFunction).MacroNumber = DataConverter.getNumericValueU8(functionNode.SelectSingleNode("MacroNumber").InnerText);
                                ((MacroFunction)composerFunction).NumRepetitions = DataConverter.getNumericValueU8(functionNode.SelectSingleNode("NumRepetitions").InnerText);
                            }
                            break;

                        case EFunctionType.Motor:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((MotorFunction)composerFunction).Position = (EMotorPosition)Enum.Parse(typeof(EMotorPosition), functionNode.SelectSingleNode("Position").InnerText);
                            }
                            break;

                        case EFunctionType.Position:
                            {
                                // This case is reached for the stored type "PositionSimple"; a
                                // stored "Position" goes to the ProfilePosition case instead.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((PositionFunction)composerFunction).Mode = (EPositionFunctionMethod)Enum.Parse(typeof(EPositionFunctionMethod), functionNode.SelectSingleNode("Mode").InnerText);
                                ((PositionFunction)composerFunction).TargetPositonMethod = (EPositionFunctionTargetPositon)Enum.Parse(typeof(EPositionFunctionTargetPositon), functionNode.SelectSingleNode("TargetPositonMethod").InnerText);
                                ((PositionFunction)composerFunction).TargetPositionConstant = functionNode.SelectSingleNode("TargetPositionConstant").InnerText;
                                ((PositionFunction)composerFunction).RegisterPositionIndex = functionNode.SelectSingleNode("RegisterPositionIndex").InnerText;
                                ((PositionFunction)composerFunction).RegisterPositionSubIndex = functionNode.SelectSingleNode("RegisterPositionSubIndex").InnerText;
                                ((PositionFunction)composerFunction).SetpointMode = (EPositionFunctionSetPointMode)Enum.Parse(typeof(EPositionFunctionSetPointMode), functionNode.SelectSingleNode("SetpointMode").InnerText);
                                ((PositionFunction)composerFunction).WaitMode = (EPositionFunctionWaitMode)Enum.Parse(typeof(EPositionFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;

                        case EFunctionType.SetOutput:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((SetOutputFunction)composerFunction).Output = (ESetOutputType)Enum.Parse(typeof(ESetOutputType), functionNode.SelectSingleNode("Output").InnerText);
                                ((SetOutputFunction)composerFunction).DigitalOutput = (ESetOutputDigitalOutput)Enum.Parse(typeof(ESetOutputDigitalOutput), functionNode.SelectSingleNode("DigitalOutput").InnerText);
                                ((SetOutputFunction)composerFunction).DigitalValue = (ESetOutputDigitalValue)Enum.Parse(typeof(ESetOutputDigitalValue), functionNode.SelectSingleNode("DigitalValue").InnerText);
                                ((SetOutputFunction)composerFunction).AnalogOutput = (ESetOutputAnalogOutput)Enum.Parse(typeof(ESetOutputAnalogOutput), functionNode.SelectSingleNode("AnalogOutput").InnerText);
                                ((SetOutputFunction)composerFunction).AnalogValue = functionNode.SelectSingleNode("AnalogValue").InnerText;
                            }
                            break;

                        case EFunctionType.SetVariable:
                            {
                                // All eighteen SetVariable child elements are required here;
                                // missing any one of them fails the step, and with it the whole
                                // file.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((SetVariableFunction)composerFunction).Index = functionNode.SelectSingleNode("Index").InnerText;
                                ((SetVariableFunction)composerFunction).SubIndex = functionNode.SelectSingleNode("SubIndex").InnerText;

                                ((SetVariableFunction)composerFunction).Operation = (ESetVariableOperationType)Enum.Parse(typeof(ESetVariableOperationType), functionNode.SelectSingleNode("Operation").InnerText);
                                ((SetVariableFunction)composerFunction).AddOperands = (ESetVariableAddOperands)Enum.Parse(typeof(ESetVariableAddOperands), functionNode.SelectSingleNode("AddOperands").InnerText);
                                ((SetVariableFunction)composerFunction).MultiplyOperands = (ESetVariableMultiplyOperands)Enum.Parse(typeof(ESetVariableMultiplyOperands), functionNode.SelectSingleNode("MultiplyOperands").InnerText);
                                ((SetVariableFunction)composerFunction).AndOperands = (ESetVariableAndOperands)Enum.Parse(typeof(ESetVariableAndOperands), functionNode.SelectSingleNode("AndOperands").InnerText);
                                ((SetVariableFunction)composerFunction).OrOperands = (ESetVariableOrOperands)Enum.Parse(typeof(ESetVariableOrOperands), functionNode.SelectSingleNode("OrOperands").InnerText);
                                ((SetVariableFunction)composerFunction).XorOperands = (ESetVariableXorOperands)Enum.Parse(typeof(ESetVariableXorOperands), functionNode.SelectSingleNode("XorOperands").InnerText);
                                ((SetVariableFunction)composerFunction).SubtractOperands = (ESetVariableSubtractOperands)Enum.Parse(typeof(ESetVariableSubtractOperands), functionNode.SelectSingleNode("SubtractOperands").InnerText);
                                ((SetVariableFunction)composerFunction).DivideOperands = (ESetVariableDivideOperands)Enum.Parse(typeof(ESetVariableDivideOperands), functionNode.SelectSingleNode("DivideOperands").InnerText);
                                ((SetVariableFunction)composerFunction).ShiftLeftOperands = (ESetVariableShiftLeftOperands)Enum.Parse(typeof(ESetVariableShiftLeftOperands), functionNode.SelectSingleNode("ShiftLeftOperands").InnerText);
                                ((SetVariableFunction)composerFunction).ShiftRightOperands = (ESetVariableShiftRightOperands)Enum.Parse(typeof(ESetVariableShiftRightOperands), functionNode.SelectSingleNode("ShiftRightOperands").InnerText);
                                ((SetVariableFunction)composerFunction).ComplementOperands = (ESetVariableComplementOperands)Enum.Parse(typeof(ESetVariableComplementOperands), functionNode.SelectSingleNode("ComplementOperands").InnerText);
                                ((SetVariableFunction)composerFunction).ConstantValue = functionNode.SelectSingleNode("ConstantValue").InnerText;
                                ((SetVariableFunction)composerFunction).Variable1Index = functionNode.SelectSingleNode("Variable1Index").InnerText;
                                ((SetVariableFunction)composerFunction).Variable1SubIndex = functionNode.SelectSingleNode("Variable1SubIndex").InnerText;
                                ((SetVariableFunction)composerFunction).Variable2Index = functionNode.SelectSingleNode("Variable2Index").InnerText;
                                ((SetVariableFunction)composerFunction).Variable2SubIndex = functionNode.SelectSingleNode("Variable2SubIndex").InnerText;
                            }
                            break;

                        case EFunctionType.Stop:
                            {
                                // Mode is parsed back here with Enum.Parse, so a Stop step needs
                                // the Mode element that CreateFunctionPropertiesByType writes for
                                // it.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((StopFunction)composerFunction).Mode = (EStopFunctionMode)Enum.Parse(typeof(EStopFunctionMode), functionNode.SelectSingleNode("Mode").InnerText);
                            }
                            break;

                        case EFunctionType.Velocity:
                            {
                                // This case is reached for the stored type "VelocitySimple"; a
                                // stored "Velocity" is read as ProfileVelocity.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((VelocityFunction)composerFunction).TargetVelocityMethod = (EVelocityFunctionTargetVelocity)Enum.Parse(typeof(EVelocityFunctionTargetVelocity), functionNode.SelectSingleNode("TargetVelocityMethod").InnerText);
                                ((VelocityFunction)composerFunction).TargetVelocityConstant = functionNode.SelectSingleNode("TargetVelocityConstant").InnerText;
                                ((VelocityFunction)composerFunction).RegisterVelocityIndex = functionNode.SelectSingleNode("RegisterVelocityIndex").InnerText;
                                ((VelocityFunction)composerFunction).RegisterVelocitySubIndex = functionNode.SelectSingleNode("RegisterVelocitySubIndex").InnerText;
                                ((VelocityFunction)composerFunction).WaitMode = (EVelocityFunctionWaitMode)Enum.Parse(typeof(EVelocityFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;

                        case EFunctionType.Wait:
                            {
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((WaitFunction)composerFunction).WaitType = (EWaitFunctionType)Enum.Parse(typeof(EWaitFunctionType), functionNode.SelectSingleNode("WaitType").InnerText);
                                ((WaitFunction)composerFunction).Time = functionNode.SelectSingleNode("Time").InnerText;
                                ((WaitFunction)composerFunction).RegisterTimeIndex = functionNode.SelectSingleNode("RegisterTimeIndex").InnerText;
                                ((WaitFunction)composerFunction).RegisterTimeSubIndex = functionNode.SelectSingleNode("RegisterTimeSubIndex").InnerText;
                                ((WaitFunction)composerFunction).Condition = (EWaitFunctionCondition)Enum.Parse(typeof(EWaitFunctionCondition), functionNode.SelectSingleNode("Condition").InnerText);
                                ((WaitFunction)composerFunction).AnalogInput = (EWaitFunctionAnalogInput)Enum.Parse(typeof(EWaitFunctionAnalogInput), functionNode.SelectSingleNode("AnalogInput").InnerText);
                                ((WaitFunction)composerFunction).DigitalInput = (EWaitFunctionDigitalInput)Enum.Parse(typeof(EWaitFunctionDigitalInput), functionNode.SelectSingleNode("DigitalInput").InnerText);
                                ((WaitFunction)composerFunction).RegisterConditionIndex = functionNode.SelectSingleNode("RegisterConditionIndex").InnerText;
                                ((WaitFunction)composerFunction).RegisterConditionSubIndex = functionNode.SelectSingleNode("RegisterConditionSubIndex").InnerText;
                                ((WaitFunction)composerFunction).ConditionValue = (EWaitFunctionConditionValue)Enum.Parse(typeof(EWaitFunctionConditionValue), functionNode.SelectSingleNode("ConditionValue").InnerText);
                                ((WaitFunction)composerFunction).ConditionInput = (EWaitFunctionConditionDigitalOutput)Enum.Parse(typeof(EWaitFunctionConditionDigitalOutput), functionNode.SelectSingleNode("ConditionInput").InnerText);
                                ((WaitFunction)composerFunction).Threshold = (EWaitFunctionThreshold)Enum.Parse(typeof(EWaitFunctionThreshold), functionNode.SelectSingleNode("Threshold").InnerText);
                                ((WaitFunction)composerFunction).ConstantValue = functionNode.SelectSingleNode("ConstantValue").InnerText;
                                ((WaitFunction)composerFunction).RegisterValueIndex = functionNode.SelectSingleNode("RegisterValueIndex").InnerText;
                                ((WaitFunction)composerFunction).RegisterValueSubIndex = functionNode.SelectSingleNode("RegisterValueSubIndex").InnerText;
                            }
                            break;

                        case EFunctionType.ProfilePosition:
                            {
                                // This case is reached for the stored type "Position". It reads
                                // the same elements as the Position case plus ProfileVelocity,
                                // ProfileAcceleration and ProfileDeceleration.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((ProfilePositionFunction)composerFunction).Mode = (EPositionFunctionMethod)Enum.Parse(typeof(EPositionFunctionMethod), functionNode.SelectSingleNode("Mode").InnerText);
                                ((ProfilePositionFunction)composerFunction).TargetPositonMethod = (EPositionFunctionTargetPositon)Enum.Parse(typeof(EPositionFunctionTargetPositon), functionNode.SelectSingleNode("TargetPositonMethod").InnerText);
                                ((ProfilePositionFunction)composerFunction).TargetPositionConstant = functionNode.SelectSingleNode("TargetPositionConstant").InnerText;
                                ((ProfilePositionFunction)composerFunction).RegisterPositionIndex = functionNode.SelectSingleNode("RegisterPositionIndex").InnerText;
                                ((ProfilePositionFunction)composerFunction).RegisterPositionSubIndex = functionNode.SelectSingleNode("RegisterPositionSubIndex").InnerText;
                                ((ProfilePositionFunction)composerFunction).ProfileVelocity = functionNode.SelectSingleNode("ProfileVelocity").InnerText;
                                ((ProfilePositionFunction)composerFunction).ProfileAcceleration = functionNode.SelectSingleNode("ProfileAcceleration").InnerText;
                                ((ProfilePositionFunction)composerFunction).ProfileDeceleration = functionNode.SelectSingleNode("ProfileDeceleration").InnerText;
                                ((ProfilePositionFunction)composerFunction).SetpointMode = (EPositionFunctionSetPointMode)Enum.Parse(typeof(EPositionFunctionSetPointMode), functionNode.SelectSingleNode("SetpointMode").InnerText);
                                ((ProfilePositionFunction)composerFunction).WaitMode = (EPositionFunctionWaitMode)Enum.Parse(typeof(EPositionFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;

                        case EFunctionType.ProfileVelocity:
                            {
                                // This case is reached for the stored type "Velocity", and it
                                // reads ProfileAcceleration and ProfileDeceleration on top of the
                                // fields of a plain Velocity step.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((ProfileVelocityFunction)composerFunction).TargetVelocityMethod = (EVelocityFunctionTargetVelocity)Enum.Parse(typeof(EVelocityFunctionTargetVelocity), functionNode.SelectSingleNode("TargetVelocityMethod").InnerText);
                                ((ProfileVelocityFunction)composerFunction).TargetVelocityConstant = functionNode.SelectSingleNode("TargetVelocityConstant").InnerText;
                                ((ProfileVelocityFunction)composerFunction).RegisterVelocityIndex = functionNode.SelectSingleNode("RegisterVelocityIndex").InnerText;
                                ((ProfileVelocityFunction)composerFunction).RegisterVelocitySubIndex = functionNode.SelectSingleNode("RegisterVelocitySubIndex").InnerText;
                                ((ProfileVelocityFunction)composerFunction).ProfileAcceleration = functionNode.SelectSingleNode("ProfileAcceleration").InnerText;
                                ((ProfileVelocityFunction)composerFunction).ProfileDeceleration = functionNode.SelectSingleNode("ProfileDeceleration").InnerText;
                                ((ProfileVelocityFunction)composerFunction).WaitMode = (EVelocityFunctionWaitMode)Enum.Parse(typeof(EVelocityFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;
                        case EFunctionType.ProfileForce:
                            {
                                // This case is reached for the stored type "Force"; "ForceSimple"
                                // goes to the Force case. As there, the TargetForce element fills
                                // TargetForceConstant.
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((ProfileForceFuncion)composerFunction).TargetForceMethod = (EForceFunctionTargetForce)Enum.Parse(typeof(EForceFunctionTargetForce), functionNode.SelectSingleNode("TargetForceMethod").InnerText);
                                ((ProfileForceFuncion)composerFunction).TargetForceConstant = functionNode.SelectSingleNode("TargetForce").InnerText;
                                ((ProfileForceFuncion)composerFunction).RegisterForceIndex = functionNode.SelectSingleNode("RegisterForceIndex").InnerText;
                                ((ProfileForceFuncion)composerFunction).RegisterForceSubIndex = functionNode.SelectSingleNode("RegisterForceSubIndex").InnerText;
                                ((ProfileForceFuncion)composerFunction).ProfileSlope = functionNode.SelectSingleNode("ProfileSlope").InnerText;
                                ((ProfileForceFuncion)composerFunction).WaitMode = (EForceFunctionWaitMode)Enum.Parse(typeof(EForceFunctionWaitMode), functionNode.SelectSingleNode("WaitMode").InnerText);
                            }
                            break;
                        case EFunctionType.Jump:
                            {
                                // InstructionNumber must parse as an unsigned 32-bit number: "3"
                                // gives 3, while empty text or "-3" throws and fails the step as
                                // "Unable to load JumpFunction".
                                composerFunction = FunctionFactory.Create(functionType, valuesDelegate, mc);
                                composerFunction.Comment = sFunctionComment;
                                composerFunction.Active = isActive;
                                composerFunction.Label = label;
                                ((JumpFunction)composerFunction).JumpType = (EJumpFunctionType)Enum.Parse(typeof(EJumpFunctionType), functionNode.SelectSingleNode("JumpType").InnerText);
                                ((JumpFunction)composerFunction).InstructionNumber = Convert.ToUInt32(functionNode.SelectSingleNode("InstructionNumber").InnerText);
                                ((JumpFunction)composerFunction).LabelName = functionNode.SelectSingleNode("LabelName").InnerText;
                            }
                            break;

                        // Reached only by an EFunctionType that parses but has no case here; the
                        // message is then replaced by the "Unable to load" text.
                        default:
                            throw new Exception("Function type not supported");
                    }
                }
                catch (Exception)
                {
                    // Every parse failure inside a known function, a missing child element or a
                    // bad enum text, is reported only with the type name; the original exception
                    // detail is dropped.
                    throw new Exception("Unable to load " + sFunctionType + "Function");
                }
                
            }
            catch (Exception ex)
            {
                // When the Type attribute itself could not be read, sFunctionType is still null,
                // the error is swallowed and null is returned, so the caller silently skips that
                // node. Any later failure is rethrown.
                if (sFunctionType != null)
                {
                    // Only the message is kept, so the inner exception is dropped too. This text,
                    // such as "Unable to load JumpFunction", is what the per-macro catch in
                    // LoadComposerFile prefixes with the macro number.
                    throw new Exception(ex.Message);
                }
            }
            // Returns either a fully filled function or, when Type could not be read, null.
            return composerFunction;
        }

        // Deserialization helper
        private EFunctionType GetFunctionTypeFromString(string sFuntionType)
        {
            // The six mapped names are matched as exact, case-sensitive strings. For example,
            // "position" in lower case is not mapped, falls to the default branch and fails there,
            // because that Enum.Parse call is case-sensitive as well.
            try
            {
                EFunctionType functionType;
                //Some functions stays with the Plus name in order to descriminate with the ILD functions with the same name.
                switch(sFuntionType)
                {
                    // These mapped names are matched before the generic enum parse, so a stored
                    // "Position" becomes ProfilePosition, not EFunctionType.Position; the mapping
                    // must stay the exact inverse of GetFunctionTypeToString.
                    case sCProfilePositionTypeName:
                        functionType = EFunctionType.ProfilePosition;
                        break;
                    case sCProfileVelocityTypeName:
                        functionType = EFunctionType.ProfileVelocity;
                        break;
                    case sCProfileForceTypeName:
                        functionType = EFunctionType.ProfileForce;
                        break;
                    case sCPositionTypeName:
                        functionType = EFunctionType.Position;
                        break;
                    case sCVelocityTypeName:
                        functionType = EFunctionType.Velocity;
                        break;
                    case sCForceTypeName:
                        functionType = EFunctionType.Force;
                        break;
                    default:
                        // Any other name has its spaces removed and must then equal an
                        // EFunctionType member name exactly (case-sensitive); a null input lands
                        // in the catch below as well.
                        string parsefunction = sFuntionType.Replace(" ", "");
                        // Example: "Set Output" becomes "SetOutput" and parses to
                        // EFunctionType.SetOutput. A numeric string such as "3" also parses; if no
                        // member has that value, GetFunctionFromNode falls to its default case and
                        // reports the step as unloadable.
                        functionType = (EFunctionType)Enum.Parse(typeof(EFunctionType), parsefunction);
                        break;
                    
                }
                
                return functionType;
            }
            catch (Exception)
            {
                // Every failure, including a null or unknown type name, surfaces only as this
                // generic message, and the caller's catch replaces it with its own text.
                throw new Exception("ComposerMacroFileSerializer.GetFuntionTypeFromString: Unable to determine function type");
            }
        }

        // Serialization helper
        private string GetFunctionTypeToString(EFunctionType functionType)
        {
            // The empty starting value is always overwritten, because the default branch covers
            // every member that has no case of its own.
            string sFunctionType = "";
            // Must mirror GetFunctionTypeFromString; any enum member not listed here is written as
            // its plain ToString name, which the reader parses back by name.
            switch(functionType)
            {
                case EFunctionType.ProfilePosition:
                    sFunctionType = sCProfilePositionTypeName;
                    break;
                case EFunctionType.ProfileVelocity:
                    sFunctionType = sCProfileVelocityTypeName;
                    break;
                case EFunctionType.ProfileForce:
                    sFunctionType = sCProfileForceTypeName;
                    break;
                case EFunctionType.Position:
                    sFunctionType = sCPositionTypeName;
                    break;
                case EFunctionType.Velocity:
                    sFunctionType = sCVelocityTypeName;
                    break;
                case EFunctionType.Force:
                    sFunctionType = sCForceTypeName;
                    break;
                default:
                    // Example: EFunctionType.SetVariable is written as "SetVariable" and
                    // EFunctionType.If as "If", and both parse straight back in
                    // GetFunctionTypeFromString's default branch.
                    sFunctionType = functionType.ToString();
                    break;

            }


            return sFunctionType;
        }

        /// <summary>
        /// File type names differ from enum names: ProfilePosition/ProfileVelocity/ProfileForce are
        /// stored as "Position"/"Velocity"/"Force", while the enum members Position/Velocity/Force
        /// are stored with a "Simple" suffix. Changing any of these six strings changes how
        /// existing files are read back.
        /// </summary>
        private const string sCProfilePositionTypeName = "Position";
        private const string sCProfileVelocityTypeName = "Velocity";
        private const string sCProfileForceTypeName = "Force";
        /// <summary>
        /// The Simple names are matched as whole strings in GetFunctionTypeFromString's switch, so
        /// "PositionSimple" never reaches Enum.Parse, and no enum member needs that name.
        /// </summary>
        private const string sCPositionTypeName = "PositionSimple";
        private const string sCVelocityTypeName = "VelocitySimple";
        private const string sCForceTypeName = "ForceSimple";

        #endregion
    }
}
