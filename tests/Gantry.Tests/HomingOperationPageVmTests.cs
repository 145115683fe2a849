/*
 * Checks that the homing page's Start command needs both axes connected in an online window, and
 * that Stop is off while nothing runs.
 */
using Gantry.Model;
using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Xunit;

namespace Gantry.Tests
{
    public class HomingOperationPageVmTests
    {
        [Fact]
        public void GantryHoming_StartsOnlyWhenBothAxesAreConnectedAndNormal()
        {
            using (var bed = new TestBed(connect: true))
            {
                var window = new GantryWindowVm(GantryStartDialogVm.ConnectTypes.Online, GantryFunctionSelectDialogVm.FunctionTypes.Torque, null, null);
                var page = window.HomingOperationPageVm;

                Assert.Equal(GantryStartDialogVm.ConnectTypes.Online, window.ConnectType);
                // Both simulated drives are connected, so Start is allowed while Stop has nothing
                // to stop.
                Assert.True(page.StartCommand.CanExecute(null));
                Assert.False(page.StopCommand.CanExecute(null));

                // Disconnecting only axis 2 is enough to turn Start off.
                GantryManager.Instance.Axis2.DisConnect();
                Assert.False(page.StartCommand.CanExecute(null));
            }
        }
    }
}
