/*
 * Checks that the laser page loads a laser file and turns its rows into a gantry table. It also
 * checks that the page keeps its rows when a later load fails.
 */
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Xunit;

namespace Gantry.Tests
{
    public class LaserInterferometerPageVmTests
    {
        [Fact]
        public void LoadedRows_BecomeATableOfRoundedCommandUnits()
        {
            using (var bed = new TestBed())
            {
                var window = new GantryWindowVm(GantryStartDialogVm.ConnectTypes.Offline, GantryFunctionSelectDialogVm.FunctionTypes.Position, null, null);
                var page = window.LaserInterferometerPageVm;
                // A window opened in Position mode starts on the laser page.
                Assert.Same(page, window.CurrentPageVm);
                string path = bed.Write("laser.csv", "Header\nFILE VERSION,1.0.0\nBody\n1,-20.5,4\n2,-10,-2\n3,0.5,0\n");

                Assert.Equal(0, page.LoadFile(path));
                var table = page.CreateGantryParameters();

                // The positions -20.5, -10 and 0.5 are 10.5 apart. The expected -21 and 11 round
                // those halves away from zero, where .NET's default banker's rounding would give
                // -20 and 10.
                Assert.Equal(-21, table.StartPosition);
                Assert.Equal(11, table.Step);
                Assert.Equal(3, table.Count);
                Assert.Equal(new[] { 4, -2, 0 }, table.Values);

                Assert.Equal(-1, page.LoadFile(bed.Write("broken.csv", "Header\nFILE VERSION,1.0.0\nBody\n1,0,4\n")));
                // The refused one-row file leaves the three rows loaded before it.
                Assert.Equal(3, page.LaserItems.Count);
            }
        }
    }
}
