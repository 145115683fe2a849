/*
 * Runs the homing sequence for two gantry axes and exposes the homing parameters it uses for
 * binding. Each parameter property reads and writes slot 0 of an Object taken from GantryManager's
 * parameter dictionary, with torque held in tenths and raw speed-style values cast through uint.
 * Start runs MoveOriginStart: axis 1 is homed with the selected method, the AdjustmentPageVm
 * minimum-torque scan picks an axis 2 position, axis 2 is moved there and then homed with method
 * 37 at that position. Stop sets abortReq, which WaitMoveDone and checkpoints in the sequence
 * poll, while OnRunning gates both commands.
 */
using static ConetUI.MessageDialog;
using Gantry.Common;
using Gantry.Model;
using Gantry.Properties;
using Minas6Tools.Common;
using Minas6Tools.Drivers;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Object = Gantry.Model.Object;

namespace Gantry.ViewModel.Pages
{
    public class HomingOperationPageVm : PageVMBase
    {
        /// <summary>
        /// Homing method value passed to axis 2's SetMoveOriginParams; the constructor also looks
        /// it up in the selection list to build Axis2HomingMethod.
        /// </summary>
        private static readonly int AxisHomingMethodCurrentPositionIsHome = 37;
        /// <summary>
        /// Set by MoveStop on a pool thread and cleared at each Start; WaitMoveDone sends stop on
        /// every poll while it is set, and the sequence returns at each check of it without marking
        /// an error.
        /// </summary>
        private bool abortReq = false;
        /// <summary>
        /// The sequence raises it directly on the calling thread or, from inside the worker task,
        /// through Dispatcher.Invoke.
        /// </summary>
        public event EventHandler<ShowMessageArgs> ShowMessageDialogEvent;
        /// <summary>
        /// Raised with null args on every assignment of OnRunning.
        /// </summary>
        public event EventHandler<EventArgs> UpdateHomingOperationStateEvent;
        public event EventHandler GantryErrorCloseEvent;
        /// <summary>
        /// Raised with null args at Start and around axis 1's homing wait; the calls inside the
        /// worker task run on that task's thread, so handlers there do not run on the UI thread.
        /// </summary>
        public event EventHandler UpdateAtHomeAxis1Event;
        public event EventHandler UpdateAtHomeAxis2Event;

        public DelegateCommand StartCommand { get; private set; }

        public DelegateCommand StopCommand { get; private set; }

        /// <summary>
        /// Looks up the eight parameter objects by key, wires both commands to the run flag, and
        /// keeps adjustmentPageVm for the torque scan and for stopping.
        /// </summary>
        public HomingOperationPageVm(AdjustmentPageVm adjustmentPageVm)
        {
            // Home 復帰方法
            HomingMethods = GantryManager.Instance.Objects.ObjectsDic[0x609800];
            // トルク制限
            TorqueLimit = GantryManager.Instance.Objects.ObjectsDic[0x535000];
            // 原点認識待ち時間
            RecogTime = GantryManager.Instance.Objects.ObjectsDic[0x535100];
            HomingDetectionVelocity = GantryManager.Instance.Objects.ObjectsDic[0x535200];
            // 高速
            HighSpeed = GantryManager.Instance.Objects.ObjectsDic[0x609901];
            // 低速
            LowSpeed = GantryManager.Instance.Objects.ObjectsDic[0x609902];
            // 加速
            Acceleration = GantryManager.Instance.Objects.ObjectsDic[0x609A00];
            // 原点オフセット
            Offset = GantryManager.Instance.Objects.ObjectsDic[0x607C00];

            StartCommand = new DelegateCommand(StartCommandExec, CanStartCommandExec);
            StopCommand = new DelegateCommand(StopCommandExec, CanStopCommandExec);

            // Axis2 軸Homeの復帰方法
            var obj = HomingMethods.Config;
            // ParameterSelectionItemsValue and ParameterSelectionItems are read as parallel lists:
            // the index of 37 in the value list selects its display text, so the value list must
            // contain 37, since IndexOf gives -1 otherwise.
            Axis2HomingMethod = obj.ParameterSelectionItems[obj.ParameterSelectionItemsValue.IndexOf(AxisHomingMethodCurrentPositionIsHome)];

            adjustmentPage = adjustmentPageVm;
        }

        #region Properties
        Device axis1;
        public Device Axis1
        {
            get { return this.axis1; }
            set
            {
                this.axis1 = value;
                OnPropertyChanged(() => Axis1);
            }
        }

        Device axis2;
        public Device Axis2
        {
            get { return this.axis2; }
            set
            {
                this.axis2 = value;
                OnPropertyChanged(() => Axis2);
            }
        }

        // Home復帰方法
        public int HomingMethodsValue
        {
            // Exposes a position in the selection list, not the raw value: with values [35, 37]
            // and Values[0] == 37 it returns 1, and -1 when the stored value is not listed. The
            // setter maps the position back, so setting 0 writes 35.
            get { return HomingMethods.Config.ParameterSelectionItemsValue.FindIndex(x => x == HomingMethods.Values[0]); }
            set
            {
                if (value == HomingMethodsValue)
                {
                    return;
                }
                HomingMethods.Values[0] = HomingMethods.Config.ParameterSelectionItemsValue[value];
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
            // The raw value is held in tenths: 1500 reads as 150.0. The setter multiplies by ten
            // and truncates, so 150.05 becomes 1500 and counts as no change.
            get { return TorqueLimit.Values[0] / 10.0; }
            set
            {
                int val = (int)(value * 10);
                if (val == TorqueLimit.Values[0])
                {
                    return;
                }
                TorqueLimit.Values[0] = val;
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
            // Bounds use the same tenths scaling as TorqueLimitValue.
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
            get { return RecogTime.Values[0]; }
            set
            {
                if (value == RecogTime.Values[0])
                {
                    return;
                }
                RecogTime.Values[0] = value;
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
            // The stored int is read as unsigned: a raw -1294967296 reads as 3000000000. The
            // setter's (int) cast keeps the low 32 bits, so writing 3000000000 stores -1294967296
            // again; because the equality check compares with the signed int, values above
            // int.MaxValue never match and are always rewritten.
            get { return (uint)HomingDetectionVelocity.Values[0]; }
            set
            {
                if (value == HomingDetectionVelocity.Values[0])
                {
                    return;
                }
                HomingDetectionVelocity.Values[0] = (int)value;
            }
        }
        /// <summary>
        /// HomingDetectionVelocityインスタンス
        /// </summary>
        public Object HomingDetectionVelocity { get; }


        // 高速
        public long HighSpeedValue
        {
            // Same unsigned reading and low-32-bit write-back as HomingDetectionVelocityValue;
            // LowSpeedValue and AccelerationValue follow the same pattern.
            get { return (uint)HighSpeed.Values[0]; }
            set
            {
                if (value == HighSpeed.Values[0])
                {
                    return;
                }
                HighSpeed.Values[0] = (int)value;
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
            get { return (uint)LowSpeed.Values[0]; }
            set
            {
                if (value == LowSpeed.Values[0])
                {
                    return;
                }
                LowSpeed.Values[0] = (int)value;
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
            get { return (uint)Acceleration.Values[0]; }
            set
            {
                if (value == Acceleration.Values[0])
                {
                    return;
                }
                Acceleration.Values[0] = (int)value;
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
            // Kept signed and passed as int to SetMoveOriginParams for both axes.
            get { return Offset.Values[0]; }
            set
            {
                if (value == Offset.Values[0])
                {
                    return;
                }
                Offset.Values[0] = value;
                OnPropertyChanged(() => OffsetValue);
            }
        }
        /// <summary>
        /// 原点オフセットインスタンス
        /// </summary>
        public Object Offset { get; set; }

        public bool IsConnectedAxis1
        {
            get => GantryManager.Instance.Axis1.IsConnected;
        }
        #endregion

        bool onRunning = false;
        public bool OnRunning
        {
            get => onRunning;
            // Any assignment, even of the same value, re-queries both commands and raises
            // UpdateHomingOperationStateEvent; MoveOriginStart sets it before and after awaiting
            // the worker task.
            set
            {
                onRunning = value;
                OnPropertyChanged(() => OnRunning);
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
                UpdateHomingOperationStateEvent?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Display text for the fixed axis 2 homing method, resolved once in the constructor.
        /// </summary>
        public string Axis2HomingMethod { get; }
        /// <summary>
        /// Refreshes every bound property, then re-queries command availability through
        /// Dispatcher.Invoke, which runs the refresh synchronously on the UI thread.
        /// </summary>
        public override void ParameterChanged()
        {
            RaiseAllPropertyChanged();
            App.Current.Dispatcher.Invoke(() =>
            {
                StartCommand.RaiseCanExecuteChanged();
                StopCommand.RaiseCanExecuteChanged();
            });
        }

        private void StartCommandExec()
        {
            MoveOriginStart();
        }

        /// <summary>
        /// Start requires both axes connected, both alarm states Normal, and no run
        /// in progress.
        /// </summary>
        private bool CanStartCommandExec()
        {
            bool rc = GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected;
            if (!rc)
            {
                return false;
            }

            rc = (GantryManager.Instance.Axis1.AlarmState == AlarmStateTypes.Normal) &&
                 (GantryManager.Instance.Axis2.AlarmState == AlarmStateTypes.Normal);
            if (!rc)
            {
                return false;
            }

            rc = OnRunning;
            return !rc;
        }

        private void StopCommandExec()
        {
            MoveStop();
        }

        private bool CanStopCommandExec()
        {
            return OnRunning;
        }

        /// <summary>
        /// Runs on a pool thread: sets abortReq, then asks the adjustment page to stop its own
        /// work. It does not wait for the homing task, which notices the flag at its next check or
        /// inside WaitMoveDone.
        /// </summary>
        private async void MoveStop()
        {
            await Task.Run(() =>
            {
                abortReq = true;
                adjustmentPage.AdjustmentStop();
            });
        }

        /// <summary>
        /// Supplies the minimum-torque scan, its speed and acceleration time, and its own abort
        /// flag and OnAdjustment state.
        /// </summary>
        AdjustmentPageVm adjustmentPage;

        /// <summary>
        /// Rejects a start when both axes are connected but either is not in run mode (raising
        /// GantryErrorCloseEvent instead of a message), when a run is already in progress, or when
        /// either axis is disconnected.
        /// </summary>
        private async void MoveOriginStart()
        {
            if (GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected)
            {
                if (!GantryManager.Instance.Axis1.IsRunMode || !GantryManager.Instance.Axis2.IsRunMode)
                {
                    GantryErrorCloseEvent.Invoke(this, null);
                    return;
                }
            }

            if (onRunning)
            {
                ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Type = MessageTypes.Error, Message = Resources.MsgErrorFailedHomingOperation });
                return;
            }
            bool rc = GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected;
            if (!rc)
            {
                ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Type = MessageTypes.Error, Message = Resources.MsgErrorFailedHomingOperation });
                return;
            }

            // Both abort flags are cleared before OnRunning is set, so a Stop left over from an
            // earlier run does not end this one at its first check.
            abortReq = false;
            adjustmentPage.ClearAbortReq();
            OnRunning = true;
            UpdateAtHomeAxis1Event.Invoke(this, null);
            UpdateAtHomeAxis2Event.Invoke(this, null);

            // rc and isError are captured by the worker lambda; isError is read after the await to
            // choose whether the generic failure message is shown.
            bool isError = false;
            // Order: magnetic pole estimation preparation on both axes, axis 1 servo on and
            // homing, axis 2 servo on, minimum-torque scan, axis 2 move to the chosen position,
            // then axis 2 homing there. Each failing step returns from the lambda.
            await Task.Run(async () =>
            {
                rc = await GantryManager.Instance.TestRun1.MagneticPolePosEstPreOperation();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                rc = await GantryManager.Instance.TestRun2.MagneticPolePosEstPreOperation();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                rc = GantryManager.Instance.TestRun1.ServoOn();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                // The selection index is mapped back to the raw method and cast to sbyte, and
                // torque is returned to tenths (150.0 becomes 1500). All values come from slot 0;
                // axis 2 later reuses them and differs only in method.
                rc = GantryManager.Instance.TestRun1.SetMoveOriginParams((sbyte)HomingMethods.Config.ParameterSelectionItemsValue[this.HomingMethodsValue],
                    (ushort)(TorqueLimitValue * 10.0), (ushort)RecogTimeValue, (uint)HomingDetectionVelocityValue, OffsetValue, (uint)HighSpeedValue, (uint)LowSpeedValue, (uint)AccelerationValue);
                if (!rc)
                {
                    // A parameter write failure shows its own retry message naming the axis and
                    // leaves isError false, so the generic failure dialog is not added on top of
                    // it.
                    App.Current.Dispatcher.Invoke(() => ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Type = MessageTypes.Error, Message = string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis1) }));
                    return;
                }
                rc = GantryManager.Instance.TestRun1.MoveOrigin();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                // Raised once after MoveOrigin starts and again after the wait ends.
                UpdateAtHomeAxis1Event.Invoke(this, null);
                rc = WaitMoveDone();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                UpdateAtHomeAxis1Event.Invoke(this, null);
                // A 200 ms pause separates axis 1 completion from the abort check and axis 2 servo
                // on.
                await Task.Delay(200);
                // Returning on abort leaves isError false, so no error is shown; servos still on
                // are switched off after the await.
                if (abortReq)
                {
                    return;
                }
                // Y方向 Servo On
                rc = GantryManager.Instance.TestRun2.ServoOn();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                // OnAdjustment is set on the UI thread for the scan; the finally block resets it and
                // clears the adjustment abort flag once the scan is reached, including on abort and
                // errors. A Stop outside the scan is cleared at the next Start.
                App.Current.Dispatcher.Invoke(() => adjustmentPage.OnAdjustment = true);
                var adjustmentItem = new AdjustmentItem();
                try
                {
                    int minTorqueIndex;
                    (rc, minTorqueIndex) = await adjustmentPage.MinTorqueScan(adjustmentItem, false);
                    if (abortReq)
                    {
                        return;
                    }
                    if (!rc)
                    {
                        GantryManager.Instance.TestRun1.ServoOff();
                        GantryManager.Instance.TestRun2.ServoOff();
                        isError = true;
                        return;
                    }
                    DebugLog.Print($"トルク差最小 Y2軸指令位置：{adjustmentItem.SearchItems[minTorqueIndex].PositionY2}");
                    // Axis 2 moves in absolute mode at the adjustment page's speed, with its
                    // acceleration time used for both acceleration and deceleration.
                    rc = GantryManager.Instance.TestRun2.SetMoveParams((uint)adjustmentPage.Speed, (uint)adjustmentPage.AccelarationTime, (uint)adjustmentPage.AccelarationTime, PositioningOption.Absolute);
                    if (!rc)
                    {
                        isError = true;
                        return;
                    }
                    // Target is the PositionY2 of the scan entry at minTorqueIndex.
                    rc = GantryManager.Instance.TestRun2.Move(adjustmentItem.SearchItems[minTorqueIndex].PositionY2);
                    if (!rc)
                    {
                        isError = true;
                        return;
                    }
                    rc = WaitMoveDone();
                    if (!rc)
                    {
                        isError = true;
                        return;
                    }
                    if (abortReq)
                    {
                        return;
                    }
                }
                finally
                {
                    adjustmentPage.ClearAbortReq();
                    App.Current.Dispatcher.Invoke(() => adjustmentPage.OnAdjustment = false);
                }
                DebugLog.Print($"原点復帰実行 Y2軸指令位置：{GantryManager.Instance.TestRun2.Position}");
                // Axis 2 is homed with method 37 at the position reached above, using the same
                // torque, timing, speed and offset values as axis 1.
                rc = GantryManager.Instance.TestRun2.SetMoveOriginParams((sbyte)AxisHomingMethodCurrentPositionIsHome,
                    (ushort)(TorqueLimitValue * 10.0), (ushort)RecogTimeValue, (uint)HomingDetectionVelocityValue, OffsetValue, (uint)HighSpeedValue, (uint)LowSpeedValue, (uint)AccelerationValue);
                if (!rc)
                {
                    App.Current.Dispatcher.Invoke(() => ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Type = MessageTypes.Error, Message = string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis2) }));
                    return;
                }
                rc = GantryManager.Instance.TestRun2.MoveOrigin();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                UpdateAtHomeAxis2Event.Invoke(this, null);
                rc = WaitMoveDone();
                if (!rc)
                {
                    isError = true;
                    return;
                }
                UpdateAtHomeAxis2Event.Invoke(this, null);
                GantryManager.Instance.TestRun1.ServoOff();
                GantryManager.Instance.TestRun2.ServoOff();
            });

            // Only failures that set isError reach this message; aborts and parameter write
            // failures do not.
            if (isError)
            {
                ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Type = MessageTypes.Error, Message = Resources.MsgErrorFailedHomingOperation });
            }

            // Switches off any servo still on, which covers every early return from the worker
            // task; on the success path both are already off.
            if (GantryManager.Instance.Axis1.IsServoOn)
            {
                GantryManager.Instance.TestRun1.ServoOff();
            }
            if (GantryManager.Instance.Axis2.IsServoOn)
            {
                GantryManager.Instance.TestRun2.ServoOff();
            }

            OnRunning = false;
        }

        /// <summary>
        /// Polls every 100 ms until both axes report move done. Returns false on a read failure or
        /// when bit 0x08 is set in either axis's state register. On abort, stop is sent on every pass
        /// until both axes settle.
        /// </summary>
        private bool WaitMoveDone()
        {
            while (true)
            {
                if (abortReq)
                {
                    GantryManager.Instance.TestRun1.MoveStop();
                    GantryManager.Instance.TestRun2.MoveStop();
                }
                var moveDone1 = GantryManager.Instance.TestRun1.MoveDone();
                var moveDone2 = GantryManager.Instance.TestRun2.MoveDone();
                // Both axes must report done in the same pass; an axis that has finished keeps
                // being polled while the other still moves.
                if (moveDone1 && moveDone2)
                {
                    break;
                }
                bool rc;
                rc = GantryManager.Instance.Axis1.GetObject(34, 3, out int noMotionState);
                if (!rc)
                {
                    return false;
                }
                // Example: a state of 0x0C has bit 8 set and ends the wait with false; 0x04 does
                // not, so polling continues.
                if ((noMotionState & 8) == 8)
                {
                    // 軸の状態が原点復帰異常
                    return false;
                }
                rc = GantryManager.Instance.Axis2.GetObject(34, 3, out noMotionState);
                if (!rc)
                {
                    return false;
                }
                if ((noMotionState & 8) == 8)
                {
                    // 軸の状態が原点復帰異常
                    return false;
                }
                // Thread.Sleep blocks the calling thread; in MoveOriginStart that is the Task.Run
                // worker, not the UI thread.
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
