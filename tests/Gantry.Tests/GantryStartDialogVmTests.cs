/*
 * Checks how the start dialog picks its two axes from GantryManager's device list, and when it
 * lets the user confirm.
 */
using Gantry.Model;
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Common;
using Minas6Tools.Simulation;
using System.Linq;
using Xunit;

namespace Gantry.Tests
{
    public class GantryStartDialogVmTests
    {
        [Fact]
        public void StartDialog_PutsTheHostDeviceFirstAndNeedsBothAxesOnline()
        {
            using (new TestBed())
            {
                var devices = SimulatedBus.Instance.Devices.ToList();
                // Copies the simulated bus's devices into the manager's list, which the dialog
                // chooses from.
                GantryManager.Instance.Devices.Clear();
                GantryManager.Instance.Devices.AddRange(devices);

                // The host device is a new object carrying only devices[1]'s Model and Serial.
                // Axis1 still comes back as the listed instance, so the match goes by those
                // values, and the other device becomes Axis2.
                var vm = new GantryStartDialogVm(new Device { Model = devices[1].Model, Serial = devices[1].Serial });

                Assert.Equal(GantryStartDialogVm.ConnectTypes.Online, vm.ConnectType);
                Assert.Same(devices[1], vm.Axis1);
                Assert.Same(devices[0], vm.Axis2);
                Assert.Equal(GantryFunctionSelectDialogVm.FunctionTypes.Torque, vm.GantryFunctionSelectDialogVm.SelectedFunction);
                vm.Axis2 = null;
                // OK needs both axes while online; switching to offline lifts that need.
                Assert.False(vm.OkCommand.CanExecute(null));
                vm.IsOffline = true;
                Assert.True(vm.OkCommand.CanExecute(null));
                vm.OkCommand.Execute(null);
                Assert.True(vm.Ok);

                // Without a host device the dialog starts offline.
                Assert.Equal(GantryStartDialogVm.ConnectTypes.Offline, new GantryStartDialogVm(null).ConnectType);
            }
        }
    }
}
