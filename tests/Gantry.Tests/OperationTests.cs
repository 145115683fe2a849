using Gantry.Model;
using Gantry.Utilities;
using Minas6Tools.Drivers;
using Xunit;

namespace Gantry.Tests
{
    public class OperationTests
    {
        [Fact]
        public void TakeDifference_ListsWhereTheAxesDifferAndFailsOnAReadFailure()
        {
            using (new TestBed(connect: true))
            {
                IComm axis1 = GantryManager.Instance.Axis1, axis2 = GantryManager.Instance.Axis2;
                foreach (var config in GantryManager.Instance.ObjectsConfigs)
                {
                    axis1.SetObject(config.Assort, config.No, 5);
                    axis2.SetObject(config.Assort, config.No, 5);
                }
                axis2.SetObject(0x6081, 0, 7);
                axis2.SetParameter(0, 9, 4);

                var differences = Operation.TakeDifferenceInObjectsAndParameters(new[] { axis1, axis2 });

                Assert.Equal(new[] { "ProfileVelocity: 5 / 7", "ElectronicGearNumerator: 0 / 4" }, differences);
                axis2.SetParameter(0, 9, 0);
                axis2.DisConnect();
                Assert.Null(Operation.TakeDifferenceInObjectsAndParameters(new[] { axis1, axis2 }));
            }
        }
    }
}
