/*
 * Checks the object dictionary that TestBed fills from the default objects database. The first
 * test checks that it holds every key listed here, each with two values; the second checks that
 * ObjectsToDic rebuilds each entry from its defaults.
 */
using Gantry.Model;
using Xunit;

namespace Gantry.Tests
{
    public class ObjectsTests
    {
        [Fact]
        public void ObjectsToDic_FromTheShippedFileHoldsEveryKeyThePagesUse()
        {
            using (new TestBed())
            {
                var dic = GantryManager.Instance.Objects.ObjectsDic;

                // A key is the object index shifted left 8 bits with the subindex in the low byte,
                // as the 0x609902 checks below show.
                foreach (int key in new[] { 0x350400, 0x351200, 0x351300, 0x351400, 0x535000, 0x535100, 0x535200, 0x607700, 0x607A00,
                                            0x607C00, 0x608100, 0x608300, 0x608400, 0x609800, 0x609901, 0x609902, 0x609A00, 0x60FF00 })
                {
                    Assert.True(dic.ContainsKey(key), key.ToString("X6"));
                    Assert.Equal(2, dic[key].Values.Count);
                }
                Assert.Equal(0x6099, dic[0x609902].Config.Assort);
                Assert.Equal(2, dic[0x609902].Config.No);
                var homingMethods = dic[0x609800].Config;
                // Homing method 37 is among the choices, and the two selection lists have equal
                // counts.
                Assert.Contains(37, homingMethods.ParameterSelectionItemsValue);
                Assert.Equal(homingMethods.ParameterSelectionItemsValue.Count, homingMethods.ParameterSelectionItems.Count);
                // The current value is one of the offered choices.
                Assert.Contains(dic[0x609800].Values[0], homingMethods.ParameterSelectionItemsValue);
            }
        }

        [Fact]
        public void ObjectsToDic_StartsEachObjectFromItsDefaults()
        {
            using (new TestBed())
            {
                var speed = GantryManager.Instance.Objects.ObjectsDic[0x60FF00];
                // Changes one live value so the rebuild has something to undo.
                speed.Values[1] = 12345;

                GantryManager.Instance.Objects.ObjectsToDic();

                Assert.Equal(speed.Config.DefaultValues, GantryManager.Instance.Objects.ObjectsDic[0x60FF00].Values);
                // The rebuilt values equal the defaults but form a new list, so editing them
                // leaves DefaultValues unchanged.
                Assert.NotSame(speed.Config.DefaultValues, GantryManager.Instance.Objects.ObjectsDic[0x60FF00].Values);
            }
        }
    }
}
