/*
 * Checks that the online gantry window disables page switching while axis 1's servo is on, and
 * enables it again after servo off.
 */
using Gantry.Model;
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Minas6Tools;
using Xunit;

namespace Gantry.Tests
{
    public class GantryWindowVmTests
    {
        [Fact]
        public void PageSwitching_IsOffWhileTheSelectedAxisServoIsOn()
        {
            using (new TestBed(connect: true))
            {
                var window = new GantryWindowVm(GantryStartDialogVm.ConnectTypes.Online, GantryFunctionSelectDialogVm.FunctionTypes.Torque, null, null);
                // Servo on and off are driven on axis 1 of the connected simulated drives.
                var testRun = new TestRunA6CiA(GantryManager.Instance.Axis1);

                Assert.True(testRun.ServoOn());
                Assert.False(window.ShowHomingOperationPageCommand.CanExecute(null));
                Assert.False(window.ShowAdjustmentPageCommand.CanExecute(null));

                Assert.True(testRun.ServoOff());
                // Once servo is off the homing page can be shown again.
                Assert.True(window.ShowHomingOperationPageCommand.CanExecute(null));
            }
        }
    }
}
