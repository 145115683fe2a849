// Stand-in for the amplifiers themselves (not a real device): two simulated servo amplifiers that drive the
// two ends of one gantry beam. A6Comm connects to them instead of to hardware.
using Minas6Tools.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Minas6Tools.Simulation
{
    /// <summary>
    /// The bus of the two simulated amplifiers and the beam that joins them.
    /// The beam is square when the end on the second amplifier stands at
    /// mech1 + SkewOffset + SkewSlope * mech1; the distance from there is the misalignment,
    /// which both servos feel as torque with opposite signs.
    /// </summary>
    public class SimulatedBus
    {
        #region 定数
        /// <summary>Torque per command unit of misalignment [%]</summary>
        private const double TorquePerUnit = 0.5;
        /// <summary>Torque beyond which both amplifiers trip [%]</summary>
        private const double OverloadTorque = 300.0;
        /// <summary>Misalignment of the rails at mechanical position 0 [command units]</summary>
        private const double SkewOffset = 3.0;
        /// <summary>Misalignment of the rails per command unit of travel</summary>
        private const double SkewSlope = 0.005;
        #endregion

        #region プロパティ
        /// <summary>The bus the program connects to</summary>
        public static SimulatedBus Instance { get; } = new SimulatedBus();

        /// <summary>The two amplifiers; the first drives the end that the skew is measured from</summary>
        public List<SimulatedAmplifier> Amplifiers { get; }

        /// <summary>Connection information of the amplifiers</summary>
        public IEnumerable<Device> Devices => Amplifiers.Select(x => new Device { Model = x.Model, Serial = x.Serial });

        /// <summary>Lock of the whole simulation</summary>
        internal object Sync { get; } = new object();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Two amplifiers, the beam square at 500 command units from the mechanical origin.
        /// </summary>
        private SimulatedBus()
        {
            Amplifiers = new List<SimulatedAmplifier>
            {
                new SimulatedAmplifier(this, "SIM-AMP", "SIM0001"),
                new SimulatedAmplifier(this, "SIM-AMP", "SIM0002"),
            };
            Amplifiers[0].Mech = 500;
            Amplifiers[1].Mech = SquarePosition(500);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// The amplifier with the device's model and serial, or null.
        /// </summary>
        internal SimulatedAmplifier Find(Device device)
        {
            return Amplifiers.FirstOrDefault(x => device != null && x.Model == device.Model && x.Serial == device.Serial);
        }

        /// <summary>
        /// Torque of an amplifier [%]: the misalignment while both servos hold the beam, else 0.
        /// </summary>
        internal double TorqueOf(SimulatedAmplifier amplifier)
        {
            if (!Amplifiers[0].IsServoOn || !Amplifiers[1].IsServoOn)
            {
                return 0;
            }
            double misalignment = SquarePosition(Amplifiers[0].Mech) - Amplifiers[1].Mech;
            return (amplifier == Amplifiers[0] ? 1 : -1) * TorquePerUnit * misalignment;
        }

        /// <summary>
        /// Advances every move to now; an end whose servo is off follows the other end, and a
        /// misalignment that the servos cannot hold trips both amplifiers.
        /// </summary>
        internal void Update()
        {
            long now = Stopwatch.GetTimestamp();
            foreach (var amplifier in Amplifiers)
            {
                amplifier.Advance((now - amplifier.LastUpdate) / (double)Stopwatch.Frequency);
                amplifier.LastUpdate = now;
            }

            SimulatedAmplifier first = Amplifiers[0], second = Amplifiers[1];
            if (first.IsServoOn && !second.IsServoOn)
            {
                second.Mech = SquarePosition(first.Mech);
            }
            else if (second.IsServoOn && !first.IsServoOn)
            {
                first.Mech = (second.Mech - SkewOffset) / (1 + SkewSlope);
            }
            else if (first.IsServoOn && Math.Abs(TorqueOf(first)) > OverloadTorque)
            {
                first.Trip();
                second.Trip();
            }
        }

        /// <summary>
        /// Where the second end stands when the beam is square [mechanical position].
        /// </summary>
        private double SquarePosition(double mech1)
        {
            return mech1 + SkewOffset + SkewSlope * mech1;
        }
        #endregion
    }
}
