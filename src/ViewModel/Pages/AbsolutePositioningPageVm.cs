/*
 * Holds the absolute-move parameters shown for one axis and exposes Start and Stop commands.
 * Speed, acceleration, deceleration and target position are read and written in shared model
 * objects from GantryManager, at the slot given by SelectedAxisIndex, so changing the index
 * switches every value at once. The commands only raise StartEvent and StopEvent.
 * AxisControlPageVm handles the motion and sets OnRunning, which decides which command is enabled.
 */
using Gantry.Common;
using Gantry.Controllers;
using Gantry.Model;

using Minas6Tools.Common;
using Minas6Tools.Drivers;
using System;
using System.Windows;

using System.Windows.Threading;

namespace Gantry.ViewModel.Pages
{
    public class AbsolutePositioningPageVm : PageVMBase
    {
        private int selectedAxisIndex;
        private bool onRunning;

        private AxisControlPageVm axisControlPageVm;

        #region Events

        public event EventHandler<EventArgs> StartEvent;

        public event EventHandler<EventArgs> StopEvent;

        #endregion

		#region Commands

		public DelegateCommand StartCommand { get; private set; }

        public DelegateCommand StopCommand { get; private set; }

		#endregion

		#region Properties

		/// <summary>
		/// Raises change notifications for every per-axis value, since each getter reads a
		/// different slot of its model object once the index changes.
		/// </summary>
		public int SelectedAxisIndex
        {
            get => selectedAxisIndex;
            set
            {
                selectedAxisIndex = value;
                OnPropertyChanged(() => SelectedAxisIndex);
                OnPropertyChanged(() => SpeedValue);
                OnPropertyChanged(() => AccelerationValue);
                OnPropertyChanged(() => DecelerationValue);
                OnPropertyChanged(() => AbsolutePositionValue);
                OnPropertyChanged(() => Device);
            }
        }

        public long SpeedValue
        {
            // The stored int is read as unsigned, so a stored -1 shows as 4294967295. The setter
            // casts back with (int), turning 4294967295 into -1 again.
            get => (uint)Speed.Values[SelectedAxisIndex];
            set
            {
                Speed.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => SpeedValue);
            }
        }

        public Gantry.Model.Object Speed { get; set; }

        public long AccelerationValue
        {
            get => (uint)Acceleration.Values[SelectedAxisIndex];
            set
            {
                Acceleration.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => AccelerationValue);
            }
        }

        public Gantry.Model.Object Acceleration { get; set; }

        public long DecelerationValue
        {
            get => (uint)Deceleration.Values[SelectedAxisIndex];
            set
            {
                Deceleration.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => DecelerationValue);
            }
        }

        public Gantry.Model.Object Deceleration { get; set; }

        public int AbsolutePositionValue
        {
            get => AbsolutePosition.Values[SelectedAxisIndex];
            set
            {
                AbsolutePosition.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => AbsolutePositionValue);
            }
        }

        public Gantry.Model.Object AbsolutePosition { get; set; }

        /// <summary>
        /// Set by AxisControlPageVm. Re-querying both commands here flips Start and Stop
        /// availability as a move begins or ends.
        /// </summary>
        public bool OnRunning
        {
            get => onRunning;
            set
            {
                onRunning = value;
                OnPropertyChanged(() => OnRunning);
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reads through to the parent, which changes its device whenever its axis index changes.
        /// </summary>
        public IComm Device => axisControlPageVm.Device;

		#endregion

		#region Constructors

		public AbsolutePositioningPageVm(AxisControlPageVm vm)
        {
            // Each model object is fetched once here and kept. The Value properties index into
            // these same objects afterwards.
            Speed = GantryManager.Instance.Objects.ObjectsDic[0x608100];
            Acceleration = GantryManager.Instance.Objects.ObjectsDic[0x608300];
            Deceleration = GantryManager.Instance.Objects.ObjectsDic[0x608400];
            AbsolutePosition = GantryManager.Instance.Objects.ObjectsDic[0x607A00];

            StartCommand = new DelegateCommand(StartCommandExec, CanStartCommandExec);
            StopCommand = new DelegateCommand(StopCommandExec, CanStopCommandExec);
            axisControlPageVm = vm;
        }

        #endregion

        #region Public Functions

        public override void ParameterChanged()
        {
            RaiseAllPropertyChanged();
        }

        public void RefreshControlAvailability()
        {
            OnPropertyChanged(() => Device);
            // CanExecuteChanged is raised through the dispatcher so command-bound controls update
            // on the UI thread, whatever thread calls this method.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            });
        }

        #endregion

        #region Private Functions

        private void StartCommandExec()
        {
            // Passes null as event args. AxisControlPageVm subscribes its start handler, which
            // does its own guard checks before moving.
            StartEvent?.Invoke(this, null);
        }

        private bool CanStartCommandExec()
        {
            if (OnRunning)
            {
                return false;
            }

            // Start is allowed when no move is running and either axis has its servo on, not only
            // the selected one.
            return GantryManager.Instance.Axis1.IsServoOn || GantryManager.Instance.Axis2.IsServoOn;
        }

        private void StopCommandExec()
        {
            StopEvent?.Invoke(this, null);
        }

        private bool CanStopCommandExec()
        {
            return OnRunning;
        }

		#endregion
	}
}
