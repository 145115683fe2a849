// Stand-in for the servo amplifier library (not the real one): the communication with one amplifier.
using Minas6Tools.Common;

namespace Minas6Tools.Drivers
{
    /// <summary>
    /// Communication with one amplifier.
    /// </summary>
    public interface IComm
    {
        bool IsConnected { get; }
        bool IsServoOn { get; }
        bool IsRunMode { get; }
        bool IsAtHome { get; }
        AlarmStateTypes AlarmState { get; }
        PolarityTypes Polarity { get; }
        /// <summary>Torque [%], null when it cannot be read</summary>
        double? Torque { get; }
        /// <summary>Power drive state; bit 0x08 is a fault</summary>
        int PDSState { get; }
        /// <summary>Position given to the home [command units]</summary>
        int? HomeOffset { get; }

        void Connect(Device device);
        void DisConnect();

        bool ReadGantryParameters(out GantryParameters gantryParameters);
        bool WriteGantryParametersToRAM(GantryParameters gantryParameters);
        bool WriteGantryParametersToEEPROM();
        /// <summary>Clears the correction selection (bits 0x30 of parameter 5/106) in RAM</summary>
        bool WriteGantryAdjustmentDisable();
        bool WriteLaserGantryParametersToEEPROM();

        bool GetParameter(int assort, int no, out int value);
        bool SetParameter(int assort, int no, int value);
        bool GetObject(int assort, int no, out int value);
        void SetObject(int assort, int no, int value);
        bool WriteGantryAxisControlParameter(int assort, int no, int value);
    }
}
