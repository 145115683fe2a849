/*
 * Checks how the adjustment page builds its table of adjustment rows from the table-dialog values,
 * and how it turns the rows' correction values into the second axis's gantry table in
 * GantryManager. Each test gets the page from an offline torque-mode GantryWindowVm, so the home
 * offset set on that window reaches the page. The second test also connects the simulated drives,
 * because the second drive's polarity decides how the table is laid out.
 */
using Gantry.Model;
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Gantry.ViewModel.Pages;
using Minas6Tools.Drivers;
using System.Linq;
using Xunit;

namespace Gantry.Tests
{
    public class AdjustmentPageVmTests
    {
        /// <summary>The adjustment page as the gantry window builds it.</summary>
        private static (GantryWindowVm, AdjustmentPageVm) Window()
        {
            var window = new GantryWindowVm(GantryStartDialogVm.ConnectTypes.Offline, GantryFunctionSelectDialogVm.FunctionTypes.Torque, null, null);
            return (window, window.AdjustmentPageVm);
        }

        [Fact]
        public void CreateAdjustmentItems_FromTheDefaultsMakes51RowsEvery200()
        {
            using (new TestBed())
            {
                var (_, page) = Window();
                int updates = 0;
                page.UpdateAdjustmentItemsEvent += (s, e) => updates++;

                // With untouched dialog values the page spans 0 to 10000 in steps of 200. That is
                // 10000 / 200 + 1 = 51 rows, numbered from 1, all not yet adjusted, and the update
                // event is raised exactly once.
                page.CreateAdjustmentItems();

                Assert.Equal(51, page.AdjustmentItems.Count);
                Assert.Equal(Enumerable.Range(0, 51).Select(i => i * 200), page.AdjustmentItems.Select(x => x.Position));
                Assert.Equal(Enumerable.Range(1, 51), page.AdjustmentItems.Select(x => x.No));
                Assert.All(page.AdjustmentItems, x => Assert.Equal(AdjustmentItem.RunStateTypes.NotAdjusted, x.RunState));
                Assert.Equal(10000, page.GantryTableDialogEndPosition);
                Assert.Equal(1, updates);
            }
        }

        [Theory]
        [InlineData(PolarityTypes.Forward, -100, new[] { 0, 1, 2, 3 })]
        [InlineData(PolarityTypes.Reverse, -500, new[] { -3, -2, -1, 0 })]
        public void CreateGantryParametersOnAxis2_PutsTheTableInDriveCoordinates(PolarityTypes polarity, int start, int[] values)
        {
            using (var bed = new TestBed(connect: true))
            {
                var (window, page) = Window();
                // CreateAdjustmentItems raises this event, as the first test counts, so an empty
                // handler is attached before calling it.
                page.UpdateAdjustmentItemsEvent += (s, e) => { };
                page.GantryTableDialogStartPosition = 100;
                page.GantryTableDialogStepValue = 200;
                page.GantryTableDialogCountValue = 4;
                page.CreateAdjustmentItems();
                // The rows sit at 100, 300, 500 and 700 and get the correction values 0, 1, 2 and
                // 3.
                foreach (var item in page.AdjustmentItems)
                {
                    item.CorrectionValue = item.No - 1;
                }
                window.HomeOffsetAxis2 = 200;
                bed.Amplifier2.Polarity = polarity;
                // Polarity is put back to Forward even when the call throws, because the simulated
                // amplifier is one instance shared by every later test.
                try
                {
                    page.CreateGantryParametersOnAxis2();
                }
                finally
                {
                    bed.Amplifier2.Polarity = PolarityTypes.Forward;
                }

                // Worked example: less the home offset 200, the positions are -100, 100, 300 and
                // 500. Forward keeps that order, giving start -100 and the corrections unchanged.
                // Reverse negates and reverses them to -500 through 100, giving start -500 and
                // corrections -3, -2, -1, 0.
                GantryParameters table = GantryManager.Instance.ParamsAxis2;
                Assert.Equal(start, table.StartPosition);
                Assert.Equal(200, table.Step);
                Assert.Equal(4, table.Count);
                Assert.Equal(values, table.Values);
            }
        }
    }
}
