/*
 * Exposes jog speed, acceleration time and deceleration time for the axis chosen by
 * SelectedAxisIndex and forwards jog start and stop requests as events. StartExec passes its
 * direction argument as StartEvent's int payload, and StopExec raises StopEvent. The Negative and
 * Positive commands share one availability rule: not running and at least one servo on.
 */
using Gantry.Common;
using Gantry.Model;
using System;
using System.Windows;
using Object = Gantry.Model.Object;

namespace Gantry.ViewModel.Pages
{
    public class JogPageVm : PageVMBase
    {

        public event EventHandler<int> StartEvent;
        public event EventHandler<EventArgs> StopEvent;

        public DelegateCommand NegativeCommand { get; private set; }

        public DelegateCommand PositiveCommand { get; private set; }

        /// <summary>
        /// Looks up the speed, acceleration and deceleration parameter objects by key before
        /// creating the commands.
        /// </summary>
        public JogPageVm()
        {
            // 速さ
            Speed = GantryManager.Instance.Objects.ObjectsDic[0x60FF00];
            // 加速時間
            Acceleration = GantryManager.Instance.Objects.ObjectsDic[0x608300];
            // 減速時間
            Deceleration = GantryManager.Instance.Objects.ObjectsDic[0x608400];

            NegativeCommand = new DelegateCommand(NegativeCommandExec, CanNegativeCommandExec);
            PositiveCommand = new DelegateCommand(PositiveCommandExec, CanPositiveCommandExec);
        }

        #region Properties
        private int selectedAxisIndex;

        public int SelectedAxisIndex
        {
            get { return this.selectedAxisIndex; }
            // Re-announces the three value properties, whose getters read the newly selected slot;
            // the index must be valid for each Values.
            set
            {
                selectedAxisIndex = value;
                OnPropertyChanged(() => SelectedAxisIndex);
                OnPropertyChanged(() => SpeedValue);
                OnPropertyChanged(() => AccelerationValue);
                OnPropertyChanged(() => DecelerationValue);
            }
        }

        // 速さ
        public int SpeedValue
        {
            // Unlike the homing pages, these setters write without an equality check or unsigned
            // cast and always raise a change notification.
            get { return Speed.Values[SelectedAxisIndex]; }
            set
            {
                Speed.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => SpeedValue);
            }
        }

        /// <summary>
        /// 速さインスタンス
        /// </summary>
        public Object Speed { get; set; }

        // 加速時間
        public int AccelerationValue
        {
            get { return Acceleration.Values[SelectedAxisIndex]; }
            set
            {
                Acceleration.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => AccelerationValue);
            }
        }

        /// <summary>
        /// 加速インスタンス
        /// </summary>
        public Object Acceleration { get; set; }

        // 減速時間
        public int DecelerationValue
        {
            get { return Deceleration.Values[SelectedAxisIndex]; }
            set
            {
                Deceleration.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => DecelerationValue);
            }
        }

        /// <summary>
        /// 減速インスタンス
        /// </summary>
        public Object Deceleration { get; set; }

        #endregion

        bool onRunning = false;
        public bool OnRunning
        {
            get => onRunning;
            set
            {
                onRunning = value;
                OnPropertyChanged(() => OnRunning);
            }
        }
        public override void ParameterChanged()
        {
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// The int payload is the caller's direction value, passed through unchanged.
        /// </summary>
        public void StartExec(int direction)
        {
            StartEvent?.Invoke(this, direction);
        }

        public void StopExec()
        {
            StopEvent?.Invoke(this, null);
        }

        private void NegativeCommandExec()
        {
        }

        private bool CanNegativeCommandExec()
        {
            if (OnRunning)
            {
                return false;
            }
            // Either servo is enough; CanPositiveCommandExec applies the same check.
            if (GantryManager.Instance.Axis1.IsServoOn || GantryManager.Instance.Axis2.IsServoOn)
            {
                return true;
            }
            return false;
        }

        private void PositiveCommandExec()
        {
        }

        private bool CanPositiveCommandExec()
        {
            if (OnRunning)
            {
                return false;
            }
            if (GantryManager.Instance.Axis1.IsServoOn || GantryManager.Instance.Axis2.IsServoOn)
            {
                return true;
            }
            return false;
        }

    }
}
