/*
 * Runs the gantry window, sharing the GantryManager singleton's axes, test runs and gantry
 * parameters with its four pages. Calls must come in order: the constructor builds the pages and
 * commands, Attach stores the window and wires page events to dialogs, status refreshes and
 * command state, then Open reads parameters and starts a 500 ms status poll that Close stops. Each
 * page's busy flag feeds IsBusy, which gates page switching, the file commands and amplifier
 * access through UpdateButtonEnabled. Opening and saving a Gnt file round-trips the adjustment
 * page's settings and rows together with both axes' gantry parameters.
 */
using ConetUI;
using ConetUI.ViewModel;
using ConetUI.Windows;
using Gantry.Common;
using Gantry.Controllers;
using Gantry.Model;
using Gantry.Properties;
using Gantry.ViewModel.Dialogs;
using Gantry.ViewModel.Pages;
using Gantry.ViewModel.UserControls;
using Minas6Tools.Common;
using Minas6Tools.Drivers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Gantry.ViewModel
{
    /// <summary>
    /// ガントリー画面のViewModel : ページを切り替え、ページのイベントを画面につなぎ、軸の状態を監視する
    /// </summary>
    public class GantryWindowVm : ViewModelBase
    {
        #region 定数
        /// <summary>ステータス監視の周期 [ms]</summary>
        private const int PollingInterval = 500;
        #endregion

        #region メンバ変数
        /// <summary>ステータス監視</summary>
        private readonly StatusPollingController statusPolling = new StatusPollingController();
        /// <summary>表示中のページ</summary>
        private PageVMBase currentPageVm;
        /// <summary>処理中ダイアログ</summary>
        private SplashWindow splashWindow;
        /// <summary>前回の監視で見た軸の状態</summary>
        private string lastStatus;
        /// <summary>ホームオフセット Y2</summary>
        private int? homeOffsetAxis2;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectType">開始ダイアログで選んだ接続方法</param>
        /// <param name="function">ガントリー機能</param>
        /// <param name="axis1">軸1のアンプ、なければ null</param>
        /// <param name="axis2">軸2のアンプ、なければ null</param>
        public GantryWindowVm(GantryStartDialogVm.ConnectTypes connectType, GantryFunctionSelectDialogVm.FunctionTypes function, Device axis1, Device axis2)
        {
            // The chosen Online is kept only if at least one axis is connected. For example,
            // Online with axis 1 down and axis 2 connected stays Online, while Online with both
            // down becomes Offline, and Offline stays Offline.
            GantryManager manager = GantryManager.Instance;
            // 軸が接続できた場合だけオンライン
            ConnectType = connectType == GantryStartDialogVm.ConnectTypes.Online && (manager.Axis1.IsConnected || manager.Axis2.IsConnected)
                ? GantryStartDialogVm.ConnectTypes.Online : GantryStartDialogVm.ConnectTypes.Offline;
            // Any function other than Torque, Position included, leaves this false.
            IsTorqueFunction = function == GantryFunctionSelectDialogVm.FunctionTypes.Torque;
            // Each status view pairs the device chosen at start, which may be null, with the
            // manager's communication and test-run objects for that axis.
            Axis1Status = new AxisStatusVm(Resources.Axis1, axis1, manager.Axis1, manager.TestRun1);
            Axis2Status = new AxisStatusVm(Resources.Axis2, axis2, manager.Axis2, manager.TestRun2);

            // The adjustment page is created first because the homing page takes it as a
            // constructor argument. It also gets the already downgraded ConnectType.
            AdjustmentPageVm = new AdjustmentPageVm(this) { ConnectType = ConnectType };
            HomingOperationPageVm = new HomingOperationPageVm(AdjustmentPageVm) { Axis1 = axis1, Axis2 = axis2 };
            AxisControlPageVm = new AxisControlPageVm();
            // 軸選択イベントは購読前に発生しているため、軸1のアンプをここで渡す
            AxisControlPageVm.SelectedDevice = axis1;
            // The laser page keeps this instance so its OnRunning setter can call
            // UpdateButtonEnabled directly. It has no state event wired in Attach.
            LaserInterferometerPageVm = new LaserInterferometerPageVm(this);

            // The three page-switch commands also require the axis control page's servo to be off.
            // The file commands need only a non-busy window, and read and write also need an
            // Online connection.
            ShowAxisControlPageCommand = new DelegateCommand(() => CurrentPageVm = AxisControlPageVm, CanShowPage);
            ShowHomingOperationPageCommand = new DelegateCommand(() => CurrentPageVm = HomingOperationPageVm, CanShowPage);
            ShowAdjustmentPageCommand = new DelegateCommand(() => CurrentPageVm = AdjustmentPageVm, CanShowPage);
            OpenCommand = new DelegateCommand(OpenCommandExec, CanSwitchPage);
            SaveCommand = new DelegateCommand(SaveCommandExec, CanSwitchPage);
            // The async lambda lets the shared ReadParams, which Open also awaits, serve as a
            // command.
            ReadCommand = new DelegateCommand(async () => await ReadParams(), CanAccessAmp);
            WriteCommand = new DelegateCommand(WriteCommandExec, CanAccessAmp);
            // 位置補正ではレーザ干渉計ガントリ補正ページだけを表示する
            CurrentPageVm = function == GantryFunctionSelectDialogVm.FunctionTypes.Position ? (PageVMBase)LaserInterferometerPageVm : AxisControlPageVm;
        }
        #endregion

        #region プロパティ
        /// <summary>画面</summary>
        public Window View { get; private set; }

        /// <summary>接続方法 : 軸が接続できた場合だけオンライン</summary>
        public GantryStartDialogVm.ConnectTypes ConnectType { get; }

        /// <summary>トルクによる自動調整か : 位置補正ではページの切り替えとファイル、パラメータの操作を表示しない</summary>
        public bool IsTorqueFunction { get; }

        /// <summary>ホームオフセット Y2 (軸2から読み込む)</summary>
        public int? HomeOffsetAxis2
        {
            get { return homeOffsetAxis2; }
            set
            {
                homeOffsetAxis2 = value;
                OnPropertyChanged(() => HomeOffsetAxis2);
            }
        }

        /// <summary>軸1の状態</summary>
        public AxisStatusVm Axis1Status { get; }
        /// <summary>軸2の状態</summary>
        public AxisStatusVm Axis2Status { get; }

        /// <summary>軸制御ページ</summary>
        public AxisControlPageVm AxisControlPageVm { get; }
        /// <summary>ガントリー原点復帰ページ</summary>
        public HomingOperationPageVm HomingOperationPageVm { get; }
        /// <summary>自動調整ページ</summary>
        public AdjustmentPageVm AdjustmentPageVm { get; }
        /// <summary>レーザ干渉計ガントリ補正ページ</summary>
        public LaserInterferometerPageVm LaserInterferometerPageVm { get; }

        /// <summary>表示中のページ</summary>
        public PageVMBase CurrentPageVm
        {
            get { return currentPageVm; }
            set
            {
                currentPageVm = value;
                OnPropertyChanged(() => CurrentPageVm);
            }
        }

        /// <summary>いずれかのページが処理中か : 処理中はページの切り替えと画面を閉じることができない</summary>
        public bool IsBusy => AxisControlPageVm.OnRunning || HomingOperationPageVm.OnRunning || AdjustmentPageVm.OnAdjustment || LaserInterferometerPageVm.OnRunning;

        /// <summary>軸制御ページ表示コマンド</summary>
        public DelegateCommand ShowAxisControlPageCommand { get; }
        /// <summary>ガントリー原点復帰ページ表示コマンド</summary>
        public DelegateCommand ShowHomingOperationPageCommand { get; }
        /// <summary>自動調整ページ表示コマンド</summary>
        public DelegateCommand ShowAdjustmentPageCommand { get; }

        /// <summary>ガントリパラメータを書き込む軸 : 0 軸1, 1 軸2</summary>
        public int ParamsAxisIndex { get; set; }

        /// <summary>Gntファイルを開くコマンド</summary>
        public DelegateCommand OpenCommand { get; }
        /// <summary>Gntファイルに保存するコマンド</summary>
        public DelegateCommand SaveCommand { get; }
        /// <summary>ガントリパラメータ読み込みコマンド</summary>
        public DelegateCommand ReadCommand { get; }
        /// <summary>ガントリパラメータ書き込みコマンド</summary>
        public DelegateCommand WriteCommand { get; }
        #endregion

        #region メソッド
        /// <summary>
        /// 画面とつなぐ : ページのイベントを画面の表示につなぐ
        /// </summary>
        public void Attach(Window view)
        {
            // View must be set before any page raises an event or Open runs. Every message and
            // splash dialog uses it as owner, and ErrorClose closes it.
            View = view;
            // ShowMessageDialog writes the user's answer back into the event args, so the raising
            // page can read it after the invoke returns.
            AdjustmentPageVm.ShowMessageDialogEvent += ShowMessageDialog;
            AdjustmentPageVm.ShowSplashDialogEvent += (s, e) => ShowSplashDialog(e.Message);
            AdjustmentPageVm.CloseSplashDialogEvent += (s, e) => CloseSplashDialog();
            AdjustmentPageVm.SetGantryTableDialogOwnerEvent += (s, dialog) => dialog.Owner = View;
            // Rebuilds the default collection view of the current items collection so the bound
            // list shows changes the page reports.
            AdjustmentPageVm.UpdateAdjustmentItemsEvent += (s, e) => CollectionViewSource.GetDefaultView(AdjustmentPageVm.AdjustmentItems).Refresh();
            // Adjustment start and stop change IsBusy, so every command's enablement is
            // re-evaluated.
            AdjustmentPageVm.UpdateAdjustmentStateEvent += (s, e) => UpdateButtonEnabled();
            AdjustmentPageVm.UpdatePositionEvent += (s, e) => RefreshStatus();
            AdjustmentPageVm.UpdateTorqueEvent += (s, e) => RefreshStatus();
            // A gantry error on any page shows that page's own message and then closes the whole
            // window.
            AdjustmentPageVm.GantryErrorCloseEvent += (s, e) => ErrorClose(Resources.MsgErrorCloseOnAdjustment);
            AdjustmentPageVm.UpdateAtHomeAxis1Event += (s, e) => UpdateAtHomeAxis1();
            AdjustmentPageVm.UpdateAtHomeAxis2Event += (s, e) => UpdateAtHomeAxis2();

            HomingOperationPageVm.ShowMessageDialogEvent += ShowMessageDialog;
            HomingOperationPageVm.UpdateHomingOperationStateEvent += (s, e) => UpdateButtonEnabled();
            HomingOperationPageVm.GantryErrorCloseEvent += (s, e) => ErrorClose(Resources.MsgErrorCloseOnHomingOperation);
            HomingOperationPageVm.UpdateAtHomeAxis1Event += (s, e) => UpdateAtHomeAxis1();
            HomingOperationPageVm.UpdateAtHomeAxis2Event += (s, e) => UpdateAtHomeAxis2();

            // Index 0 selects axis 1's device, and any other index selects axis 2's. Either device
            // may be null.
            AxisControlPageVm.SetDeviceInfoEvent += (s, index) => AxisControlPageVm.SelectedDevice = index == 0 ? Axis1Status.Device : Axis2Status.Device;
            AxisControlPageVm.UpdateAxisControlStateEvent += (s, e) => UpdateButtonEnabled();
            // A servo change updates both the status display and CanShowPage, which blocks
            // switching pages while the servo is on.
            AxisControlPageVm.UpdateServoStateEvent += (s, e) =>
            {
                RefreshStatus();
                UpdateButtonEnabled();
            };
            AxisControlPageVm.ShowMessageDialogEvent += ShowMessageDialog;
            AxisControlPageVm.GantryErrorCloseEvent += (s, e) => ErrorClose(Resources.MsgErrorCloseOnAxisControl);
            AxisControlPageVm.UpdateAtHomeAxis1Event += (s, e) => UpdateAtHomeAxis1();
            AxisControlPageVm.UpdateAtHomeAxis2Event += (s, e) => UpdateAtHomeAxis2();

            // The laser page's busy state does not come through an event; its OnRunning setter
            // calls UpdateButtonEnabled itself.
            LaserInterferometerPageVm.ShowMessageDialogEvent += ShowMessageDialog;
            LaserInterferometerPageVm.ShowSplashDialogEvent += (s, e) => ShowSplashDialog(e.Message);
            LaserInterferometerPageVm.CloseSplashDialogEvent += (s, e) => CloseSplashDialog();
        }

        /// <summary>
        /// 画面を開いた時 : オンラインなら各軸からガントリパラメータを読み込み、ステータス監視を開始する
        /// </summary>
        public async void Open()
        {
            // When Offline, nothing is read, and the pages show whatever parameters the manager
            // already holds.
            if (ConnectType == GantryStartDialogVm.ConnectTypes.Online)
            {
                await ReadParams();
            }
            // The offset is taken after the read so it reflects a freshly read axis 2 when Online.
            HomeOffsetAxis2 = GantryManager.Instance.Axis2.HomeOffset;
            // Every page re-reads its displayed values once parameters are in place.
            AxisControlPageVm.ParameterChanged();
            HomingOperationPageVm.ParameterChanged();
            AdjustmentPageVm.ParameterChanged();
            LaserInterferometerPageVm.ParameterChanged();
            // Polling starts last, so the first poll sees the parameters just read.
            statusPolling.Start(Poll, PollingInterval);
        }

        /// <summary>
        /// 画面を閉じた時 : ステータス監視を停止する
        /// </summary>
        public void Close()
        {
            // Polling stops first so no refresh runs against a closing window. A splash left open
            // by an unfinished operation is then closed.
            statusPolling.Stop();
            CloseSplashDialog();
        }

        /// <summary>
        /// ページの処理状態に合わせてページの切り替えと画面を閉じることの可否を更新する
        /// </summary>
        public void UpdateButtonEnabled()
        {
            // IsBusy is computed, not stored, so its change is announced here. Each command then
            // re-queries its CanExecute.
            OnPropertyChanged(() => IsBusy);
            ShowAxisControlPageCommand.RaiseCanExecuteChanged();
            ShowHomingOperationPageCommand.RaiseCanExecuteChanged();
            ShowAdjustmentPageCommand.RaiseCanExecuteChanged();
            OpenCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
            ReadCommand.RaiseCanExecuteChanged();
            WriteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 自動調整ページの設定と結果、両軸のガントリパラメータから Gntファイルを作る
        /// </summary>
        internal GntFile CreateGntFile()
        {
            // The items are copied into a new list holding the same item objects. The page's
            // collection itself is not stored in the file.
            AdjustmentPageVm page = AdjustmentPageVm;
            return new GntFile
            {
                StartPosition = page.GantryTableDialogStartPosition,
                EndPosition = page.GantryTableDialogEndPosition,
                InputType = page.GantryTableDialogInputType,
                StepValue = page.GantryTableDialogStepValue,
                CountValue = page.GantryTableDialogCountValue,
                Speed = page.Speed,
                AccelarationTime = page.AccelarationTime,
                WarmUpDelta = page.WarmUpDelta,
                WarmUpSpeed = page.WarmUpSpeed,
                WarmUpAccelarationTime = page.WarmUpAccelarationTime,
                WarmUpCount = page.WarmUpCount,
                WarmUpSkipTorque = page.WarmUpSkipTorque,
                MaxDelta = page.MaxDelta,
                MaxDeltaMin = page.MaxDeltaMin,
                SearchStep = page.SearchStep,
                IsRepeatedCorrection = page.IsRepeatedCorrection,
                AdjustmentItems = page.AdjustmentItems.ToList(),
                ParamsAxis1 = GantryManager.Instance.ParamsAxis1,
                ParamsAxis2 = GantryManager.Instance.ParamsAxis2,
            };
        }

        /// <summary>
        /// Gntファイルの内容を自動調整ページと両軸のガントリパラメータに戻す
        /// </summary>
        internal void LoadGntFile(GntFile gntFile)
        {
            // Settings are assigned one by one, and the rows are replaced by a new collection
            // rather than merged.
            AdjustmentPageVm page = AdjustmentPageVm;
            page.GantryTableDialogStartPosition = gntFile.StartPosition;
            page.GantryTableDialogEndPosition = gntFile.EndPosition;
            page.GantryTableDialogInputType = gntFile.InputType;
            page.GantryTableDialogStepValue = gntFile.StepValue;
            page.GantryTableDialogCountValue = gntFile.CountValue;
            page.Speed = gntFile.Speed;
            page.AccelarationTime = gntFile.AccelarationTime;
            page.WarmUpDelta = gntFile.WarmUpDelta;
            page.WarmUpSpeed = gntFile.WarmUpSpeed;
            page.WarmUpAccelarationTime = gntFile.WarmUpAccelarationTime;
            page.WarmUpCount = gntFile.WarmUpCount;
            page.WarmUpSkipTorque = gntFile.WarmUpSkipTorque;
            page.MaxDelta = gntFile.MaxDelta;
            page.MaxDeltaMin = gntFile.MaxDeltaMin;
            page.SearchStep = gntFile.SearchStep;
            page.IsRepeatedCorrection = gntFile.IsRepeatedCorrection;
            page.AdjustmentItems = new ObservableCollection<AdjustmentItem>(gntFile.AdjustmentItems);
            // The previous selection belongs to the discarded collection, so it is cleared.
            page.SelectedAdjustmentItem = null;
            // A file without parameters for an axis gives that axis empty GantryParameters instead
            // of null.
            GantryManager.Instance.ParamsAxis1 = gntFile.ParamsAxis1 ?? new GantryParameters();
            GantryManager.Instance.ParamsAxis2 = gntFile.ParamsAxis2 ?? new GantryParameters();
            // ParameterChanged runs after all values are set so the page refreshes once with the
            // complete state. The start and export commands then re-check against the new rows.
            page.ParameterChanged();
            page.StartAdjustmentCommand.RaiseCanExecuteChanged();
            page.ExportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gntファイルを開く
        /// </summary>
        private void OpenCommandExec()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Resources.DefaultGnt };
            // Cancelling the dialog returns before any splash is shown.
            if (dialog.ShowDialog(View) != true) return;
            ShowSplashDialog(Resources.MsgLoadFile);
            GntFile gntFile = GantryManager.Instance.LoadFile(dialog.FileName);
            // The splash is closed before any error so the message dialog is not hidden behind it.
            CloseSplashDialog();
            // A null result from LoadFile means the file could not be read, and the current state
            // is left untouched.
            if (gntFile == null)
            {
                ShowMessage(Resources.MsgErrorFailedLoadFile);
                return;
            }
            LoadGntFile(gntFile);
        }

        /// <summary>
        /// Gntファイルに保存する
        /// </summary>
        private void SaveCommandExec()
        {
            // The suggested name is the current local time as fourteen digits, from year down to
            // seconds.
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = Resources.DefaultGnt, FileName = DateTime.Now.ToString("yyyyMMddHHmmss") };
            if (dialog.ShowDialog(View) != true) return;
            ShowSplashDialog(Resources.MsgSaveFile);
            bool isSuccess = GantryManager.Instance.SaveFile(dialog.FileName, CreateGntFile());
            CloseSplashDialog();
            // A false result from SaveFile is reported with the failed-open-file message.
            if (!isSuccess)
            {
                ShowMessage(Resources.MsgErrorFailedOpenFile);
            }
        }

        /// <summary>
        /// 接続している軸からガントリパラメータを読み込む
        /// </summary>
        private async Task ReadParams()
        {
            // Each entry holds the parameter axis type, the manager's connection used to test
            // connectivity, and the display name for errors.
            var axes = new List<(GantryParameters.AxisTypes, IComm, string)>
            {
                (GantryParameters.AxisTypes.Axs1, GantryManager.Instance.Axis1, Resources.Axis1),
                (GantryParameters.AxisTypes.Axs2, GantryManager.Instance.Axis2, Resources.Axis2),
            };
            ShowSplashDialog(Resources.MsgReadAmp);
            // Reads run off the UI thread. Where skips disconnected axes before reading, so they
            // are never read or reported. For example, with both axes connected and only axis 2's
            // read returning false, the list holds just axis 2's name.
            List<string> failed = await Task.Run(() => axes
                .Where(x => x.Item2.IsConnected && !GantryManager.Instance.ReadParams(x.Item1))
                .Select(x => x.Item3).ToList());
            // One error message is shown per failed axis, after the splash is closed.
            CloseSplashDialog();
            foreach (string axisName in failed)
            {
                ShowMessage(string.Format(Resources.MsgErrorFailedReadAmp, axisName));
            }
        }

        /// <summary>
        /// 選択した軸にガントリパラメータを書き込む : RAM に書き込み、確認の上 EEPROM に書き込む
        /// </summary>
        private async void WriteCommandExec()
        {
            // The index is cast straight to the enum, so it relies on 0 and 1 mapping to axis 1
            // and axis 2 as the property describes.
            var axisType = (GantryParameters.AxisTypes)ParamsAxisIndex;
            string axisName = axisType == GantryParameters.AxisTypes.Axs1 ? Resources.Axis1 : Resources.Axis2;
            // RAM is always written first. EEPROM is attempted only after RAM succeeded and the
            // user answered Yes. Declining leaves the new values in RAM only.
            foreach (var type in new[] { GantryParameters.WriteTypes.RAM, GantryParameters.WriteTypes.EEPROM })
            {
                if (type == GantryParameters.WriteTypes.EEPROM && ShowMessage(Resources.MsgCheckWriteEEP, MessageDialog.MessageTypes.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                ShowSplashDialog(Resources.MsgWriteAmp);
                // The write runs off the UI thread while the splash is shown. A failure ends the
                // loop, so a failed RAM write never reaches EEPROM.
                bool isSuccess = await Task.Run(() => GantryManager.Instance.WriteParams(axisType, type));
                CloseSplashDialog();
                if (!isSuccess)
                {
                    ShowMessage(string.Format(Resources.MsgErrorFailedWriteAmp, axisName));
                    return;
                }
            }
        }

        /// <summary>
        /// アンプとのやり取りはオンラインで処理中でない時だけ
        /// </summary>
        private bool CanAccessAmp()
        {
            // When Offline, the read and write commands stay disabled whatever the pages are
            // doing.
            return ConnectType == GantryStartDialogVm.ConnectTypes.Online && !IsBusy;
        }

        /// <summary>
        /// ステータス監視 (ワーカースレッド) : ページの操作可否と軸の状態を更新する
        /// </summary>
        private void Poll()
        {
            // Runs on every timer tick. Control availability and the status display are refreshed
            // each time, but the homing page only on changes.
            AxisControlPageVm.RefreshControlAvailability();
            // 接続、アラーム、サーボ、原点の状態が変わった時だけガントリー原点復帰ページを更新する
            string status = string.Join(",", Axis1Status.IsConnected, Axis1Status.AlarmState, Axis1Status.IsServoOn, Axis1Status.IsAtHome,
                Axis2Status.IsConnected, Axis2Status.AlarmState, Axis2Status.IsServoOn, Axis2Status.IsAtHome);
            if (status != lastStatus)
            {
                lastStatus = status;
                HomingOperationPageVm.ParameterChanged();
            }
            // Status is refreshed on every tick, so position and torque update even when the
            // snapshot is unchanged.
            RefreshStatus();
        }

        /// <summary>
        /// 両軸の状態表示を更新する
        /// </summary>
        private void RefreshStatus()
        {
            // Refresh announces all properties, so bindings re-read the live values from the
            // communication objects.
            Axis1Status.Refresh();
            Axis2Status.Refresh();
        }

        /// <summary>
        /// Only axis 1's display is refreshed, since the event concerns that axis alone.
        /// </summary>
        private void UpdateAtHomeAxis1()
        {
            Axis1Status.Refresh();
        }

        /// <summary>
        /// The home offset shown is axis 2's, so it is re-read whenever axis 2's home state
        /// changes.
        /// </summary>
        private void UpdateAtHomeAxis2()
        {
            Axis2Status.Refresh();
            HomeOffsetAxis2 = GantryManager.Instance.Axis2.HomeOffset;
        }

        /// <summary>
        /// File open and save only require that no page is busy.
        /// </summary>
        private bool CanSwitchPage()
        {
            return !IsBusy;
        }

        /// <summary>
        /// 軸制御ページで選んだ軸のサーボがオンの間はページを切り替えない : サーボの監視はその軸のもの
        /// </summary>
        private bool CanShowPage()
        {
            return CanSwitchPage() && !AxisControlPageVm.IsServoOn;
        }

        /// <summary>
        /// 画面が所有するメッセージダイアログを表示し、結果を返す
        /// </summary>
        private void ShowMessageDialog(object sender, ShowMessageArgs e)
        {
            // The call blocks until the dialog closes, so e.Result is set before the raising
            // page's invoke returns.
            e.Result = ShowMessage(e.Message, e.Type);
        }

        /// <summary>
        /// With no type given, the dialog is an error message. It is modal and owned by the window.
        /// </summary>
        private MessageBoxResult ShowMessage(string message, MessageDialog.MessageTypes type = MessageDialog.MessageTypes.Error)
        {
            var dialog = new MessageDialog(message, type) { Owner = View };
            dialog.ShowDialog();
            return dialog.Result;
        }

        private void ShowSplashDialog(string message)
        {
            // Any earlier splash is closed first, so at most one splash stays open and the field
            // always refers to the one shown.
            CloseSplashDialog();
            splashWindow = new SplashWindow(message) { Owner = View };
            splashWindow.Show();
        }

        private void CloseSplashDialog()
        {
            // This does nothing when no splash is open, so extra calls from Close or the pages are
            // harmless.
            splashWindow?.Close();
            splashWindow = null;
        }

        /// <summary>
        /// ガントリーのエラー : メッセージを表示して画面を閉じる
        /// </summary>
        private void ErrorClose(string message)
        {
            // The modal message is acknowledged before the window closes.
            ShowMessage(message);
            View.Close();
        }
        #endregion
    }
}
