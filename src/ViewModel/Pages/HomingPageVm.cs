/*
 * Holds per-axis homing parameters for editing and turns the Start and Stop commands into
 * StartEvent and StopEvent for a subscriber to act on. Every parameter property reads and writes
 * the Values slot chosen by SelectedAxisIndex in an Object from GantryManager's parameter
 * dictionary, with torque in tenths and speed-style values cast through uint. Start is enabled
 * when no run is in progress and at least one servo is on, Stop only while OnRunning is true;
 * nothing in this class assigns OnRunning.
 */
using Gantry.Common;
using Gantry.Model;
using System;
using System.Windows;
using Object = Gantry.Model.Object;

namespace Gantry.ViewModel.Pages
{
    public class HomingPageVm : PageVMBase
    {
        public event EventHandler<EventArgs> StartEvent;
        public event EventHandler<EventArgs> StopEvent;

        public DelegateCommand StartCommand { get; private set; }

        public DelegateCommand StopCommand { get; private set; }

        /// <summary>
        /// Looks up the same eight parameter keys as the homing operation page and keeps the axis
        /// control view model, which supplies Device.
        /// </summary>
        public HomingPageVm(AxisControlPageVm vm)
        {
            // Home 復帰方法
            HomingMethods = GantryManager.Instance.Objects.ObjectsDic[0x609800];
            // トルク制限
            TorqueLimit = GantryManager.Instance.Objects.ObjectsDic[0x535000];
            // 原点認識待ち時間
            RecogTime = GantryManager.Instance.Objects.ObjectsDic[0x535100];
            // 高速
            HighSpeed = GantryManager.Instance.Objects.ObjectsDic[0x609901];
            // 低速
            LowSpeed = GantryManager.Instance.Objects.ObjectsDic[0x609902];
            // 加速
            Acceleration = GantryManager.Instance.Objects.ObjectsDic[0x609A00];
            // 原点オフセット
            Offset = GantryManager.Instance.Objects.ObjectsDic[0x607C00];
            // 原点復帰速度
            HomingDetectionVelocity = GantryManager.Instance.Objects.ObjectsDic[0x535200];

            StartCommand = new DelegateCommand(StartCommandExec, CanStartCommandExec);
            StopCommand  = new DelegateCommand(StopCommandExec, CanStopCommandExec);

            axisControlPageVm = vm;
        }

        #region Properties
        private int selectedAxisIndex;

        public int SelectedAxisIndex
        {
            get { return this.selectedAxisIndex; }
            // No range check: the index must be valid for every parameter's Values. Changing it
            // re-announces each value property, whose getter reads the selected slot, and Device.
            set
            {
                selectedAxisIndex = value;
                OnPropertyChanged(() => SelectedAxisIndex);
                OnPropertyChanged(() => HomingMethodsValue);
                OnPropertyChanged(() => TorqueLimitValue);
                OnPropertyChanged(() => RecogTimeValue);
                OnPropertyChanged(() => HomingDetectionVelocityValue);
                OnPropertyChanged(() => HighSpeedValue);
                OnPropertyChanged(() => LowSpeedValue);
                OnPropertyChanged(() => AccelerationValue);
                OnPropertyChanged(() => OffsetValue);
                OnPropertyChanged(() => Device);
            }
        }

        // Home復帰方法
        public int HomingMethodsValue
        {
            // Returns the selection-list position of the selected axis's stored method, or -1 if
            // that value is not listed; the setter writes the raw value found at the given
            // position.
            get { return HomingMethods.Config.ParameterSelectionItemsValue.FindIndex(x => x == HomingMethods.Values[SelectedAxisIndex]); }
            set
            {
                if (value == HomingMethodsValue)
                {
                    return;
                }
                HomingMethods.Values[SelectedAxisIndex] = HomingMethods.Config.ParameterSelectionItemsValue[value];
                OnPropertyChanged(() => HomingMethodsValue);
            }
        }
        /// <summary>
        /// Home復帰方法インスタンス
        /// </summary>
        public Object HomingMethods { get; set; }

        // トルク制限
        public double TorqueLimitValue
        {
            // With axis index 1 selected, a raw 1000 in slot 1 reads as 100.0; setting 100.09
            // truncates back to 1000 and is ignored as unchanged.
            get { return TorqueLimit.Values[SelectedAxisIndex] / 10.0; }
            set
            {
                int val = (int)(value * 10);
                if (val == TorqueLimit.Values[SelectedAxisIndex])
                {
                    return;
                }
                TorqueLimit.Values[SelectedAxisIndex] = val;
                OnPropertyChanged(() => TorqueLimitValue);
            }
        }

        /// <summary>
        /// トルク制限インスタンス
        /// </summary>
        public Object TorqueLimit { get; set; }

        /// <summary>
        /// トルク制限最大値
        /// </summary>
        public double TorqueLimitMaximum
        {
            get { return TorqueLimit.Config.NumericMax / 10.0; }
        }

        /// <summary>
        /// トルク制限最小値
        /// </summary>
        public double TorqueLimitMinimum
        {
            get { return TorqueLimit.Config.NumericMin / 10.0; }
        }

        // RecogTime
        public int RecogTimeValue
        {
            get { return RecogTime.Values[SelectedAxisIndex]; }
            set
            {
                if (value == RecogTime.Values[SelectedAxisIndex])
                {
                    return;
                }
                RecogTime.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => RecogTimeValue);
            }
        }
        /// <summary>
        /// RecogTimeインスタンス
        /// </summary>
        public Object RecogTime { get; set; }

        // HomingDetectionVelocity
        public long HomingDetectionVelocityValue
        {
            // Unsigned view of the slot: raw -1 reads as 4294967295, and writing 4294967295 stores
            // -1 through the (int) cast. The comparison is against the signed int, so such values
            // are always rewritten and re-announced.
            get { return (uint)HomingDetectionVelocity.Values[SelectedAxisIndex]; }
            set
            {
                if (value == HomingDetectionVelocity.Values[SelectedAxisIndex])
                {
                    return;
                }
                HomingDetectionVelocity.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => HomingDetectionVelocityValue);
            }
        }
        /// <summary>
        /// HomingDetectionVelocityインスタンス
        /// </summary>
        public Object HomingDetectionVelocity { get; }


        // 高速
        public long HighSpeedValue
        {
            // HighSpeedValue, LowSpeedValue and AccelerationValue share this unsigned read and
            // low-32-bit write-back.
            get { return (uint)HighSpeed.Values[SelectedAxisIndex]; }
            set
            {
                if (value == HighSpeed.Values[SelectedAxisIndex])
                {
                    return;
                }
                HighSpeed.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => HighSpeedValue);
            }
        }
        /// <summary>
        /// 高速インスタンス
        /// </summary>
        public Object HighSpeed { get; set; }

        // 低速
        public long LowSpeedValue
        {
            get { return (uint)LowSpeed.Values[SelectedAxisIndex]; }
            set
            {
                if (value == LowSpeed.Values[SelectedAxisIndex])
                {
                    return;
                }
                LowSpeed.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => LowSpeedValue);
            }
        }
        /// <summary>
        /// 低速インスタンス
        /// </summary>
        public Object LowSpeed { get; set; }

        // 加速
        public long AccelerationValue
        {
            get { return (uint)Acceleration.Values[SelectedAxisIndex]; }
            set
            {
                if (value == Acceleration.Values[SelectedAxisIndex])
                {
                    return;
                }
                Acceleration.Values[SelectedAxisIndex] = (int)value;
                OnPropertyChanged(() => AccelerationValue);
            }
        }
        /// <summary>
        /// 加速インスタンス
        /// </summary>
        public Object Acceleration { get; set; }

        // 原点オフセット
        public int OffsetValue
        {
            get { return Offset.Values[SelectedAxisIndex]; }
            set
            {
                if (value == Offset.Values[SelectedAxisIndex])
                {
                    return;
                }
                Offset.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => OffsetValue);
            }
        }
        /// <summary>
        /// 原点オフセットインスタンス
        /// </summary>
        public Object Offset { get; set; }

        #endregion

        bool onRunning = false;
        public bool OnRunning
        {
            get => onRunning;
            // Only assigned from outside this class; each assignment re-queries Start and Stop
            // availability.
            set
            {
                onRunning = value;
                OnPropertyChanged(() => OnRunning);
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Forwards the axis control view model's device; SelectedAxisIndex and
        /// RefreshControlAvailability re-announce it.
        /// </summary>
        public Minas6Tools.Drivers.IComm Device
        {
            get => axisControlPageVm.Device;
        }

        /// <summary>
        /// Refreshes bindings only; unlike RefreshControlAvailability it leaves command
        /// availability untouched.
        /// </summary>
        public override void ParameterChanged()
        {
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// Re-announces Device and re-queries both commands on the UI thread through the
        /// synchronous Dispatcher.Invoke. Start's availability reads servo states from
        /// GantryManager, so a servo change is reflected when this runs.
        /// </summary>
        public void RefreshControlAvailability()
        {
            OnPropertyChanged(() => Device);
            App.Current.Dispatcher.Invoke(() =>
            {
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            });
        }

        private void StartCommandExec()
        {
            // Raises StartEvent with null args; no motion starts here.
            StartEvent?.Invoke(this, null);
        }

        private bool CanStartCommandExec()
        {
            if (OnRunning)
            {
                return false;
            }
            // Either servo is enough: Axis1 on and Axis2 off enables Start, provided no run is in
            // progress.
            if (GantryManager.Instance.Axis1.IsServoOn || GantryManager.Instance.Axis2.IsServoOn)
            {
                return true;
            }
            return false;
        }

        private void StopCommandExec()
        {
            // Raises StopEvent with null args; stopping is left to the subscriber.
            StopEvent?.Invoke(this, null);
        }

        private bool CanStopCommandExec()
        {
            return OnRunning;
        }

        /// <summary>
        /// Source of Device.
        /// </summary>
        AxisControlPageVm axisControlPageVm;
    }
}
