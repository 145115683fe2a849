// Stand-in for the servo amplifier library (not the real one): the gantry correction table of an amplifier.
using System.Collections.Generic;

namespace Minas6Tools.Drivers
{
    /// <summary>
    /// Gantry correction table: one correction value every Step command units from StartPosition.
    /// </summary>
    public class GantryParameters
    {
        /// <summary>Position of the first value [command units]</summary>
        public int StartPosition { get; set; }

        /// <summary>Distance between two values [command units]</summary>
        public int Step { get; set; }

        /// <summary>Number of values</summary>
        public int Count { get; set; }

        /// <summary>Correction values</summary>
        public List<int> Values { get; set; } = new List<int>();

        /// <summary>Axis of the gantry</summary>
        public enum AxisTypes
        {
            Axs1,
            Axs2
        }

        /// <summary>Memory written to</summary>
        public enum WriteTypes
        {
            RAM,
            EEPROM
        }

        /// <summary>
        /// Copies the table, values included.
        /// </summary>
        internal GantryParameters Clone()
        {
            return new GantryParameters { StartPosition = StartPosition, Step = Step, Count = Count, Values = new List<int>(Values) };
        }
    }
}
