/*
 * Controls the two gantry axes from one page. The selected axis index picks which device and
 * test-run driver the drive calls use. Three child page view models (jog, absolute positioning,
 * homing) supply motion parameters and raise start and stop events that are handled here. Each
 * start handler checks run mode, idle state, connection and servo, then sets OnRunning, which is
 * fanned out to the child pages. It runs the drive calls on a thread-pool task and clears
 * OnRunning afterwards, except jog, which stays running until its stop event. Servo switching,
 * stopping and the servo-drop check in RefreshControlAvailability share the servoSwitching lock
 * and the servoKeepingOn flag, and four protection parameters are written to the drive when
 * edited.
 */
using Gantry.Common;
using Gantry.Controllers;
using Gantry.Model;
using Gantry.Properties;
using Minas6Tools.Common;
using Minas6Tools.Drivers;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Gantry.ViewModel.Pages
{
    public class AxisControlPageVm : PageVMBase
    {
        private Device selectedDevice;
        private int selectedAxisIndex;
        private bool onRunning;

        private AbsolutePositioningPageVm absolutePositioningPage;
        private HomingPageVm homingPage;
        /// <summary>
        /// Created in the initializer because it needs no parent. The other two child pages take
        /// this and are built in the constructor.
        /// </summary>
        private JogPageVm jogPage = new JogPageVm();

        /// <summary>
        /// Both are swapped together by the SelectedAxisIndex setter, and drive calls go through
        /// them. The run-mode checks are the exception: they read both axes from GantryManager
        /// directly.
        /// </summary>
        private IComm device;
        private ITestRun testRun;

        /// <summary>
        /// True while the servo is meant to stay on. RefreshControlAvailability treats this flag
        /// being set while the device reports servo off as a failure and shows an error.
        /// </summary>
        private bool servoKeepingOn;
        private readonly object servoSwitching = new object();

        #region Events

        public event EventHandler<int> SetDeviceInfoEvent;

        public event EventHandler<EventArgs> UpdateAxisControlStateEvent;

        public event EventHandler<EventArgs> UpdateServoStateEvent;

        public event EventHandler<ShowMessageArgs> ShowMessageDialogEvent;

        /// <summary>
        /// Raised by servo-on and the move start handlers when both axes are connected but either
        /// one is not in run mode.
        /// </summary>
        public event EventHandler GantryErrorCloseEvent;
        public event EventHandler UpdateAtHomeAxis1Event;
        public event EventHandler UpdateAtHomeAxis2Event;

        #endregion

        #region Commands

        public DelegateCommand ShowJogPageCommand { get; private set; }

        public DelegateCommand ShowAbsolutePositioningPageCommand { get; private set; }

        public DelegateCommand ShowHomingPageCommand { get; private set; }

        #endregion

        #region Properties

        public Device SelectedDevice
        {
            get => selectedDevice;
            set
            {
                // The child pages receive the current axis index, not anything taken from value,
                // and they receive it before selectedDevice changes.
                jogPage.SelectedAxisIndex = SelectedAxisIndex;
                absolutePositioningPage.SelectedAxisIndex = SelectedAxisIndex;
                homingPage.SelectedAxisIndex = SelectedAxisIndex;

                selectedDevice = value;

                OnPropertyChanged(() => SelectedDevice);
                OnPropertyChanged(() => ServoSwitchEnabled);
            }
        }

        public int SelectedAxisIndex
        {
            get => selectedAxisIndex;
            set
            {
                // 0 selects axis 1; any other value, such as 1 or 5, selects axis 2. The
                // constructor sets 0 before anything reads device.
                if (value == 0)
                {
                    device = GantryManager.Instance.Axis1;
                    testRun = GantryManager.Instance.TestRun1;
                }
                else
                {
                    device = GantryManager.Instance.Axis2;
                    testRun = GantryManager.Instance.TestRun2;
                }

                selectedAxisIndex = value;
                OnPropertyChanged(() => SelectedAxisIndex);

                OnPropertyChanged(() => OverloadLevelValue);
                OnPropertyChanged(() => OverspeedLevelValue);
                OnPropertyChanged(() => AllowableMotorOperatingRangeValue);
                OnPropertyChanged(() => DriveProhibitionInputSettingValue);
                OnPropertyChanged(() => Device);

                // Handlers receive the new index as the event argument.
                SetDeviceInfoEvent?.Invoke(this, value);
            }
        }

        public bool IsCheckedJog { get; set; } = true;

        public bool IsServoOn
        {
            // Read live from the drive. The setter only starts the asynchronous switch and returns
            // before it finishes; the change notification is raised by the switch methods.
            get => device.IsServoOn;
            set
            {
                if (!value)
                {
                    ExecuteServoOff();
                }
                else
                {
                    ExecuteServoOn();
                }
            }
        }

        /// <summary>
        /// Servo can be switched only when the drive is connected and its alarm state is known.
        /// </summary>
        public bool ServoSwitchEnabled => device.IsConnected && device.AlarmState != AlarmStateTypes.UNKNOWN;

        public bool OnRunning
        {
            get => onRunning;
            set
            {
                onRunning = value;

                // Pushing the flag to every child page re-evaluates their command availability as
                // a move starts or ends.
                homingPage.OnRunning = value;
                absolutePositioningPage.OnRunning = value;
                jogPage.OnRunning = value;

                OnPropertyChanged(() => OnRunning);
                UpdateAxisControlStateEvent?.Invoke(this, null);
            }
        }

        public int OverloadLevelValue
        {
            get => OverloadLevel.Values[SelectedAxisIndex];
            set
            {
                // A drive write happens only when the value differs from the cache. On failure, an
                // error dialog names the axis and the cached value stays unchanged. An equal value
                // skips the write but still stores and notifies.
                if (value != OverloadLevel.Values[SelectedAxisIndex])
                {
                    if (device.WriteGantryAxisControlParameter(OverloadLevel.Config.Assort, OverloadLevel.Config.No, value) == false)
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                        return;
                    }
                }

                OverloadLevel.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => OverloadLevelValue);
            }
        }

        public Gantry.Model.Object OverloadLevel { get; set; }

        public int OverspeedLevelValue
        {
            get => OverspeedLevel.Values[SelectedAxisIndex];
            set
            {
                if (value != OverspeedLevel.Values[SelectedAxisIndex])
                {
                    if (device.WriteGantryAxisControlParameter(OverspeedLevel.Config.Assort, OverspeedLevel.Config.No, value) == false)
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                        return;
                    }
                }

                OverspeedLevel.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => OverspeedLevelValue);
            }
        }

        public Gantry.Model.Object OverspeedLevel { get; set; }

        public double AllowableMotorOperatingRangeValue
        {
            // The drive value is held in tenths: a stored 123 reads as 12.3.
            get => AllowableMotorOperatingRange.Values[SelectedAxisIndex] / 10.0;
            set
            {
                // Scaling truncates toward zero, so 12.34 and 12.39 both become 123. Comparing the
                // scaled int avoids a drive write when only the dropped digit changed.
                int normalizedValue = (int)(value * 10);
                if (normalizedValue != AllowableMotorOperatingRange.Values[SelectedAxisIndex])
                {
                    if (device.WriteGantryAxisControlParameter(AllowableMotorOperatingRange.Config.Assort, AllowableMotorOperatingRange.Config.No, normalizedValue) == false)
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                        return;
                    }
                }

                AllowableMotorOperatingRange.Values[SelectedAxisIndex] = normalizedValue;
                OnPropertyChanged(() => AllowableMotorOperatingRangeValue);
            }
        }

        public Gantry.Model.Object AllowableMotorOperatingRange { get; set; }

        /// <summary>
        /// Set once in the constructor from the parameter's configured limits, in the same tenths
        /// scale as the value.
        /// </summary>
        public double AllowableMotorOperatingRangeMaximum { get; }

        public double AllowableMotorOperatingRangeMinimum { get; }

        public int DriveProhibitionInputSettingValue
        {
            get => DriveProhibitionInputSetting.Values[SelectedAxisIndex];
            set
            {
                if (value != DriveProhibitionInputSetting.Values[SelectedAxisIndex])
                {
                    if (device.WriteGantryAxisControlParameter(DriveProhibitionInputSetting.Config.Assort, DriveProhibitionInputSetting.Config.No, value) == false)
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                        return;
                    }
                }

                DriveProhibitionInputSetting.Values[SelectedAxisIndex] = value;
                OnPropertyChanged(() => DriveProhibitionInputSettingValue);
            }
        }

        public Gantry.Model.Object DriveProhibitionInputSetting { get; set; }

        /// <summary>
        /// The child page currently shown, replaced by the three Show commands.
        /// </summary>
        public PageVMBase CurrentPageVm { get; set; }

        public bool IsCheckedAbsolutePositioning { get; set; }

        public bool IsCheckedHoming { get; set; }

        public IComm Device => device;

        #endregion

        #region Constructors

        public AxisControlPageVm()
        {
            // Runs first so device and testRun are set before any other member reads them.
            SelectedAxisIndex = 0;
            absolutePositioningPage = new AbsolutePositioningPageVm(this);
            homingPage = new HomingPageVm(this);

            OverloadLevel = GantryManager.Instance.Objects.ObjectsDic[0x351200];
            OverspeedLevel = GantryManager.Instance.Objects.ObjectsDic[0x351300];
            AllowableMotorOperatingRange = GantryManager.Instance.Objects.ObjectsDic[0x351400];
            // Config limits are divided by 10 to match AllowableMotorOperatingRangeValue; for
            // example, a NumericMax of 1000 gives 100.0.
            AllowableMotorOperatingRangeMaximum = AllowableMotorOperatingRange.Config.NumericMax / 10.0;
            AllowableMotorOperatingRangeMinimum = AllowableMotorOperatingRange.Config.NumericMin / 10.0;
            DriveProhibitionInputSetting = GantryManager.Instance.Objects.ObjectsDic[0x350400];

            ShowJogPageCommand = new DelegateCommand(ShowJogPageCommandExec);
            ShowAbsolutePositioningPageCommand = new DelegateCommand(ShowAbsolutePositioningPageCommandExec);
            ShowHomingPageCommand = new DelegateCommand(ShowHomingPageCommandExec);

            jogPage.StartEvent += JogStart;
            jogPage.StopEvent += JogStop;

            absolutePositioningPage.StartEvent += AbsolutePositioningStart;
            // Absolute positioning and homing both stop through MoveStop. Jog has its own stop,
            // which zeroes the jog speed.
            absolutePositioningPage.StopEvent += MoveStop;

            homingPage.StartEvent += MoveOriginStart;
            homingPage.StopEvent += MoveStop;

			// Homing is the first page shown, so the initial true of IsCheckedJog is reset here.
			ShowHomingPageCommandExec();
        }

		#endregion

		#region Functions

		public override void ParameterChanged()
        {
            RaiseAllPropertyChanged();
        }

        public async void ExecuteServoOn()
        {
            // Run mode is checked only when both axes are connected. If either is disconnected,
            // the check is skipped and the per-device checks below decide.
            if (GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected)
            {
                if (!GantryManager.Instance.Axis1.IsRunMode || !GantryManager.Instance.Axis2.IsRunMode)
                {
                    GantryErrorCloseEvent.Invoke(this, null);
                    return;
                }
            }

            await System.Threading.Tasks.Task.Run(() =>
            {
                // The lock keeps servo on, servo off, move stop and the servo-drop check in
                // RefreshControlAvailability from interleaving.
                lock (servoSwitching)
                {
                    if (device.IsServoOn)
                    {
                        // When the servo is already on, only the flag is set, so later servo drops
                        // are still reported.
                        servoKeepingOn = true;
                        return;
                    }

                    if (device.IsConnected == false)
                    {
                        return;
                    }

                    if (device.AlarmState == AlarmStateTypes.UNKNOWN)
                    {
                        return;
                    }

                    if (testRun.ServoOn() == false)
                    {
                        return;
                    }

                    // Set after a successful ServoOn, so the flag and the drive state change
                    // together under the lock.
                    servoKeepingOn = true;
                    OnPropertyChanged(() => IsServoOn);

                    // The state event is raised on the UI thread through the dispatcher, while the
                    // IsServoOn notification above is raised from the worker thread.
                    Application.Current.Dispatcher.Invoke(() => { UpdateServoStateEvent?.Invoke(this, null); });
                }
			});

            // After the await, each start command re-queries its availability. This runs even when
            // the task returned early.
            jogPage.NegativeCommand.RaiseCanExecuteChanged();
            jogPage.PositiveCommand.RaiseCanExecuteChanged();

            absolutePositioningPage.StartCommand.RaiseCanExecuteChanged();

            homingPage.StartCommand.RaiseCanExecuteChanged();
        }

        public async void ExecuteServoOff()
        {
            // Servo off has no run-mode check, so it runs whatever mode the axes are in.
            await System.Threading.Tasks.Task.Run(() =>
            {
                lock (servoSwitching)
                {
                    // When the servo is already off, the flag is cleared so
                    // RefreshControlAvailability reports nothing.
                    if (!device.IsServoOn)
                    {
                        servoKeepingOn = false;
                        return;
                    }

                    if (!testRun.ServoOff())
                    {
                        return;
                    }

                    servoKeepingOn = false;
                    OnPropertyChanged(() => IsServoOn);
                    Application.Current.Dispatcher.Invoke(() => { UpdateServoStateEvent?.Invoke(this, null); });
                }
            });

            jogPage.NegativeCommand.RaiseCanExecuteChanged();
            jogPage.PositiveCommand.RaiseCanExecuteChanged();

            absolutePositioningPage.StartCommand.RaiseCanExecuteChanged();

            homingPage.StartCommand.RaiseCanExecuteChanged();
        }

        public void RefreshControlAvailability()
        {
            OnPropertyChanged(() => Device);
            OnPropertyChanged(() => ServoSwitchEnabled);

            // Only the absolute positioning and homing pages are refreshed here; the jog page is
            // not.
            absolutePositioningPage.RefreshControlAvailability();
            homingPage.RefreshControlAvailability();

            // Under the lock, a set flag with the drive reporting servo off means the servo
            // dropped without ExecuteServoOff. The flag is cleared so the error dialog appears
            // once per drop.
            lock (servoSwitching)
            {
                if (servoKeepingOn && !device.IsServoOn)
                {
                    servoKeepingOn = false;
                    OnPropertyChanged(() => IsServoOn);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UpdateServoStateEvent?.Invoke(this, null);
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = Properties.Resources.MsgErrorFailedAxisControl
                        });
                    });
                }
            }
        }

        private async void MoveStop(object sender, EventArgs e)
        {
            // OnRunning is not changed here. A start handler clears it when its own task ends.
            await System.Threading.Tasks.Task.Run(() =>
            {
                lock (servoSwitching)
                {
                    if (!device.IsConnected)
                    {
                        return;
                    }

                    testRun.MoveStop();
                }
            });
        }

        private async void JogStop(object sender, EventArgs e)
		{
			await System.Threading.Tasks.Task.Run(() =>
			{
				// Unlike MoveStop, this runs without the servoSwitching lock.
				if (!device.IsConnected)
				{
                    return;
				}

				device.SetObject(jogPage.Speed.Config.Assort, jogPage.Speed.Config.No, 0);
			});

			// Cleared after the task, even when the drive was disconnected and nothing was
			// written.
			OnRunning = false;
		}

		private async void MoveOriginStart(object sender, EventArgs e)
        {
            if (GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected)
            {
                if (!GantryManager.Instance.Axis1.IsRunMode || !GantryManager.Instance.Axis2.IsRunMode)
                {
                    GantryErrorCloseEvent.Invoke(this, null);
                    return;
                }
            }

            // A move already running, a disconnected drive or a servo that is off each make the
            // start a silent no-op.
            if (OnRunning)
            {
                return;
            }

            if (!device.IsConnected)
            {
                return;
            }

            if (!IsServoOn)
            {
                return;
            }

            // The UpdateAtHome event for the selected axis fires three times: before the move,
            // after MoveOrigin is accepted and after the wait ends.
            OnRunning = true;
            if (SelectedAxisIndex == 0)
            {
                UpdateAtHomeAxis1Event.Invoke(this, null);
            }
            else
            {
                UpdateAtHomeAxis2Event.Invoke(this, null);
            }
            // テスト動作・原点復帰 開始

            await System.Threading.Tasks.Task.Run(() =>
            {
                // HomingMethodsValue indexes the configured selection items, and the chosen item
                // is sent as sbyte. The torque limit is scaled by 10, so 30 becomes 300, and the
                // speeds and acceleration are cast to uint.
                if (testRun.SetMoveOriginParams(
                        (sbyte)homingPage.HomingMethods.Config.ParameterSelectionItemsValue[homingPage.HomingMethodsValue],
                        (ushort)(homingPage.TorqueLimitValue * 10),
                        (ushort)homingPage.RecogTimeValue,
                        (uint)homingPage.HomingDetectionVelocityValue,
                        homingPage.OffsetValue,
                        (uint)homingPage.HighSpeedValue,
                        (uint)homingPage.LowSpeedValue,
                        (uint)homingPage.AccelerationValue) == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                    });
                    // Returning from the task still reaches the OnRunning = false after the await.
                    return;
                }
                bool isMoveDone = false;
                if (testRun.MoveOrigin() == false)
                {
                    // A failed MoveOrigin ends the task without showing a dialog.
                    return;
                }
                if (SelectedAxisIndex == 0)
                {
                    UpdateAtHomeAxis1Event.Invoke(this, null);
                }
                else
                {
                    UpdateAtHomeAxis2Event.Invoke(this, null);
                }
                isMoveDone = WaitMoveDone();
                if (SelectedAxisIndex == 0)
                {
                    UpdateAtHomeAxis1Event.Invoke(this, null);
                }
                else
                {
                    UpdateAtHomeAxis2Event.Invoke(this, null);
                }
                // A failed wait or an unknown alarm state turns the servo off. servoKeepingOn is
                // not cleared here, so the next RefreshControlAvailability sees the flag set with
                // the servo off and shows the axis-control error dialog.
                if ((isMoveDone == false) || (device.AlarmState == AlarmStateTypes.UNKNOWN))
                {
                    // アラーム発生
                    testRun.ServoOff();
                    OnPropertyChanged(() => IsServoOn);

                    Application.Current.Dispatcher.Invoke(() => { UpdateServoStateEvent?.Invoke(this, null); });
                }
            });

            OnRunning = false;
        }

        /// <summary>
        /// Same guards as homing. The parameters come from the absolute positioning page, with its
        /// long values cast to uint.
        /// </summary>
        private async void AbsolutePositioningStart(object sender, EventArgs e)
        {
            if (GantryManager.Instance.Axis1.IsConnected && GantryManager.Instance.Axis2.IsConnected)
            {
                if (!GantryManager.Instance.Axis1.IsRunMode || !GantryManager.Instance.Axis2.IsRunMode)
                {
                    GantryErrorCloseEvent.Invoke(this, null);
                    return;
                }
            }

            if (OnRunning)
            {
                return;
            }

            if (!device.IsConnected)
            {
                return;
            }

            if (!IsServoOn)
            {
                return;
            }

            OnRunning = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // A failed parameter write shows the axis error dialog on the UI thread and skips
                // the move.
                if (!testRun.SetMoveParams((uint)absolutePositioningPage.SpeedValue, (uint)absolutePositioningPage.AccelerationValue, (uint)absolutePositioningPage.DecelerationValue, PositioningOption.Absolute))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs()
                        {
                            Type = ConetUI.MessageDialog.MessageTypes.Error,
                            Message = string.Format(Properties.Resources.MsgErrorCommAmpTryAgain, (SelectedAxisIndex == 0 ? Properties.Resources.Axis1 : Properties.Resources.Axis2))
                        });
                    });
                    return;
                }

                // The target is the page's absolute position for the selected axis.
                if (!testRun.Move(absolutePositioningPage.AbsolutePositionValue))
                {
                    return;
                }

                // A failure or an unknown alarm state switches the servo off as in homing, again
                // leaving servoKeepingOn set.
                if (!WaitMoveDone() || device.AlarmState == AlarmStateTypes.UNKNOWN)
                {
                    // アラーム発生
                    testRun.ServoOff();
                    OnPropertyChanged(() => IsServoOn);
                    Application.Current.Dispatcher.Invoke(() => { UpdateServoStateEvent?.Invoke(this, null); });
                }
            });

            OnRunning = false;
        }

        /// <summary>
        /// OnRunning is set here but not cleared. Jog keeps running until JogStop writes speed 0
        /// and clears it.
        /// </summary>
        private async void JogStart(object sender, int direction)
        {
            if (OnRunning)
            {
                return;
            }

            if (!device.IsConnected)
            {
                return;
            }

            if (!IsServoOn)
            {
                return;
            }

            OnRunning = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Acceleration and deceleration are sent before the speed write.
                testRun.SetJogMoveParams((uint)jogPage.AccelerationValue, (uint)jogPage.DecelerationValue);

                // Direction 0 writes the speed as given; any other direction writes it negated, so
                // 500 becomes -500.
                if (direction == 0)
                {
                    device.SetObject(jogPage.Speed.Config.Assort, jogPage.Speed.Config.No, jogPage.SpeedValue);
                }
                else
                {
                    device.SetObject(jogPage.Speed.Config.Assort, jogPage.Speed.Config.No, -jogPage.SpeedValue);
                }
            });
        }

        /// <summary>
        /// The three checked flags act as a radio group: exactly one is set true before the
        /// matching page becomes CurrentPageVm.
        /// </summary>
        private void ShowJogPageCommandExec()
        {
            IsCheckedJog = true;
            IsCheckedAbsolutePositioning = false;
            IsCheckedHoming = false;
            OnPropertyChanged(() => IsCheckedJog);
            OnPropertyChanged(() => IsCheckedAbsolutePositioning);
            OnPropertyChanged(() => IsCheckedHoming);

            CurrentPageVm = jogPage;
            OnPropertyChanged(() => CurrentPageVm);
        }

        private void ShowAbsolutePositioningPageCommandExec()
        {
            IsCheckedJog = false;
            IsCheckedAbsolutePositioning = true;
            IsCheckedHoming = false;
            OnPropertyChanged(() => IsCheckedJog);
            OnPropertyChanged(() => IsCheckedAbsolutePositioning);
            OnPropertyChanged(() => IsCheckedHoming);

            CurrentPageVm = absolutePositioningPage;
            OnPropertyChanged(() => CurrentPageVm);
        }

        private void ShowHomingPageCommandExec()
        {
            IsCheckedJog = false;
            IsCheckedAbsolutePositioning = false;
            IsCheckedHoming = true;
            OnPropertyChanged(() => IsCheckedJog);
            OnPropertyChanged(() => IsCheckedAbsolutePositioning);
            OnPropertyChanged(() => IsCheckedHoming);

            CurrentPageVm = homingPage;
            OnPropertyChanged(() => CurrentPageVm);
        }

        /// <summary>
        /// Polls every 100 ms on the calling thread, which is a thread-pool task for every caller
        /// here. Returns true when MoveDone reports done, and false when reading object (34, 3)
        /// fails or its bit 0x08 is set. For example, 0x0C returns false while 0x04 keeps waiting.
        /// There is no timeout, so it loops while neither happens.
        /// </summary>
        private bool WaitMoveDone()
    {
		while (true)
		{
			if (testRun.MoveDone())
			{
				break;
			}

				if (!device.GetObject(34, 3, out int noMotionState))
				{
					return false;
				}
                if((noMotionState & 0x08)==0x08)
                {
					return false;
				}

				System.Threading.Thread.Sleep(100);
			}

			return true;
		}
		#endregion
	}
}
