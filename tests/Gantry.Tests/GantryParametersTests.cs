/*
 * Checks GantryManager's reading and writing of gantry correction tables on the two connected
 * simulated drives. It covers the per-axis tables held in ParamsAxis1 and ParamsAxis2, and the
 * laser tables addressed by an axis index. Index 1 reaches the second drive, as the Amplifier2
 * checks show, and index 0 reaches the first. Every test works on the shared GantryManager
 * singleton, so each one sets the tables it checks.
 */
using Gantry.Model;
using Minas6Tools.Drivers;
using Xunit;

namespace Gantry.Tests
{
    public class GantryParametersTests
    {
        /// <summary>
        /// Builds a table starting at -500 with step 100, whose Count always matches the number of
        /// values given.
        /// </summary>
        private static GantryParameters Table(params int[] values) =>
            new GantryParameters { StartPosition = -500, Step = 100, Count = values.Length, Values = new System.Collections.Generic.List<int>(values) };

        [Fact]
        public void WriteParams_WritesEachAxisOwnTableToRamThenEeprom()
        {
            using (var bed = new TestBed(connect: true))
            {
                GantryManager manager = GantryManager.Instance;
                manager.ParamsAxis1 = Table(1, 2, 3);
                manager.ParamsAxis2 = Table(-4, 5);

                Assert.True(manager.WriteParams(GantryParameters.AxisTypes.Axs1, GantryParameters.WriteTypes.RAM));
                Assert.True(manager.WriteParams(GantryParameters.AxisTypes.Axs2, GantryParameters.WriteTypes.RAM));
                Assert.True(manager.WriteParams(GantryParameters.AxisTypes.Axs2, GantryParameters.WriteTypes.EEPROM));
                // Clearing both tables means the reads below can pass only by refilling them from
                // the drives.
                manager.ParamsAxis1 = manager.ParamsAxis2 = null;

                Assert.True(manager.ReadParams(GantryParameters.AxisTypes.Axs1));
                Assert.True(manager.ReadParams(GantryParameters.AxisTypes.Axs2));
                Assert.Equal(new[] { 1, 2, 3 }, manager.ParamsAxis1.Values);
                // The start position comes back too, not only the values.
                Assert.Equal(-500, manager.ParamsAxis1.StartPosition);
                Assert.Equal(new[] { -4, 5 }, manager.ParamsAxis2.Values);
                // Only axis 2 was written to EEPROM, and its simulated amplifier's EEPROM table
                // now holds those values.
                Assert.Equal(new[] { -4, 5 }, bed.Amplifier2.EepromTable.Values);
            }
        }

        [Fact]
        public void ReadLaserParams_ReadsTheTableOnlyWhenTheCorrectionIsSelected()
        {
            using (var bed = new TestBed(connect: true))
            {
                GantryManager manager = GantryManager.Instance;
                Assert.True(manager.WriteLaserParams(1, Table(7, 8), GantryParameters.WriteTypes.RAM));
                Assert.True(manager.Axis2.WriteGantryAdjustmentDisable());

                // With correction switched off on axis 2, the read still succeeds. It reports
                // correction disabled and hands back a table with no values, even though RAM holds
                // 7, 8.
                Assert.True(manager.ReadLaserParams(1, out var off, out bool offEnabled));
                Assert.False(offEnabled);
                Assert.Empty(off.Values);

                Assert.True(manager.WriteLaserParams(1, Table(9, 10, 11), GantryParameters.WriteTypes.RAM));
                // A null table with EEPROM stores what RAM already holds, here 9, 10, 11. After
                // these writes the read reports correction enabled again.
                Assert.True(manager.WriteLaserParams(1, null, GantryParameters.WriteTypes.EEPROM));
                Assert.True(manager.ReadLaserParams(1, out var on, out bool onEnabled));
                Assert.True(onEnabled);
                Assert.Equal(new[] { 9, 10, 11 }, on.Values);
                Assert.Equal(new[] { 9, 10, 11 }, bed.Amplifier2.EepromTable.Values);
            }
        }

        [Fact]
        public void ParameterAccess_FailsOnADisconnectedAxisAndKeepsWhatWasRead()
        {
            using (var bed = new TestBed(connect: true))
            {
                GantryManager manager = GantryManager.Instance;
                manager.ParamsAxis1 = Table(1);
                // Only axis 1 is disconnected, and it is the axis every call below addresses.
                manager.Axis1.DisConnect();

                Assert.False(manager.ReadParams(GantryParameters.AxisTypes.Axs1));
                // A failed read leaves the table read earlier in place instead of clearing it.
                Assert.Equal(new[] { 1 }, manager.ParamsAxis1.Values);
                Assert.False(manager.WriteParams(GantryParameters.AxisTypes.Axs1, GantryParameters.WriteTypes.RAM));
                Assert.False(manager.WriteLaserParams(0, Table(1), GantryParameters.WriteTypes.RAM));
                Assert.False(manager.ReadLaserParams(0, out _, out bool enabled));
                // The enabled flag comes back false when the read fails.
                Assert.False(enabled);
            }
        }
    }
}
