/*
 * Checks that the table dialog derives the step from the count, or the count from the step, over
 * the span between start and end.
 */
using Gantry.ViewModel.Dialogs;
using Xunit;

namespace Gantry.Tests
{
    public class GantryTableDialogVmTests
    {
        [Fact]
        public void TableDialog_WorksOutTheValueThatIsNotTyped()
        {
            // Set in the order that the adjustment page sets them.
            var vm = new GantryTableDialogVm { StartPosition = 0, EndPosition = 10000, InputType = GantryTableDialogVm.InputTypes.Count, StepValue = 1, CountValue = 51 };
            // Count input: (10000 - 0) / (51 - 1) = 200.
            Assert.Equal(200, vm.StepValue);
            Assert.True(vm.OkCommand.CanExecute(null));

            vm.IsStepInput = true;
            vm.StepValue = 2500;
            // Step input: 10000 / 2500 + 1 = 5 points.
            Assert.Equal(5, vm.CountValue);

            vm.EndPosition = 0;
            // An empty span leaves a single point, which OK refuses.
            Assert.Equal(1, vm.CountValue);
            Assert.False(vm.OkCommand.CanExecute(null));
        }
    }
}
