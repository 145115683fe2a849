// Stand-in for the servo amplifier library (not the real one): the test run of one amplifier through its
// A6Comm, here on a simulated amplifier.
using Minas6Tools.Drivers;
using Minas6Tools.Simulation;
using System.Threading.Tasks;

namespace Minas6Tools
{
    /// <summary>
    /// Test run (servo, positioning, homing, jog) of the amplifier that an A6Comm is connected to.
    /// </summary>
    public class TestRunA6CiA : ITestRun
    {
        private readonly A6Comm comm;
        /// <summary>How Move reads its value</summary>
        private PositioningOption option = PositioningOption.Relative;

        /// <summary>
        /// The comm may be connected later; every call goes to the amplifier it holds then.
        /// </summary>
        public TestRunA6CiA(IComm comm)
        {
            this.comm = comm as A6Comm;
        }

        public int? Position => Run(x => (int?)x.Position, null);

        public bool SetMoveParams(uint speed, uint acceleration, uint deceleration, PositioningOption option)
        {
            this.option = option;
            return Set(SimulatedAmplifier.ProfileVelocity, (int)speed)
                && Set(SimulatedAmplifier.ProfileAcceleration, (int)acceleration)
                && Set(SimulatedAmplifier.ProfileDeceleration, (int)deceleration);
        }

        public bool Move(int value) => Run(x => x.MoveTo(option == PositioningOption.Relative ? x.Position + value : value), false);

        public bool MoveDone() => Run(x => x.MoveDone, false);

        public void MoveStop() => Run(x => { x.Stop(); return true; }, false);

        public bool ServoOn() => Run(x => x.ServoOn(), false);

        public bool ServoOff() => Run(x => { x.ServoOff(); return true; }, false);

        /// <summary>
        /// The pre-operation of the magnetic pole position estimation: it takes a moment and needs an
        /// amplifier without alarm.
        /// </summary>
        public async Task<bool> MagneticPolePosEstPreOperation()
        {
            await Task.Delay(100);
            return Run(x => x.AlarmState == AlarmStateTypes.Normal, false);
        }

        public bool SetMoveOriginParams(sbyte method, ushort torqueLimit, ushort recogTime, uint detectionVelocity, int offset, uint highSpeed, uint lowSpeed, uint acceleration)
        {
            return Set(SimulatedAmplifier.HomingMethod, method)
                && Set(SimulatedAmplifier.TorqueLimit, torqueLimit)
                && Set(SimulatedAmplifier.RecogTime, recogTime)
                && Set(SimulatedAmplifier.HomingDetectionVelocity, (int)detectionVelocity)
                && Set(SimulatedAmplifier.HomeOffset, offset)
                && Set(SimulatedAmplifier.HomingHighSpeed, (int)highSpeed)
                && Set(SimulatedAmplifier.HomingLowSpeed, (int)lowSpeed)
                && Set(SimulatedAmplifier.HomingAcceleration, (int)acceleration);
        }

        public bool MoveOrigin() => Run(x => x.Home(), false);

        public void SetJogMoveParams(uint acceleration, uint deceleration)
        {
            Set(SimulatedAmplifier.ProfileAcceleration, (int)acceleration);
            Set(SimulatedAmplifier.ProfileDeceleration, (int)deceleration);
        }

        private bool Set((int, int) key, int value) => comm != null && comm.SetObjectChecked(key, value);

        private T Run<T>(System.Func<SimulatedAmplifier, T> action, T fallback) => comm == null ? fallback : comm.Run(action, fallback);
    }
}
