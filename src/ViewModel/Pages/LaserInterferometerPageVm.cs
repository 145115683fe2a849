/*
 * Reads the laser-interferometer correction table and its enabled flag from the selected axis,
 * loads a table from a CSV file, and writes the file's table to the axis. Amplifier work runs off
 * the UI thread under OnRunning, whose setter re-evaluates this page's commands and the window's,
 * so IsBusy blocks page switching meanwhile. Messages and splash dialogs are raised as events that
 * the window wires to its own dialogs. A write goes to RAM, then EEPROM, and is always followed by
 * a read so the displayed table matches the axis.
 */
using ConetUI;
using Gantry.Common;
using Gantry.Model;
using Gantry.Properties;
using Minas6Tools.Drivers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Gantry.ViewModel.Pages
{
    /// <summary>
    /// レーザ干渉計ガントリ補正ページ : 選択した軸の補正表を読み込み、CSVファイルの補正表を書き込む
    /// </summary>
    public class LaserInterferometerPageVm : PageVMBase
    {
        #region メンバ変数
        /// <summary>ガントリー画面ViewModel</summary>
        private readonly GantryWindowVm gantryWindowVm;
        /// <summary>
        /// Index 0 selects axis 1, and any other value selects axis 2.
        /// </summary>
        private int selectedAxisIndex;
        private bool onRunning;
        #endregion

        #region イベント
        /// <summary>メッセージダイアログ表示イベント</summary>
        public event EventHandler<ShowMessageArgs> ShowMessageDialogEvent;
        /// <summary>処理中ダイアログ表示イベント</summary>
        public event EventHandler<ShowMessageArgs> ShowSplashDialogEvent;
        /// <summary>処理中ダイアログ非表示イベント</summary>
        public event EventHandler<EventArgs> CloseSplashDialogEvent;
        #endregion

        #region コンストラクタ
        public LaserInterferometerPageVm(GantryWindowVm vm)
        {
            gantryWindowVm = vm;
            // Reading needs an idle page and a connected selected axis. Writing also needs at
            // least one loaded file row, which CreateGantryParameters relies on. Loading a file
            // needs only an idle page.
            ReadCommand = new DelegateCommand(ReadCommandExec, CanAccessAmp);
            LoadFileCommand = new DelegateCommand(LoadFileCommandExec, () => !OnRunning);
            WriteCommand = new DelegateCommand(WriteCommandExec, () => CanAccessAmp() && LaserItems.Any());
        }
        #endregion

        #region プロパティ
        /// <summary>補正する軸 : 0 軸1, 1 軸2</summary>
        public int SelectedAxisIndex
        {
            get { return selectedAxisIndex; }
            set
            {
                selectedAxisIndex = value;
                OnPropertyChanged(() => SelectedAxisIndex);
                // The two axes can differ in connection state, so the amplifier commands are
                // re-checked.
                RaiseCommandsCanExecuteChanged();
            }
        }

        /// <summary>読み込んだ軸でレーザ干渉計補正が有効か</summary>
        public bool IsEnabledCorrection { get; private set; }

        /// <summary>軸から読み込んだ補正表</summary>
        public GantryParameters ReadParameters { get; private set; } = new GantryParameters();

        /// <summary>軸から読み込んだ補正表の行</summary>
        public ObservableCollection<LaserInterferometerItem> ReadItems { get; private set; } = new ObservableCollection<LaserInterferometerItem>();

        /// <summary>ファイルから読み込んだ補正表の行</summary>
        public ObservableCollection<LaserInterferometerItem> LaserItems { get; private set; } = new ObservableCollection<LaserInterferometerItem>();

        /// <summary>読み込んだファイル</summary>
        public string FileName { get; private set; }

        /// <summary>アンプとやり取りしているか</summary>
        public bool OnRunning
        {
            get { return onRunning; }
            private set
            {
                onRunning = value;
                OnPropertyChanged(() => OnRunning);
                RaiseCommandsCanExecuteChanged();
                // Updating the window keeps page switching and the window's own commands in step
                // with this page's busy state.
                gantryWindowVm.UpdateButtonEnabled();
            }
        }

        /// <summary>補正表読み込みコマンド</summary>
        public DelegateCommand ReadCommand { get; }
        /// <summary>ファイル読み込みコマンド</summary>
        public DelegateCommand LoadFileCommand { get; }
        /// <summary>補正表書き込みコマンド</summary>
        public DelegateCommand WriteCommand { get; }

        /// <summary>選択した軸</summary>
        private IComm Axis => SelectedAxisIndex == 0 ? GantryManager.Instance.Axis1 : GantryManager.Instance.Axis2;
        /// <summary>選択した軸の名称</summary>
        private string AxisName => SelectedAxisIndex == 0 ? Resources.Axis1 : Resources.Axis2;
        #endregion

        #region メソッド
        public override void ParameterChanged()
        {
            // All bindings refresh, then the commands re-check, because connection state may have
            // changed.
            RaiseAllPropertyChanged();
            RaiseCommandsCanExecuteChanged();
        }

        /// <summary>
        /// ファイルから読み込んだ行を補正表にする。位置は指令単位として丸め、補正間隔は先頭2行の位置の差。
        /// 例: 位置 0, 10.5, 21 は開始位置 0、補正間隔 11 (10.5 の丸め)
        /// </summary>
        internal GantryParameters CreateGantryParameters()
        {
            // Callers need at least one row, which the write command's guard ensures. A single row
            // at 5.4 gives start 5, step 0 and count 1. Each row's Dist becomes a value in order.
            return new GantryParameters
            {
                StartPosition = Round(LaserItems[0].Position),
                Step = LaserItems.Count > 1 ? Round(LaserItems[1].Position - LaserItems[0].Position) : 0,
                Count = LaserItems.Count,
                Values = LaserItems.Select(x => x.Dist).ToList()
            };
        }

        /// <summary>
        /// 選択した軸から補正の有効と補正表を読み込む
        /// </summary>
        private async void ReadCommandExec()
        {
            await Read();
        }

        private async Task Read()
        {
            // The axis is captured before the await, so the read targets the axis selected when it
            // started.
            int axisNo = SelectedAxisIndex;
            OnRunning = true;
            ShowSplashDialogEvent?.Invoke(this, new ShowMessageArgs { Message = Resources.MsgReadAmp });
            (bool isSuccess, GantryParameters gantryParameters, bool isEnabledCorrection) = await Task.Run(() =>
            {
                // Out parameters cannot cross the await, so the task returns them packed in a
                // tuple.
                bool result = GantryManager.Instance.ReadLaserParams(axisNo, out GantryParameters read, out bool enabled);
                return (result, read, enabled);
            });
            // The splash closes and the busy flag clears before any error message is shown.
            CloseSplashDialogEvent?.Invoke(this, null);
            OnRunning = false;
            // On failure the previously read flag, parameters and rows are kept.
            if (!isSuccess)
            {
                ShowMessage(string.Format(Resources.MsgErrorFailedReadAmp, AxisName));
                return;
            }
            IsEnabledCorrection = isEnabledCorrection;
            ReadParameters = gantryParameters;
            // Row numbers start at 1, and positions are rebuilt from start and step. For example,
            // start 100 and step 50 give rows 1, 2, 3 at 100, 150, 200.
            ReadItems = new ObservableCollection<LaserInterferometerItem>(gantryParameters.Values.Select(
                (x, i) => new LaserInterferometerItem(i + 1, gantryParameters.StartPosition + (decimal)i * gantryParameters.Step, x)));
            // These setters raise no notification of their own, so every binding is refreshed at
            // once.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// CSVファイルを選んで補正表の行を読み込む
        /// </summary>
        private void LoadFileCommandExec()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Resources.DefaultCsv };
            if (dialog.ShowDialog() != true) return;
            int result = LoadFile(dialog.FileName);
            // A result of 1 means the rows were loaded but cut off, so it is reported as
            // information, not as an error.
            if (result == -1)
            {
                ShowMessage(Resources.MsgErrorFailedLoadFile);
            }
            else if (result == 1)
            {
                ShowMessage(Resources.MsgInfoOverDataCount, MessageDialog.MessageTypes.Information);
            }
        }

        /// <summary>
        /// CSVファイルから補正表の行を読み込む。読み込めないファイルなら前の行のまま
        /// </summary>
        /// <returns>LoadLaserFile の結果 : -1 失敗、1 250行で打ち切り、0 すべて読み込み</returns>
        internal int LoadFile(string path)
        {
            int result = GantryManager.Instance.LoadLaserFile(path, out ObservableCollection<LaserInterferometerItem> items);
            // On failure the previous rows and file name are kept. Otherwise both are replaced and
            // announced, and the write command re-checks whether rows exist.
            if (result != -1)
            {
                LaserItems = items;
                FileName = path;
                OnPropertyChanged(() => LaserItems);
                OnPropertyChanged(() => FileName);
                RaiseCommandsCanExecuteChanged();
            }
            return result;
        }

        /// <summary>
        /// ファイルから読み込んだ補正表を選択した軸の RAM、EEPROM の順に書き込み、読み込み直す
        /// </summary>
        private async void WriteCommandExec()
        {
            // The axis and the table are fixed before going busy, so later UI changes do not
            // affect this write.
            int axisNo = SelectedAxisIndex;
            GantryParameters gantryParameters = CreateGantryParameters();
            OnRunning = true;
            ShowSplashDialogEvent?.Invoke(this, new ShowMessageArgs { Message = Resources.MsgWriteAmp });
            // The && short-circuits, so EEPROM is written only after RAM succeeded.
            bool isSuccess = await Task.Run(() =>
                GantryManager.Instance.WriteLaserParams(axisNo, gantryParameters, GantryParameters.WriteTypes.RAM)
                && GantryManager.Instance.WriteLaserParams(axisNo, gantryParameters, GantryParameters.WriteTypes.EEPROM));
            CloseSplashDialogEvent?.Invoke(this, null);
            OnRunning = false;
            if (!isSuccess)
            {
                ShowMessage(string.Format(Resources.MsgErrorFailedWriteAmp, AxisName));
            }
            // The read runs even after a failed write, so the displayed table reflects what the
            // axis actually holds.
            await Read();
        }

        private bool CanAccessAmp()
        {
            return !OnRunning && Axis.IsConnected;
        }

        private void RaiseCommandsCanExecuteChanged()
        {
            // The null checks skip any command not yet assigned.
            ReadCommand?.RaiseCanExecuteChanged();
            LoadFileCommand?.RaiseCanExecuteChanged();
            WriteCommand?.RaiseCanExecuteChanged();
        }

        private void ShowMessage(string message, MessageDialog.MessageTypes type = MessageDialog.MessageTypes.Error)
        {
            ShowMessageDialogEvent?.Invoke(this, new ShowMessageArgs { Message = message, Type = type });
        }

        /// <summary>
        /// 指令単位に丸める (0.5 は0から遠い方へ)
        /// </summary>
        private static int Round(decimal position)
        {
            // Midpoints round away from zero, so 10.5 gives 11 and -10.5 gives -11.
            return (int)Math.Round(position, MidpointRounding.AwayFromZero);
        }
        #endregion
    }
}
