// Stand-in for the amplifiers themselves (not a real device): one simulated servo amplifier with its
// parameters, objects, RAM and EEPROM correction table, servo, motion, home and alarm state.
using Minas6Tools.Drivers;
using System;
using System.Collections.Generic;

namespace Minas6Tools.Simulation
{
    /// <summary>
    /// One simulated amplifier. Objects are addressed by (index, subindex), parameters by
    /// (class, number); what was never written reads as its factory value, else 0.
    /// Speeds are command units per second.
    /// </summary>
    public class SimulatedAmplifier
    {
        #region 定数
        /// <summary>Gantry function parameter; bits 0x30 select the correction</summary>
        internal static readonly (int, int) GantryFunction = (5, 106);
        /// <summary>No-motion state register; bit 0x08 tells that a move or homing ended abnormally</summary>
        internal static readonly (int, int) NoMotionState = (34, 3);
        internal static readonly (int, int) TargetPosition = (0x607A, 0);
        internal static readonly (int, int) HomeOffset = (0x607C, 0);
        internal static readonly (int, int) ProfileVelocity = (0x6081, 0);
        internal static readonly (int, int) ProfileAcceleration = (0x6083, 0);
        internal static readonly (int, int) ProfileDeceleration = (0x6084, 0);
        internal static readonly (int, int) HomingMethod = (0x6098, 0);
        internal static readonly (int, int) HomingHighSpeed = (0x6099, 1);
        internal static readonly (int, int) HomingLowSpeed = (0x6099, 2);
        internal static readonly (int, int) HomingAcceleration = (0x609A, 0);
        internal static readonly (int, int) TargetVelocity = (0x60FF, 0);
        internal static readonly (int, int) TorqueLimit = (0x5350, 0);
        internal static readonly (int, int) RecogTime = (0x5351, 0);
        internal static readonly (int, int) HomingDetectionVelocity = (0x5352, 0);

        /// <summary>Number of values that the correction table holds at most</summary>
        private const int MaxTableCount = 250;

        /// <summary>Objects as the amplifier leaves the factory</summary>
        private static readonly Dictionary<(int, int), int> FactoryObjects = new Dictionary<(int, int), int>
        {
            [(0x3504, 0)] = 1,
            [(0x3514, 0)] = 10,
            [TorqueLimit] = 1000,
            [RecogTime] = 100,
            [HomingDetectionVelocity] = 1000,
            [ProfileVelocity] = 10000,
            [ProfileAcceleration] = 100000,
            [ProfileDeceleration] = 100000,
            [HomingMethod] = 19,
            [HomingHighSpeed] = 10000,
            [HomingLowSpeed] = 1000,
            [HomingAcceleration] = 100000,
        };
        #endregion

        #region メンバ変数
        private readonly SimulatedBus bus;
        private readonly Dictionary<(int, int), int> parameters = new Dictionary<(int, int), int>();
        private readonly Dictionary<(int, int), int> objects = new Dictionary<(int, int), int>(FactoryObjects);
        /// <summary>Target of the running move [mechanical position], null when none runs</summary>
        private double? target;
        /// <summary>Speed of the running move, or the signed speed of a jog</summary>
        private double velocity;
        /// <summary>Whether the running move ends in setting the home</summary>
        private bool homing;
        #endregion

        #region プロパティ
        public string Model { get; }
        public string Serial { get; }
        public PolarityTypes Polarity { get; set; } = PolarityTypes.Forward;
        /// <summary>Whether an A6Comm holds the amplifier; it takes one connection at a time</summary>
        internal bool IsConnected { get; set; }
        internal bool IsServoOn { get; private set; }
        internal bool IsAtHome { get; private set; }
        internal AlarmStateTypes AlarmState { get; private set; } = AlarmStateTypes.Normal;
        internal GantryParameters RamTable { get; private set; } = new GantryParameters();
        public GantryParameters EepromTable { get; private set; } = new GantryParameters();

        /// <summary>Position of the motor on its rail</summary>
        internal double Mech { get; set; }
        /// <summary>Mechanical position of command position 0</summary>
        internal double Origin { get; set; }
        /// <summary>Time stamp up to which the motion was advanced</summary>
        internal long LastUpdate { get; set; } = System.Diagnostics.Stopwatch.GetTimestamp();

        /// <summary>Command position [command units]</summary>
        internal int Position => (int)Math.Round(Mech - Origin);
        internal double Torque => bus.TorqueOf(this);
        internal int PDSState => AlarmState == AlarmStateTypes.Alarm ? 0x08 : IsServoOn ? 0x27 : 0x40;
        internal bool MoveDone => target == null && velocity == 0 && AlarmState == AlarmStateTypes.Normal;
        #endregion

        #region コンストラクタ
        internal SimulatedAmplifier(SimulatedBus bus, string model, string serial)
        {
            this.bus = bus;
            Model = model;
            Serial = serial;
        }
        #endregion

        #region メソッド
        internal int GetParameter((int, int) key) => parameters.TryGetValue(key, out int value) ? value : 0;

        internal void SetParameter((int, int) key, int value) => parameters[key] = value;

        internal int GetObject((int, int) key) => objects.TryGetValue(key, out int value) ? value : 0;

        /// <summary>
        /// Writes an object; a target velocity starts a jog, or stops it when 0.
        /// </summary>
        internal void SetObject((int, int) key, int value)
        {
            objects[key] = value;
            if (key == TargetVelocity && target == null && (value == 0 || CanMove()))
            {
                velocity = value;
            }
        }

        /// <summary>
        /// Writes the correction table to RAM and selects the correction.
        /// </summary>
        internal bool WriteTable(GantryParameters gantryParameters)
        {
            if (gantryParameters == null || gantryParameters.Count != gantryParameters.Values.Count || gantryParameters.Count > MaxTableCount)
            {
                return false;
            }
            RamTable = gantryParameters.Clone();
            SetParameter(GantryFunction, GetParameter(GantryFunction) | 0x30);
            return true;
        }

        /// <summary>
        /// Stores the RAM table in EEPROM.
        /// </summary>
        internal void SaveToEeprom()
        {
            EepromTable = RamTable.Clone();
        }

        internal bool ServoOn()
        {
            if (AlarmState != AlarmStateTypes.Normal)
            {
                return false;
            }
            IsServoOn = true;
            return true;
        }

        internal void ServoOff()
        {
            IsServoOn = false;
            Stop();
        }

        /// <summary>
        /// Starts a move to a command position at the profile velocity.
        /// </summary>
        internal bool MoveTo(int position)
        {
            if (!CanMove() || GetObject(ProfileVelocity) <= 0)
            {
                return false;
            }
            objects[TargetPosition] = position;
            target = position + Origin;
            velocity = GetObject(ProfileVelocity);
            homing = false;
            return true;
        }

        /// <summary>
        /// Starts homing: methods 35 and 37 take the current position as home, methods 1 to 34 run
        /// to the home switch at the mechanical origin at the high homing speed.
        /// </summary>
        internal bool Home()
        {
            int method = GetObject(HomingMethod);
            if (!CanMove() || method < 1 || method == 36 || method > 37)
            {
                return false;
            }
            objects[NoMotionState] = 0;
            IsAtHome = false;
            homing = true;
            if (method == 35 || method == 37)
            {
                SetHome();
                return true;
            }
            if (GetObject(HomingHighSpeed) <= 0)
            {
                homing = false;
                return false;
            }
            target = 0;
            velocity = GetObject(HomingHighSpeed);
            return true;
        }

        internal void Stop()
        {
            target = null;
            velocity = 0;
            homing = false;
        }

        /// <summary>
        /// Raises the alarm: the servo drops and the home is lost.
        /// </summary>
        internal void Trip()
        {
            AlarmState = AlarmStateTypes.Alarm;
            IsServoOn = false;
            IsAtHome = false;
            Stop();
            objects[NoMotionState] = GetObject(NoMotionState) | 0x08;
        }

        /// <summary>
        /// Advances the running move or jog by the time passed.
        /// </summary>
        internal void Advance(double seconds)
        {
            if (!IsServoOn)
            {
                Stop();
                return;
            }
            if (target == null)
            {
                Mech += velocity * seconds;
                return;
            }
            double distance = target.Value - Mech;
            double step = velocity * seconds;
            if (Math.Abs(distance) > step)
            {
                Mech += Math.Sign(distance) * step;
                return;
            }
            Mech = target.Value;
            target = null;
            velocity = 0;
            if (homing)
            {
                SetHome();
            }
        }

        private bool CanMove() => IsServoOn && AlarmState == AlarmStateTypes.Normal;

        /// <summary>
        /// Makes the current position the home, at the home offset.
        /// </summary>
        private void SetHome()
        {
            Origin = Mech - GetObject(HomeOffset);
            IsAtHome = true;
            homing = false;
        }
        #endregion
    }
}
