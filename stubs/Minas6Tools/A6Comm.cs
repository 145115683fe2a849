// Stand-in for the servo amplifier library (not the real one): the communication with one amplifier,
// here one of the simulated amplifiers of SimulatedBus.
using Minas6Tools.Common;
using Minas6Tools.Drivers;
using Minas6Tools.Simulation;
using System;

namespace Minas6Tools
{
    /// <summary>
    /// Communication with one amplifier on the simulated bus.
    /// </summary>
    public class A6Comm : IComm
    {
        /// <summary>The connected amplifier, null while disconnected</summary>
        internal SimulatedAmplifier Amplifier { get; private set; }

        public bool IsConnected => Amplifier != null;
        public bool IsServoOn => Run(x => x.IsServoOn, false);
        public bool IsRunMode => IsConnected;
        public bool IsAtHome => Run(x => x.IsAtHome, false);
        public AlarmStateTypes AlarmState => Run(x => x.AlarmState, AlarmStateTypes.UNKNOWN);
        public PolarityTypes Polarity => Run(x => x.Polarity, PolarityTypes.Reserved);
        public double? Torque => Run(x => (double?)x.Torque, null);
        public int PDSState => Run(x => x.PDSState, 0);
        public int? HomeOffset => Run(x => (int?)x.GetObject(SimulatedAmplifier.HomeOffset), null);

        /// <summary>
        /// Connects to the amplifier with the device's model and serial, when no one else holds it.
        /// </summary>
        public void Connect(Device device)
        {
            lock (SimulatedBus.Instance.Sync)
            {
                DisConnect();
                var amplifier = SimulatedBus.Instance.Find(device);
                if (amplifier == null || amplifier.IsConnected)
                {
                    return;
                }
                amplifier.IsConnected = true;
                Amplifier = amplifier;
            }
        }

        /// <summary>
        /// Releases the amplifier; its servo drops with the connection.
        /// </summary>
        public void DisConnect()
        {
            lock (SimulatedBus.Instance.Sync)
            {
                if (Amplifier == null)
                {
                    return;
                }
                SimulatedBus.Instance.Update();
                Amplifier.ServoOff();
                Amplifier.IsConnected = false;
                Amplifier = null;
            }
        }

        public bool ReadGantryParameters(out GantryParameters gantryParameters)
        {
            gantryParameters = Run(x => x.RamTable.Clone(), null);
            return gantryParameters != null;
        }

        public bool WriteGantryParametersToRAM(GantryParameters gantryParameters) => Run(x => x.WriteTable(gantryParameters), false);

        public bool WriteGantryParametersToEEPROM() => Run(x => { x.SaveToEeprom(); return true; }, false);

        public bool WriteGantryAdjustmentDisable() => Run(x => { x.SetParameter(SimulatedAmplifier.GantryFunction, x.GetParameter(SimulatedAmplifier.GantryFunction) & ~0x30); return true; }, false);

        public bool WriteLaserGantryParametersToEEPROM() => WriteGantryParametersToEEPROM();

        public bool GetParameter(int assort, int no, out int value)
        {
            int? read = Run(x => (int?)x.GetParameter((assort, no)), null);
            value = read ?? 0;
            return read != null;
        }

        public bool SetParameter(int assort, int no, int value) => Run(x => { x.SetParameter((assort, no), value); return true; }, false);

        public bool GetObject(int assort, int no, out int value)
        {
            int? read = Run(x => (int?)x.GetObject((assort, no)), null);
            value = read ?? 0;
            return read != null;
        }

        public void SetObject(int assort, int no, int value) => SetObjectChecked((assort, no), value);

        public bool WriteGantryAxisControlParameter(int assort, int no, int value) => SetObjectChecked((assort, no), value);

        /// <summary>
        /// Writes an object and tells whether the amplifier took it.
        /// </summary>
        internal bool SetObjectChecked((int, int) key, int value) => Run(x => { x.SetObject(key, value); return true; }, false);

        /// <summary>
        /// Runs an action on the connected amplifier with the simulation brought up to now, or
        /// gives the fallback while disconnected.
        /// </summary>
        internal T Run<T>(Func<SimulatedAmplifier, T> action, T fallback)
        {
            lock (SimulatedBus.Instance.Sync)
            {
                if (Amplifier == null)
                {
                    return fallback;
                }
                SimulatedBus.Instance.Update();
                return action(Amplifier);
            }
        }
    }
}
