// Stand-in for the servo amplifier library (not the real one): the test run (servo, moves, homing) of one amplifier.
using System.Threading.Tasks;

namespace Minas6Tools.Drivers
{
    /// <summary>
    /// Test run of one amplifier.
    /// </summary>
    public interface ITestRun
    {
        /// <summary>Position [command units], null when it cannot be read</summary>
        int? Position { get; }

        bool SetMoveParams(uint speed, uint acceleration, uint deceleration, PositioningOption option);
        bool Move(int value);
        bool MoveDone();
        void MoveStop();
        bool ServoOn();
        bool ServoOff();
        Task<bool> MagneticPolePosEstPreOperation();
        bool SetMoveOriginParams(sbyte method, ushort torqueLimit, ushort recogTime, uint detectionVelocity, int offset, uint highSpeed, uint lowSpeed, uint acceleration);
        bool MoveOrigin();
        void SetJogMoveParams(uint acceleration, uint deceleration);
    }
}
