// Stand-in for the native MCLIB library: the per-object primitives MCLIBNET calls (names as MCLIBNET spells them),
// answered by the simulated drive, its tests and its mathematics.
using System;
using System.Collections.Generic;

namespace MCLIB
{
    public static unsafe class ITestPrimitivesWrapper
    {
        public static bool ptr_CanTestRun(ITest* p) { return Sim.Test(p).CanRun; }
        public static int getTestEmergency(ITest* p) { return Sim.Test(p).Emergency; }
        public static void run(ITest* p) { Sim.Test(p).Run(); }
        public static void stop(ITest* p) { Sim.Test(p).Stop(); }
        public static void attachTestStatusCallback(ITest* p, TestStatusCallback callback) { Sim.Test(p).StatusCallback = callback; }
    }

    public static unsafe class IObjectsTestPrimitivesWrapper
    {
        public static List<Int64[]> getProposedObjects(IObjectsTest* p)
        {
            SimTest test = Sim.Test(p);
            lock (test.Proposed) { return new List<Int64[]>(test.Proposed); }
        }
    }

    public static unsafe class ActuatorPrimitivesWrapper
    {
        public static uint getAmplitude(Actuator* p) { return (UInt32)Math.Round(Math.Min(SimMotor.SinAmplitude, SimMotor.CosAmplitude)); }
        public static uint getCountPerRevolution(Actuator* p) { return SimMotor.CountsPerRevolution; }
    }

    public static unsafe class CalibrateReferenceSensorTestPrimitivesWrapper
    {
        public static Int16 getTargetTorque(CalibrateReferenceSensorTest* p) { return Sim.Test(p).TargetTorque; }
        public static void setTargetTorque(CalibrateReferenceSensorTest* p, Int16 v) { Sim.Test(p).TargetTorque = v; }
    }

    public static unsafe class DigitalHallsTestPrimitivesWrapper
    {
        public static UInt32 getMaxTestDuration(DigitalHallsTest* p) { return Sim.Test(p).DurationMax; }
        public static UInt32 getMinTestDuration(DigitalHallsTest* p) { return Sim.Test(p).DurationMin; }
        public static UInt32 getTestDuration(DigitalHallsTest* p) { return Sim.Test(p).Duration; }
        public static Byte getRatedVoltagePercentageUsedMax(DigitalHallsTest* p) { return Sim.Test(p).PercentageMax; }
        public static Byte getRatedVoltagePercentageUsedMin(DigitalHallsTest* p) { return Sim.Test(p).PercentageMin; }
        public static Byte getRatedVoltagePercentageUsed(DigitalHallsTest* p) { return Sim.Test(p).Percentage; }
        public static void setTestDuration(DigitalHallsTest* p, UInt32 v) { SimTest t = Sim.Test(p); SimTest.Check(v, t.DurationMin, t.DurationMax); t.Duration = v; }
        public static void setRatedVoltagePercentageUsed(DigitalHallsTest* p, Byte v) { SimTest t = Sim.Test(p); SimTest.Check(v, t.PercentageMin, t.PercentageMax); t.Percentage = v; }
    }

    public static unsafe class EncoderPolarityTestPrimitivesWrapper
    {
        public static UInt32 getMaxTestDuration(EncoderPolarityTest* p) { return Sim.Test(p).DurationMax; }
        public static UInt32 getMinTestDuration(EncoderPolarityTest* p) { return Sim.Test(p).DurationMin; }
        public static UInt32 getTestDuration(EncoderPolarityTest* p) { return Sim.Test(p).Duration; }
        public static Byte getRatedVoltagePercentageUsedMax(EncoderPolarityTest* p) { return Sim.Test(p).PercentageMax; }
        public static Byte getRatedVoltagePercentageUsedMin(EncoderPolarityTest* p) { return Sim.Test(p).PercentageMin; }
        public static Byte getRatedVoltagePercentageUsed(EncoderPolarityTest* p) { return Sim.Test(p).Percentage; }
        public static void setTestDuration(EncoderPolarityTest* p, UInt32 v) { DigitalHallsTestPrimitivesWrapper.setTestDuration((DigitalHallsTest*)p, v); }
        public static void setRatedVoltagePercentageUsed(EncoderPolarityTest* p, Byte v) { DigitalHallsTestPrimitivesWrapper.setRatedVoltagePercentageUsed((DigitalHallsTest*)p, v); }
    }

    public static unsafe class SinCosCalibrationTestPrimitivesWrapper
    {
        public static UInt32 getMaxTestDuration(SinCosCalibrationTest* p) { return Sim.Test(p).DurationMax; }
        public static UInt32 getMinTestDuration(SinCosCalibrationTest* p) { return Sim.Test(p).DurationMin; }
        public static UInt32 getTestDuration(SinCosCalibrationTest* p) { return Sim.Test(p).Duration; }
        public static Byte getRatedVoltagePercentageUsedMax(SinCosCalibrationTest* p) { return Sim.Test(p).PercentageMax; }
        public static Byte getRatedVoltagePercentageUsedMin(SinCosCalibrationTest* p) { return Sim.Test(p).PercentageMin; }
        public static Byte getRatedVoltagePercentageUsed(SinCosCalibrationTest* p) { return Sim.Test(p).Percentage; }
        public static Byte getTolerancePercentage(SinCosCalibrationTest* p) { return Sim.Test(p).Tolerance; }
        public static void setTestDuration(SinCosCalibrationTest* p, UInt32 v) { DigitalHallsTestPrimitivesWrapper.setTestDuration((DigitalHallsTest*)p, v); }
        public static void setRatedVoltagePercentageUsed(SinCosCalibrationTest* p, Byte v) { DigitalHallsTestPrimitivesWrapper.setRatedVoltagePercentageUsed((DigitalHallsTest*)p, v); }
        public static void attachRealSinCosDataReceivedCallback(SinCosCalibrationTest* p, SinCosDataCallback callback) { Sim.Test(p).SinCosData = callback; }
        public static void attachIdealSinCosParametersCalculatedCallback(SinCosCalibrationTest* p, SinCosIdealCallback callback) { Sim.Test(p).SinCosIdeal = callback; }
        public static void attachEstimatedSinCosParametersCalculatedCallback(SinCosCalibrationTest* p, SinCosEstimatedCallback callback) { Sim.Test(p).SinCosEstimated = callback; }
    }

    public static unsafe class ResolverCommutationTestPrimitivesWrapper
    {
        public static UInt32 getMaxTestDuration(ResolverCommutationTest* p) { return Sim.Test(p).DurationMax; }
        public static UInt32 getMinTestDuration(ResolverCommutationTest* p) { return Sim.Test(p).DurationMin; }
        public static UInt32 getTestDuration(ResolverCommutationTest* p) { return Sim.Test(p).Duration; }
        public static UInt32 getMaxRatedCurrentUsed(ResolverCommutationTest* p) { return Sim.Test(p).CurrentMax; }
        public static UInt32 getMinRatedCurrentUsed(ResolverCommutationTest* p) { return Sim.Test(p).CurrentMin; }
        public static UInt32 getRatedCurrentUsed(ResolverCommutationTest* p) { return Sim.Test(p).Current; }
        public static Byte getMaxTestTolerance(ResolverCommutationTest* p) { return Sim.Test(p).ToleranceMax; }
        public static Byte getMinTestTolerance(ResolverCommutationTest* p) { return Sim.Test(p).ToleranceMin; }
        public static Byte getTestTolerance(ResolverCommutationTest* p) { return Sim.Test(p).Tolerance; }
        public static void setTestDuration(ResolverCommutationTest* p, UInt32 v) { DigitalHallsTestPrimitivesWrapper.setTestDuration((DigitalHallsTest*)p, v); }
        public static void setRatedCurrentUsed(ResolverCommutationTest* p, UInt16 v) { SimTest t = Sim.Test(p); SimTest.Check(v, t.CurrentMin, t.CurrentMax); t.Current = v; }
        public static void setTestTolerance(ResolverCommutationTest* p, Byte v) { SimTest t = Sim.Test(p); SimTest.Check(v, t.ToleranceMin, t.ToleranceMax); t.Tolerance = v; }
    }

    public static unsafe class ElectricalVerificationTestPrimitivesWrapper
    {
        public static void setRatedCurrentUsed(ElectricalVerificationTest* p, UInt16 v) { ResolverCommutationTestPrimitivesWrapper.setRatedCurrentUsed((ResolverCommutationTest*)p, v); }
    }

    public static unsafe class DriveCapabilitiesPrimitivesWrapper
    {
        public static bool bIsNodeIdFixedByHW(DriveCapabilities* p) { return false; }
        public static bool bHasNonVolatileMemory(DriveCapabilities* p) { return false; }
        public static bool bHasBrake(DriveCapabilities* p) { return false; }
        public static bool bCanConfigureDigitalEncoder(DriveCapabilities* p) { return true; }
        public static bool bCanConfigureDigitalHalls(DriveCapabilities* p) { return true; }

        /// <summary>What the simulated drive has: its sensors, CAN, the drive modes and command sources of the node's model, a brushless motor.</summary>
        public static Int32[] getSupportedFeedbacks(DriveCapabilities* p) { return new[] { 0, 1, 6, 8 }; }
        public static Int32[] getSupportedCommunicationInterfaces(DriveCapabilities* p) { return new[] { 2 }; }
        public static Int32[] getSupportedDriveModes(DriveCapabilities* p) { return Sim.Node(p).DriveModes; }
        public static Int32[] getSupportedCommandSources(DriveCapabilities* p) { return Sim.Node(p).CommandSources; }
        public static Int32[] getSupportedMotorTypes(DriveCapabilities* p) { return new[] { 10 }; }
    }

    public static unsafe class StateMachinePrimitivesWrapper
    {
        public static bool bIADPFinished(StateMachine* p) { return Sim.Node(p).IadpFinished; }
        public static void vSetStatusTransitionTimeout(StateMachine* p, UInt32 ms) { Sim.Node(p).StatusTransitionTimeout = ms; }
    }

    public static unsafe class MotionControllerPrimitivesWrapper
    {
        public static StateMachine* getStateMachine(MotionController* p) { return (StateMachine*)p; }
        public static void enableMotor(MotionController* p) { Sim.Node(p).EnableMotor(); }
        public static void disableMotor(MotionController* p) { Sim.Node(p).DisableMotor(); }
    }

    public static unsafe class TransferFunctionPrimitivesWrapper
    {
        public static Double getGain(TransferFunction* p) { return Sim.TF(p).Gain; }
        public static void setGain(TransferFunction* p, Double v) { Sim.TF(p).Gain = v; }
        public static Int32 hContinuousToDiscrete(TransferFunction* p, Double ts) { Sim.TF(p).ToDiscrete(ts); return 0; }
        public static void vDiscreteToContinuous(TransferFunction* p) { Sim.TF(p).ToContinuous(); }
        public static Double getPole(TransferFunction* p) { return Sim.TF(p).Pole; }

        public static Bode* computeBode(TransferFunction* p, List<Double> frequencies)
        {
            SimTF tf = Sim.TF(p);
            List<System.Numerics.Complex> response = new List<System.Numerics.Complex>();
            foreach (Double f in frequencies) response.Add(tf.At(f));
            tf.Bode.Set(frequencies, response);
            return tf.Bode.Ptr<Bode>();
        }
    }

    public static unsafe class BodePrimitivesWrapper
    {
        public static List<Double> getFrequencies(Bode* p) { return new List<Double>(SimHandle.Get<SimBode>(p).Frequencies); }
        public static List<Double> getGains(Bode* p) { return new List<Double>(SimHandle.Get<SimBode>(p).Gains); }
        public static List<Double> getPhases(Bode* p) { return new List<Double>(SimHandle.Get<SimBode>(p).Phases); }
    }

    public static unsafe class TuningUtilsPrimitivesWrapper
    {
        public static Double getPhaseMarginFromDampingRate(Double dDampingRate) { return SimTuning.PhaseMarginFromDampingRate(dDampingRate); }

        public static void getCurrentLoopControlDriveValuesFromEMCLValues(Double dKp, Double dKi, Double dTs, out Byte u8Scale, out UInt16 u16Kp, out UInt16 u16Ki)
        {
            SimTuning.DriveValues(dKp, dKi, dTs, out u8Scale, out u16Kp, out u16Ki);
        }

        public static void getPIControllerUsingCurrentLoopTuningDiscretePolePlacement(TransferFunction* p, Double dDampingRate, Double dBandwidth, out Double dKp, out Double dKi)
        {
            SimTuning.PolePlacement(Sim.TF(p), dDampingRate, dBandwidth, out dKp, out dKi);
        }

        public static TransferFunction* getOpenLoopTransferFunction(TransferFunction* p, Double dKp, Double dKi) { SimTuning.OpenLoopTF(Sim.TF(p), dKp, dKi); return SimTuning.OpenLoop.Ptr<TransferFunction>(); }
        public static TransferFunction* getCloseLoopTransferFunction(TransferFunction* p, Double dKp, Double dKi) { SimTuning.CloseLoopTF(Sim.TF(p), dKp, dKi); return SimTuning.CloseLoop.Ptr<TransferFunction>(); }
        public static TransferFunction* getControllerTransferFunction(Double dKp, Double dKi, Double dTs) { SimTuning.ControllerTF(dKp, dKi, dTs); return SimTuning.Controller.Ptr<TransferFunction>(); }
        public static List<Double> getLogEquidistantPoints(Double dMin, Double dMax, Int32 i32Count) { return SimTuning.LogPoints(dMin, dMax, i32Count); }

        public static void calculateLoopResponseFromSystemAndController(Double dGain, Double dPhase, Double dKp, Double dKi, Double dTs, Double dFrequency,
            bool isCloseLoop, out Double dResponseGain, out Double dResponsePhase)
        {
            System.Numerics.Complex response = SimTuning.LoopResponse(dGain, dPhase, dKp, dKi, dTs, dFrequency, isCloseLoop);
            dResponseGain = 20 * Math.Log10(response.Magnitude);
            dResponsePhase = response.Phase * 180 / Math.PI;
        }
    }

    public static unsafe class OnlineIdentificationMultisinusTestPrimitivesWrapper
    {
        public static Double getMaxSignalAmplitude(OnlineIdentificationMultisinusTest* p) { return SimTest.AMPLITUDE_MAX; }
        public static Double getMinSignalAmplitude(OnlineIdentificationMultisinusTest* p) { return SimTest.AMPLITUDE_MIN; }
        public static Double getSignalAmplitude(OnlineIdentificationMultisinusTest* p) { return Sim.Test(p).Amplitude; }
        public static EMultisinusTestType getTestType(OnlineIdentificationMultisinusTest* p) { return (EMultisinusTestType)Sim.Test(p).TestType; }
        public static void setTestType(OnlineIdentificationMultisinusTest* p, EMultisinusTestType t) { Sim.Test(p).TestType = (Int32)t; }
        public static void repeatExecutionTest(OnlineIdentificationMultisinusTest* p, bool v) { Sim.Test(p).Settings["Repeat"] = v ? 1 : 0; }
    }

    public static unsafe class PositionAutoTuningTestPrimitivesWrapper
    {
        public static Double getMaxSignalAmplitude(PositionAutoTuningTest* p) { return SimTest.AMPLITUDE_MAX; }
        public static Double getMinSignalAmplitude(PositionAutoTuningTest* p) { return SimTest.AMPLITUDE_MIN; }
        public static Double getSignalAmplitudeOpenLoop(PositionAutoTuningTest* p) { return Sim.Test(p).OpenLoopAmplitude; }
        public static void setSetPropoerationConstatntWeakRobustnesTestInit(PositionAutoTuningTest* p, UInt32 v) { Sim.Test(p).Settings["ProportionalConstantInitialValue"] = v; }
        public static EMultisinusTestType getTestType(PositionAutoTuningTest* p) { return (EMultisinusTestType)Sim.Test(p).TestType; }
        public static void setTestType(PositionAutoTuningTest* p, EMultisinusTestType t) { Sim.Test(p).TestType = (Int32)t; }
        public static void setCountsPercentage(PositionAutoTuningTest* p, Double v) { SimTest.Check(v, SimTest.AMPLITUDE_MIN, SimTest.AMPLITUDE_MAX); Sim.Test(p).Amplitude = v; }
        public static void setIsOpenLoop(PositionAutoTuningTest* p, bool v) { Sim.Test(p).Settings["IsOpenLoop"] = v ? 1 : 0; }
        public static void setIsHighFrequency(PositionAutoTuningTest* p, bool v) { Sim.Test(p).Settings["IsHighFrequency"] = v ? 1 : 0; }
    }

    public static unsafe class VelocityTuningTestPrimitivesWrapper
    {
        public static Double getMaxSignalAmplitude(VelocityTuningTest* p) { return SimTest.AMPLITUDE_MAX; }
        public static Double getMinSignalAmplitude(VelocityTuningTest* p) { return SimTest.AMPLITUDE_MIN; }
        public static Double getSignalAmplitudeOpenLoop(VelocityTuningTest* p) { return Sim.Test(p).OpenLoopAmplitude; }
        public static void setProportionalConstatntWeakRobustnesTestInit(VelocityTuningTest* p, UInt32 v) { Sim.Test(p).Settings["ProportionalConstantInitialValue"] = v; }
        public static EMultisinusTestType getTestType(VelocityTuningTest* p) { return (EMultisinusTestType)Sim.Test(p).TestType; }
        public static void setTestType(VelocityTuningTest* p, EMultisinusTestType t) { Sim.Test(p).TestType = (Int32)t; }
        public static void setCountsPercentage(VelocityTuningTest* p, Double v) { PositionAutoTuningTestPrimitivesWrapper.setCountsPercentage((PositionAutoTuningTest*)p, v); }
        public static void setIsOpenLoop(VelocityTuningTest* p, bool v) { Sim.Test(p).Settings["IsOpenLoop"] = v ? 1 : 0; }
        public static void setIsHighFrequency(VelocityTuningTest* p, bool v) { Sim.Test(p).Settings["IsHighFrequency"] = v ? 1 : 0; }
        public static void attachCollectedDataBodeReadyCallback(VelocityTuningTest* p, EventCallback callback) { Sim.Test(p).BodeReady = callback; }
        public static void attachEstimatedTransferFunctionReadyCallback(VelocityTuningTest* p, EventCallback callback) { Sim.Test(p).TransferFunctionReady = callback; }
        public static Bode* getCollectedDataBode(VelocityTuningTest* p) { return Sim.Test(p).CollectedBode.Ptr<Bode>(); }
        public static TransferFunction* getEstimatedTransferFunction(VelocityTuningTest* p) { return Sim.Test(p).EstimatedTF.Ptr<TransferFunction>(); }
    }

    public static unsafe class PositionTuningTestPrimitivesWrapper
    {
        public static Double getIntegralGainReal(PositionTuningTest* p) { return Sim.Test(p).Ki; }
        public static Double getProportionalGainReal(PositionTuningTest* p) { return Sim.Test(p).Kp; }
        public static Double getDerivitiveGainReal(PositionTuningTest* p) { return Sim.Test(p).Kd; }
        public static void setDebugParameter(PositionTuningTest* p, Int32 v) { Sim.Test(p).Settings["DebugParameter"] = v; }
        public static void setStepResponseVariable(PositionTuningTest* p, bool v) { Sim.Test(p).Settings["StepResponseVariable"] = v ? 1 : 0; }

        public static void setClosedPositionParam(PositionTuningTest* p, Int32 kp, Int32 kd, Int32 ki)
        {
            SimTest t = Sim.Test(p);
            t.Settings["ClosedPositionKp"] = kp; t.Settings["ClosedPositionKd"] = kd; t.Settings["ClosedPositionKi"] = ki;
        }

        public static void setClosedLoopPositionParamReal(PositionTuningTest* p, Double a, Double b, Double c)
        {
            SimTest t = Sim.Test(p);
            t.Settings["ClosedPositionKpReal"] = a; t.Settings["ClosedPositionKdReal"] = b; t.Settings["ClosedPositionKiReal"] = c;
        }
    }

    public static unsafe class TorqueTuningTestPrimitivesWrapper
    {
        public static Double getIntegralGainReal(TorqueTuningTest* p) { return Sim.Test(p).Ki; }
        public static Double getProportionalGainReal(TorqueTuningTest* p) { return Sim.Test(p).Kp; }
        public static Int32 getStatusMessage(TorqueTuningTest* p) { return (Int32)Sim.Test(p).LastStatus; }
        public static void setStepInputNumberOfPoints(TorqueTuningTest* p, Int32 v) { Sim.Test(p).Settings["StepInputNumberOfPoints"] = v; }
        public static void setStepInputAmplitudePercentage(TorqueTuningTest* p, Int32 v) { Sim.Test(p).Settings["StepInputAmplitudePercentage"] = v; }

        public static void setClosedLoopTorqueParam(TorqueTuningTest* p, Int32 kp, Int32 ki, Int32 limit)
        {
            SimTest t = Sim.Test(p);
            t.Settings["ClosedTorqueKp"] = kp; t.Settings["ClosedTorqueKi"] = ki; t.Settings["ClosedTorqueLimit"] = limit;
        }

        public static void setClosedLoopTorqueParamReal(TorqueTuningTest* p, Double a, Double b) { SimTest t = Sim.Test(p); t.Settings["ClosedTorqueKpReal"] = a; t.Settings["ClosedTorqueKiReal"] = b; }
        public static void setTestType(TorqueTuningTest* p, Int32 v) { Sim.Test(p).TestType = v; }
    }

    public static unsafe class VelocityAutoTuningTestPrimitivesWrapper
    {
        public static Int32 getProportionalGain(VelocityAutoTuningTest* p) { return (Int32)Sim.Test(p).Kp; }
        public static Int32 getDerivitiveGain(VelocityAutoTuningTest* p) { return (Int32)Sim.Test(p).Kd; }
        public static Int32 getIntegralGain(VelocityAutoTuningTest* p) { return (Int32)Sim.Test(p).Ki; }
        public static Int32 getIntegralLimit(VelocityAutoTuningTest* p) { return Sim.Test(p).RatedMilliAmps; }

        public static void setClosedLoopVelocityParam(VelocityAutoTuningTest* p, Int32 kp, Int32 kd, Int32 ki, Int32 limit)
        {
            SimTest t = Sim.Test(p);
            t.Settings["ClosedVelocityKp"] = kp; t.Settings["ClosedVelocityKd"] = kd; t.Settings["ClosedVelocityKi"] = ki; t.Settings["ClosedVelocityLimit"] = limit;
        }

        public static void setStepTargetVelocity(VelocityAutoTuningTest* p, Int32 v) { Sim.Test(p).Settings["StepTargetVelocity"] = v; }
        public static void setInitialControlParamDeterminationPhase(VelocityAutoTuningTest* p, Int32 v) { Sim.Test(p).Settings["InitialControlParamDeterminationPhase"] = v; }
        public static void setTestType(VelocityAutoTuningTest* p, Int32 v) { Sim.Test(p).TestType = v; }
        public static void setProfileAcceleration(VelocityAutoTuningTest* p, Int32 v) { Sim.Test(p).Settings["ProfileAcceleration"] = v; }
        public static void setProfileDeceleration(VelocityAutoTuningTest* p, Int32 v) { Sim.Test(p).Settings["ProfileDeceleration"] = v; }
        public static void setProfileDecelerationToMax(VelocityAutoTuningTest* p) { Sim.Test(p).Settings["ProfileDeceleration"] = UInt32.MaxValue; }
        public static void setProfileAccelerationToMax(VelocityAutoTuningTest* p) { Sim.Test(p).Settings["ProfileAcceleration"] = UInt32.MaxValue; }
    }

    public static unsafe class IdentificationElectricalTestPrimitivesWrapper
    {
        public static void setClosedLoopTorqueParam(IdentificationElectricalTest* p, Int32 kp, Int32 ki, Int32 limit)
        {
            SimTest t = Sim.Test(p);
            t.Settings["ClosedTorqueKp"] = kp; t.Settings["ClosedTorqueKi"] = ki; t.Settings["ClosedTorqueLimit"] = limit;
        }

        public static void setDisturbanceAmplitude(IdentificationElectricalTest* p, Int32 v) { Sim.Test(p).Settings["DisturbanceAmplitude"] = v; }
        public static void setOpenLoopMeasurement(IdentificationElectricalTest* p) { Sim.Test(p).Settings["OpenLoopMeasurement"] = 1; }
        public static void setInjectionPoint(IdentificationElectricalTest* p, Int32 v) { Sim.Test(p).Settings["InjectionPoint"] = v; }
        public static void setTorqueOffset(IdentificationElectricalTest* p, Int32 v) { Sim.Test(p).Settings["TorqueOffset"] = v; }
    }

    public static unsafe class IdentificationMechanicalTestPrimitivesWrapper
    {
        public static void setClosedLoopTorqueParam(IdentificationMechanicalTest* p, Int32 kp, Int32 ki, Int32 limit)
        {
            IdentificationElectricalTestPrimitivesWrapper.setClosedLoopTorqueParam((IdentificationElectricalTest*)p, kp, ki, limit);
        }

        public static void setClosedLoopMechanicalParam(IdentificationMechanicalTest* p, Int32 ttf, Int32 ts, Int32 kratio, Int32 t)
        {
            SimTest test = Sim.Test(p);
            test.Settings["Ttf"] = ttf; test.Settings["Ts"] = ts; test.Settings["Kratio"] = kratio; test.Settings["T"] = t;
        }

        public static void setCenterValueActual(IdentificationMechanicalTest* p) { Sim.Test(p).Settings["CenterValueActual"] = 1; }
        public static void setDisturbanceAmplitude(IdentificationMechanicalTest* p, Int32 v) { Sim.Test(p).Settings["DisturbanceAmplitude"] = v; }
        public static void setOpenLoopMeasurement(IdentificationMechanicalTest* p, bool v) { Sim.Test(p).Settings["OpenLoopMeasurement"] = v ? 1 : 0; }
        public static void setBypassTorqueLoop(IdentificationMechanicalTest* p, bool v) { Sim.Test(p).Settings["BypassTorqueLoop"] = v ? 1 : 0; }
        public static void setInjectionPoint(IdentificationMechanicalTest* p, Int32 v) { Sim.Test(p).Settings["InjectionPoint"] = v; }
        public static void setTargetValue(IdentificationMechanicalTest* p, Int32 v) { Sim.Test(p).Settings["TargetValue"] = v; }
        public static void setCenterValue(IdentificationMechanicalTest* p, Int32 v) { Sim.Test(p).Settings["CenterValue"] = v; }
    }
}
