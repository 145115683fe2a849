/*
 * Checks that GantryManager.SaveFile and LoadFile round-trip a .gnt session: table settings,
 * flags, adjustment rows with their search items, and the second axis's gantry table. It also
 * checks that a search item shared by two rows comes back as one shared object. LoadFile must
 * answer null for a file of another version or for text that is not JSON.
 */
using Gantry.Model;
using Gantry.ViewModel;
using Minas6Tools.Drivers;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Gantry.Tests
{
    public class GntFileTests
    {
        [Fact]
        public void SaveFileThenLoadFile_GivesTheSessionBackWithSharedSearchItemsShared()
        {
            using (var bed = new TestBed())
            {
                // This one instance is placed in both rows, and its TorqueAverage is left null so
                // that a missing value also has to round-trip.
                var shared = new SearchItem { PositionY1 = 200, PositionY2 = 203, TorqueY1 = 1.5, TorqueY2 = -1.5, Torque = 3, Direction = 1, TorqueAverage = null, WarmUpDone = 1 };
                var gntFile = new GntFile
                {
                    StartPosition = 0,
                    EndPosition = 200,
                    StepValue = 200,
                    CountValue = 2,
                    SearchStep = 2,
                    IsRepeatedCorrection = true,
                    AdjustmentItems = new List<AdjustmentItem>
                    {
                        new AdjustmentItem { No = 1, Position = 0, RunState = AdjustmentItem.RunStateTypes.AdjustedOK, CorrectionValue = 3, SearchItems = { shared, new SearchItem { TorqueAverage = 0.25 } } },
                        new AdjustmentItem { No = 2, Position = 200, RunState = AdjustmentItem.RunStateTypes.AdjustedNG, SearchItems = { shared } },
                    },
                    ParamsAxis2 = new GantryParameters { StartPosition = -100, Step = 200, Count = 2, Values = { 3, 0 } },
                };
                // The file goes into the TestBed's scratch folder, which is deleted when the bed
                // is disposed.
                string path = Path.Combine(bed.Folder, "session.gnt");

                Assert.True(GantryManager.Instance.SaveFile(path, gntFile));
                GntFile loaded = GantryManager.Instance.LoadFile(path);

                Assert.Equal(2, loaded.SearchStep);
                Assert.True(loaded.IsRepeatedCorrection);
                Assert.Equal(AdjustmentItem.RunStateTypes.AdjustedNG, loaded.AdjustmentItems[1].RunState);
                Assert.Equal(3, loaded.AdjustmentItems[0].CorrectionValue);
                // Equal compares the loaded item with the original through Equals, since they are
                // different objects. The Same check below asserts that both rows point at one
                // object after loading.
                Assert.Equal(shared, loaded.AdjustmentItems[0].SearchItems[0]);
                Assert.Equal(203, loaded.AdjustmentItems[0].SearchItems[0].PositionY2);
                Assert.Same(loaded.AdjustmentItems[0].SearchItems[0], loaded.AdjustmentItems[1].SearchItems[0]);
                // The second search item sets only TorqueAverage, so its value must survive beside
                // default fields.
                Assert.Equal(0.25, loaded.AdjustmentItems[0].SearchItems[1].TorqueAverage);
                Assert.Equal(new[] { 3, 0 }, loaded.ParamsAxis2.Values);
                Assert.Equal(-100, loaded.ParamsAxis2.StartPosition);
            }
        }

        [Fact]
        public void LoadFile_OfSomethingElseGivesNull()
        {
            using (var bed = new TestBed())
            {
                // Valid JSON whose Version is 2.0 gives null, just as text that is not JSON does.
                Assert.Null(GantryManager.Instance.LoadFile(bed.Write("other.gnt", "{\"Version\":\"2.0\",\"Data\":{}}")));
                Assert.Null(GantryManager.Instance.LoadFile(bed.Write("text.gnt", "not json")));
            }
        }
    }
}
