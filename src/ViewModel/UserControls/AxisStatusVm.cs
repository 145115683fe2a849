/*
 * Exposes one axis's live state for display. Each property reads the communication or test-run
 * object on every get and caches nothing, so Refresh only needs to announce that everything
 * changed. The device and test run may be null. A null device shows an empty model and serial in
 * DeviceInfo, and a null test run gives a null Position.
 */
using ConetUI.ViewModel;
using Gantry.Properties;
using Minas6Tools.Common;
using Minas6Tools.Drivers;

namespace Gantry.ViewModel.UserControls
{
    /// <summary>
    /// 1軸の状態表示 : 位置、トルク、サーボ、原点、アラーム
    /// </summary>
    public class AxisStatusVm : ViewModelBase
    {
        #region メンバ変数
        private readonly IComm comm;
        private readonly ITestRun testRun;
        #endregion

        #region コンストラクタ
        /// <param name="name">軸の名称</param>
        /// <param name="device">軸のアンプ、なければ null</param>
        public AxisStatusVm(string name, Device device, IComm comm, ITestRun testRun)
        {
            Name = name;
            Device = device;
            this.comm = comm;
            this.testRun = testRun;
        }
        #endregion

        #region プロパティ
        /// <summary>軸の名称</summary>
        public string Name { get; }
        /// <summary>軸のアンプ</summary>
        public Device Device { get; }
        /// <summary>軸とアンプの表示</summary>
        public string DeviceInfo => string.Format(Resources.MsgAxisInfo, Name, Device?.Model, Device?.Serial);
        /// <summary>
        /// The getters below query the communication object each time a binding reads them.
        /// </summary>
        public bool IsConnected => comm.IsConnected;
        /// <summary>位置 [指令単位]</summary>
        public int? Position => testRun?.Position;
        /// <summary>トルク [%]</summary>
        public double? Torque => comm.Torque;
        public bool IsServoOn => comm.IsServoOn;
        public bool IsAtHome => comm.IsAtHome;
        public AlarmStateTypes AlarmState => comm.AlarmState;
        #endregion

        #region メソッド
        /// <summary>
        /// アンプから読み直して表示を更新する
        /// </summary>
        public void Refresh()
        {
            // Announces every property at once, so bindings pull position, torque, servo, home and
            // alarm state fresh.
            OnPropertyChanged(string.Empty);
        }
        #endregion
    }
}
