/*
 * Checks Operation.TakeDifferenceInObjectsAndParameters, which compares the shared settings of the
 * given axes and lists each one that differs as "Name: first / second". It returns an empty list
 * when none differ and null when an axis cannot be read.
 */
using Gantry.Model;
using Gantry.Utilities;
using Minas6Tools;
using Minas6Tools.Drivers;
using Xunit;

namespace Gantry.Tests
{
    public class OperationTests
    {
        [Fact]
        public void TakeDifference_ListsOnlySharedSettingsThatDifferAndFailsOnAReadFailure()
        {
            using (new TestBed(connect: true))
            {
                GantryManager manager = GantryManager.Instance;
                IComm axis1 = manager.Axis1, axis2 = manager.Axis2;
                // Every configured object is set to 5 on both axes, so only the later changes can
                // differ.
                foreach (var config in manager.ObjectsConfigs)
                {
                    axis1.SetObject(config.Assort, config.No, 5);
                    axis2.SetObject(config.Assort, config.No, 5);
                }
                // What gantry homing leaves: axis 2 homed in place by method 37 after moving alone,
                // and live values that differ per axis.
                new TestRunA6CiA(axis1).SetMoveOriginParams(19, 1000, 100, 1000, 0, 10000, 1000, 100000);
                new TestRunA6CiA(axis2).SetMoveOriginParams(37, 1000, 100, 1000, 0, 10000, 1000, 100000);
                new TestRunA6CiA(axis2).SetMoveParams(2000, 50, 50, PositioningOption.Absolute);
                axis2.SetObject(0x607A, 0, 1234);
                axis2.SetObject(0x6077, 0, -30);
                axis2.SetObject(0x607C, 0, 12);
                axis1.SetObject(0x60FF, 0, 0);

                // The homing and move settings and the live values set differently above do not
                // count as differences.
                Assert.Empty(Operation.TakeDifferenceInObjectsAndParameters(new[] { axis1, axis2 }));

                axis2.SetObject(0x3512, 0, 7);
                axis2.SetParameter(0, 9, 4);
                // Axis 1's value comes first; its parameter 0, 9 was never set, hence 0 / 4.
                Assert.Equal(new[] { "OverloadLevel: 5 / 7", "ElectronicGearNumerator: 0 / 4" }, Operation.TakeDifferenceInObjectsAndParameters(new[] { axis1, axis2 }));
                // The parameter is reset so that only the disconnect sets the last call apart.
                axis2.SetParameter(0, 9, 0);
                axis2.DisConnect();
                Assert.Null(Operation.TakeDifferenceInObjectsAndParameters(new[] { axis1, axis2 }));
            }
        }
    }
}
