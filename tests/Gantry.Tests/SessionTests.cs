/*
 * Checks that a saved session opens into a new window. The session is saved from one gantry window
 * through CreateGntFile and SaveFile, then opened through LoadFile and LoadGntFile. The adjustment
 * page settings, rows, search items, the manager's gantry tables and the export command must all
 * come back as they were.
 */
using Gantry.Model;
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Drivers;
using System.IO;
using System.Linq;
using Xunit;

namespace Gantry.Tests
{
    public class SessionTests
    {
        private static GantryWindowVm Window() =>
            new GantryWindowVm(GantryStartDialogVm.ConnectTypes.Offline, GantryFunctionSelectDialogVm.FunctionTypes.Torque, null, null);

        [Fact]
        public void SaveThenOpen_PutsTheWholeSessionBackInTheWindow()
        {
            using (var bed = new TestBed())
            {
                var saved = Window();
                var page = saved.AdjustmentPageVm;
                // CreateAdjustmentItems raises this event, so an empty handler is attached first.
                page.UpdateAdjustmentItemsEvent += (s, e) => { };
                page.GantryTableDialogStartPosition = 50;
                page.GantryTableDialogStepValue = 100;
                page.GantryTableDialogCountValue = 3;
                // Start 50, step 100 and count 3 give rows at 50, 150 and 250, so the end position
                // checked below is 50 + 100 * (3 - 1) = 250.
                page.GantryTableDialogInputType = GantryTableDialogVm.InputTypes.Step;
                page.CreateAdjustmentItems();
                page.AdjustmentItems[1].RunState = AdjustmentItem.RunStateTypes.AdjustedOK;
                page.AdjustmentItems[1].CorrectionValue = 4;
                page.AdjustmentItems[1].SearchItems.Add(new SearchItem { PositionY1 = 150, PositionY2 = 154, Torque = -0.5 });
                page.WarmUpCount = 3;
                page.SearchStep = 2;
                page.Speed = 1234;
                page.IsRepeatedCorrection = true;
                // Axis 1's table only needs its values to round-trip; its other fields stay at
                // their defaults.
                GantryManager.Instance.ParamsAxis1 = new GantryParameters { Count = 1, Values = { 9 } };
                GantryManager.Instance.ParamsAxis2 = new GantryParameters { StartPosition = 50, Step = 100, Count = 3, Values = { 0, 4, 8 } };
                string path = Path.Combine(bed.Folder, "session.gnt");
                Assert.True(GantryManager.Instance.SaveFile(path, saved.CreateGntFile()));
                // Clearing the manager's tables means the checks below pass only if LoadGntFile
                // restores them from the file.
                GantryManager.Instance.ParamsAxis1 = GantryManager.Instance.ParamsAxis2 = null;

                // A fresh window, so nothing but the file can supply the values.
                var opened = Window();
                opened.LoadGntFile(GantryManager.Instance.LoadFile(path));

                var loaded = opened.AdjustmentPageVm;
                Assert.Equal((50, 250, 100, 3, GantryTableDialogVm.InputTypes.Step),
                    (loaded.GantryTableDialogStartPosition, loaded.GantryTableDialogEndPosition, loaded.GantryTableDialogStepValue, loaded.GantryTableDialogCountValue, loaded.GantryTableDialogInputType));
                // Speed is compared as a long.
                Assert.Equal((3, 2, 1234L, true), (loaded.WarmUpCount, loaded.SearchStep, loaded.Speed, loaded.IsRepeatedCorrection));
                Assert.Equal(new[] { 50, 150, 250 }, loaded.AdjustmentItems.Select(x => x.Position));
                Assert.Equal(AdjustmentItem.RunStateTypes.AdjustedOK, loaded.AdjustmentItems[1].RunState);
                Assert.Equal(4, loaded.AdjustmentItems[1].CorrectionValue);
                Assert.Equal(154, loaded.AdjustmentItems[1].SearchItems.Single().PositionY2);
                // With rows loaded from the file, the export command is enabled.
                Assert.True(loaded.ExportCommand.CanExecute(null));
                Assert.Equal(new[] { 9 }, GantryManager.Instance.ParamsAxis1.Values);
                Assert.Equal(new[] { 0, 4, 8 }, GantryManager.Instance.ParamsAxis2.Values);
            }
        }
    }
}
