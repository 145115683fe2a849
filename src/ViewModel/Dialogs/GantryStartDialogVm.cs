/*
 * Prepares the start dialog from GantryManager's devices: a given host device is moved to the
 * front so it becomes axis 1, the next device becomes axis 2, and the connection type starts
 * Online only when the host device has both a model and a serial. OK is enabled for Offline at any
 * time, or for Online once both axes are chosen, and each setter that affects this re-queries
 * OkCommand. OK sets Ok and raises CloseEvent, which the view uses to close the window.
 */
using ConetUI.ViewModel;
using Gantry.Common;
using Gantry.Model;
using Minas6Tools.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gantry.ViewModel.Dialogs
{
    /// <summary>
    /// 開始ダイアログ : 接続方法、軸1と軸2のアンプ、ガントリー機能を選ぶ
    /// </summary>
    public class GantryStartDialogVm : ViewModelBase
    {
        #region メンバ変数
        private ConnectTypes connectType;
        private Device axis1;
        private Device axis2;
        #endregion

        #region イベント
        /// <summary>ダイアログを閉じるイベント</summary>
        public event EventHandler CloseEvent;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="device">上位アプリケーションが接続していたアンプ、なければ null</param>
        public GantryStartDialogVm(Device device)
        {
            // 上位アプリケーションのアンプを先頭にする
            Devices = GantryManager.Instance.Devices.OrderBy(x => !(device != null && x.Model == device.Model && x.Serial == device.Serial)).ToList();
            // OrderBy sorts on a bool with false first and is stable, so the matching device leads
            // and the rest keep their order, e.g. devices A, B, C with host B give B, A, C; with
            // no host device the order is unchanged.
            Axis1 = Devices.FirstOrDefault();
            // With fewer than two devices Axis2 is null (and Axis1 too when there are none), which
            // blocks OK only when Online.
            Axis2 = Devices.Skip(1).FirstOrDefault();
            // A host device whose Model or Serial is null counts as no device, so the dialog
            // starts Offline.
            ConnectType = device != null && device.Model != null && device.Serial != null ? ConnectTypes.Online : ConnectTypes.Offline;
            // OkCommand is created last, so the setter calls above skip RaiseCanExecuteChanged
            // through the null-conditional operator.
            OkCommand = new DelegateCommand(OkCommandExec, CanOkCommandExec);
        }
        #endregion

        #region プロパティ
        /// <summary>OKで閉じたか</summary>
        public bool Ok { get; set; }

        /// <summary>選べるアンプ</summary>
        public List<Device> Devices { get; }

        /// <summary>接続方法</summary>
        public ConnectTypes ConnectType
        {
            get { return connectType; }
            set
            {
                connectType = value;
                OnPropertyChanged(() => ConnectType);
                OnPropertyChanged(() => IsOnline);
                OnPropertyChanged(() => IsOffline);
                // The connection type decides whether axes are required, so OK must be re-queried
                // here.
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>オンラインを選択しているか</summary>
        public bool IsOnline
        {
            get { return ConnectType == ConnectTypes.Online; }
            set { if (value) ConnectType = ConnectTypes.Online; }
        }

        /// <summary>オフラインを選択しているか</summary>
        public bool IsOffline
        {
            get { return ConnectType == ConnectTypes.Offline; }
            set { if (value) ConnectType = ConnectTypes.Offline; }
        }

        /// <summary>軸1 (Y1) のアンプ</summary>
        public Device Axis1
        {
            get { return axis1; }
            set
            {
                axis1 = value;
                OnPropertyChanged(() => Axis1);
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>軸2 (Y2) のアンプ</summary>
        public Device Axis2
        {
            get { return axis2; }
            set
            {
                axis2 = value;
                OnPropertyChanged(() => Axis2);
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>ガントリー機能の選択</summary>
        public GantryFunctionSelectDialogVm GantryFunctionSelectDialogVm { get; } = new GantryFunctionSelectDialogVm();

        /// <summary>OKコマンド</summary>
        public DelegateCommand OkCommand { get; }
        #endregion

        #region メソッド
        private void OkCommandExec()
        {
            // Ok is set before raising CloseEvent, so it is already true when the handler closes
            // the window.
            Ok = true;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// オンラインでは両軸のアンプを選ぶ
        /// </summary>
        private bool CanOkCommandExec()
        {
            // e.g. Online with Axis2 null gives false, while Offline with both axes null gives
            // true.
            return ConnectType == ConnectTypes.Offline || (Axis1 != null && Axis2 != null);
        }
        #endregion

        /// <summary>接続方法</summary>
        public enum ConnectTypes
        {
            Online,
            Offline
        }
    }
}
