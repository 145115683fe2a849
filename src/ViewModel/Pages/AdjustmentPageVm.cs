/*
 * Runs a two-axis gantry calibration page. It builds a table of evenly spaced Y1 positions, then
 * for each row moves Y1 there and steps Y2 until the averaged Y1−Y2 torque difference reaches zero
 * or changes sign, and records the Y2−Y1 position offset as that row's correction. Commands lead
 * into AdjustmentExecute, which runs the motion loop inside Task.Run and sends UI updates through
 * the application Dispatcher. The abortReq flag is shared by every wait, warm-up and scan loop,
 * and OnAdjustment decides which commands can run. A complete run can write the table to Axis2's
 * RAM and EEPROM.
 */
using ConetUI;
using Gantry.Common;
using Gantry.Model;
using Gantry.Model.DataBase;
using Gantry.Properties;
using Gantry.Utilities;
using Gantry.View.Dialogs;
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Drivers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Gantry.ViewModel.Pages
{
    /// <summary>
    /// AdjustmentPageViewModel
    /// </summary>
    public class AdjustmentPageVm : PageVMBase
    {
        #region メンバー変数

        /// <summary>ガントリー制御画面ViewModel</summary>
        private readonly GantryWindowVm gantryWindowVm;

        /// <summary>AdjustmentItemsで選択しているAdjustmentItem</summary>
        private AdjustmentItem selectedAdjustmentItem = null;

        /// <summary>中止要求</summary>
        private bool abortReq = false;
        /// <summary>自動調整中か</summary>
        private bool onAdjustment = false;

        /// <summary>接続方法</summary>
        private GantryStartDialogVm.ConnectTypes connectType;

        /// <summary>ガントリーパラメータ</summary>
        private GantryParameters param;
        
        #endregion

        #region プロパティ

        //テーブル作成ボタン用プロパティ

        /// <summary>補正表終了位置 [指令単位]</summary>
        public int GantryTableDialogEndPosition { get; set; } = 10000;
        /// <summary>補正表入力方法</summary>
        public GantryTableDialogVm.InputTypes GantryTableDialogInputType { get; set; } = GantryTableDialogVm.InputTypes.Count;
        /// <summary>補正表作成ダイアログの補正間隔 [指令単位]</summary>
        public int GantryTableDialogStepValue { get; set; } = 200;
        /// <summary>補正表の補正ポイント行数</summary>
        public int GantryTableDialogCountValue { get; set; } = 51;

        //開始ボタン用プロパティ

        /// <summary>駆動速度</summary>
        public long Speed { get; set; } = 50000;
        /// <summary>加減速度</summary>
        public long AccelarationTime { get; set; } = 1000000;

        /// <summary>探索用の移動量</summary>
        public int WarmUpDelta { get; set; } = 5;
        /// <summary>探索用の移動速度</summary>
        public long WarmUpSpeed { get; set; } = 50000;
        /// <summary>探索用の移動の加減速度</summary>
        public long WarmUpAccelarationTime { get; set; } = 1000000;

        /// <summary>探索レベル : 慣らし運転を行う回数</summary>
        public int WarmUpCount { get; set; } = 1;
        /// <summary>探索レベル : 慣らし運転を実行するトルクの差の上限値 [%]</summary>
        public int WarmUpSkipTorque { get; set; } = 10;

        /// <summary>最大移動量</summary>
        public int MaxDelta { get; set; } = 100;
        /// <summary>探索レベル : 最大移動量の閾値 [指令単位]</summary>
        public int MaxDeltaMin { get; set; } = 1;
        /// <summary>探索間隔 [指令単位]</summary>
        public int SearchStep { get; set; } = 1;

        //ラベル用プロパティ

        /// <summary>処理を行なっているAdjustmentItemsのインデックス</summary>
        public string AdjustmentState { get; set; } = string.Empty;

        //テーブル用のプロパティ

        /// <summary>リストに表示する調整結果</summary>
        public ObservableCollection<AdjustmentItem> AdjustmentItems { get; set; } = new ObservableCollection<AdjustmentItem>();

        //コマンド

        /// <summary>ポジションテーブル作成コマンド</summary>
        public DelegateCommand CreateTableCommand { get; private set; }
        /// <summary>自動位置調整コマンド</summary>
        public DelegateCommand StartAdjustmentCommand { get; private set; }
        /// <summary>自動位置調整キャンセルコマンド</summary>
        public DelegateCommand CancelAdjustmentCommand { get; private set; }
        /// <summary>結果出力コマンド</summary>
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>トルク波形コマンド</summary>
        public DelegateCommand ShowTorqueDetailDialogCommand { get; private set; }

        #endregion

        #region プロパティ

        /// <summary>
        /// AdjustmentItemsで選択しているAdjustmentItems
        /// </summary>
        public AdjustmentItem SelectedAdjustmentItem
        {
            get { return selectedAdjustmentItem; }
            set
            {
                // Raising the change lets the bound grid follow the selection. Inside the worker
                // loop this setter is called only through Dispatcher.Invoke.
                selectedAdjustmentItem = value;
                OnPropertyChanged(()=>SelectedAdjustmentItem);
            }
        }
        /// <summary>ガントリー補正表 開始位置 [指令単位]</summary>
        public int GantryTableDialogStartPosition { get; set; } = 0;

        /// <summary>速度</summary>
        public Model.Object ProfileVelocity { get; set; } = null;
        /// <summary>加速度</summary>
        public Model.Object ProfileAcceleration { get; set; } = null;
        /// <summary>目標位置</summary>
        public Model.Object TargetPosition { get; set; } = null;
        /// <summary>トルク値</summary>
        public Model.Object TorqueActualValue { get; set; } = null;

        /// <summary>自動調整中か</summary>
        public bool OnAdjustment
        {
            get { return onAdjustment; }
            set
            {
                // Set true just before the worker loop starts and false at the end of
                // AdjustmentExecute. While it is true, create, start, export and torque-detail
                // report that they cannot run and cancel reports that it can, so all five commands
                // are re-queried here.
                onAdjustment = value;
                OnPropertyChanged(() => OnAdjustment);
                //表示に関するプロパティの建て替え
                UpdateAdjustmentStateEvent.Invoke(this, null);
                //コマンドのCanExecuteの更新
                CreateTableCommand.RaiseCanExecuteChanged();
                StartAdjustmentCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
                CancelAdjustmentCommand.RaiseCanExecuteChanged();
                ShowTorqueDetailDialogCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>接続方法</summary>
        public GantryStartDialogVm.ConnectTypes ConnectType
        {
            get { return connectType; }
            set 
            { 
                // Only the start command's CanExecute is refreshed here. Its predicate reads the
                // connection type held by gantryWindowVm.
                connectType = value;
                OnPropertyChanged(() => ConnectType);
                StartAdjustmentCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// 再調整
        /// </summary>
        public bool IsRepeatedCorrection { get; set; }

        /// <summary>
        /// アプリケーションのDispatcher
        /// </summary>
        private static Dispatcher Dispatcher
        {
            // Resolved from the running application on each access, so code running inside
            // Task.Run can push property changes and events back to the UI thread with Invoke.
            get { return Application.Current.Dispatcher; }
        }
        #endregion

        #region イベント

        /// <summary>ダイアログ表示イベント</summary>
        public event EventHandler<ShowMessageArgs> ShowSplashDialogEvent;
        /// <summary>ダイアログ非表示イベント</summary>
        public event EventHandler<EventArgs> CloseSplashDialogEvent;
        /// <summary>ガントリー補正表ダイアログのオーナー設定</summary>
        public event EventHandler<GantryTableDialog> SetGantryTableDialogOwnerEvent;
        /// <summary>AdjustmentDataGridのスクロール位置を設定イベント</summary>
        public event EventHandler<AdjustmentItem> SetAdjustmentDataGridScrollPositionEvent;
        /// <summary>エラーダイアログ表示イベント</summary>
        public event EventHandler<ShowMessageArgs> ShowMessageDialogEvent;

        /// <summary>調整結果更新イベント</summary>
        public event EventHandler<EventArgs> UpdateAdjustmentItemsEvent;
        /// <summary>状態ラベル表示イベント</summary>
        public event EventHandler<EventArgs> UpdateAdjustmentStateEvent;
        /// <summary>座標更新イベント</summary>
        public event EventHandler UpdatePositionEvent;
        /// <summary>トルク更新イベント</summary>
        public event EventHandler UpdateTorqueEvent;
        /// <summary>ガントリー調整エラーでクローズ</summary>
        public event EventHandler GantryErrorCloseEvent;
        /// <summary>AtHomeSetting更新イベント Y1軸用</summary>
        public event EventHandler UpdateAtHomeAxis1Event;
        /// <summary>AtHomeSetting更新イベント Y2軸用</summary>
        public event EventHandler UpdateAtHomeAxis2Event;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public AdjustmentPageVm(GantryWindowVm vm) : base()
        {
            //ガントリー調整画面ViewModel
            gantryWindowVm = vm;
            //コマンド作成
            CreateTableCommand = new DelegateCommand(CreateTableCommandExec, CanCreateTableCommandExec);
            // Each command pairs its action with a predicate. The predicates read OnAdjustment or
            // the table, so they are re-queried whenever either changes.
            StartAdjustmentCommand = new DelegateCommand(StartAdjustmentCommandExec, CanStartAdjustmentCommandExec);
            CancelAdjustmentCommand = new DelegateCommand(CancelAdjustmentCommandExec, CanCancelAdjustmentCommandExec);
            ExportCommand = new DelegateCommand(ExportCommandExec, CanExportCommandExec);
            ShowTorqueDetailDialogCommand = new DelegateCommand(ShowTorqueDetailDialogCommandExec, CanShowTorqueDetailDialogCommandExec);

            //各種データ初期化
            ProfileVelocity = GantryManager.Instance.Objects.ObjectsDic[0x608100];
            ProfileAcceleration = GantryManager.Instance.Objects.ObjectsDic[0x608300];
            TargetPosition = GantryManager.Instance.Objects.ObjectsDic[0x607A00];
            TorqueActualValue = GantryManager.Instance.Objects.ObjectsDic[0x607700];
        }
        #endregion

        #region メソッド


        /// <summary>
        /// 設定値更新イベントの呼び出し
        /// </summary>
        public override void ParameterChanged()
        {
            // Called after the table dialog closes with OK, so bindings re-read the settings that
            // were copied back from the dialog.
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// メッセージダイアログの取得
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="type">メッセージのタイプ</param>
        /// <returns>ダイアログの戻り値</returns>
        public MessageBoxResult ShowMessageDialog(string message, MessageDialog.MessageTypes type = MessageDialog.MessageTypes.Error)
        {
            // Result holds whatever a ShowMessageDialogEvent handler stores in the args. With no
            // subscriber it keeps the enum default, MessageBoxResult.None, which callers never
            // treat as Yes or No. In that case the gain-correction confirmation goes ahead and the
            // cancel prompt does nothing.
            ShowMessageArgs arg = new ShowMessageArgs() { Message = message, Type = type };
            ShowMessageDialogEvent?.Invoke(this, arg);
            return arg.Result;
        }

        /// <summary>
        /// 初期化中
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void ShowSplashDialog(string message)
        {
            // Paired with CloseSplashDialog. Export and WriteToAxis2 show it before their
            // background work and close it afterwards.
            ShowMessageArgs arg = new ShowMessageArgs() { Message = message };
            ShowSplashDialogEvent?.Invoke(this, arg);
        }

        /// <summary>
        /// 初期化中以外
        /// </summary>
        public void CloseSplashDialog()
        {
            CloseSplashDialogEvent?.Invoke(this, null);
        }

        /// <summary>
        /// 自動調整を開始する。
        /// </summary>
        public async Task AdjustmentStart()
        {
            // A start while a run is active is ignored. The abort flag is cleared first, so a stop
            // request left over from an earlier run does not end the new run at its first check.
            if (!OnAdjustment)
            {
                //中止要求をクリアする。
                abortReq = false;
                //自動調整を実行する。
                await AdjustmentExecute();
            }
        }

        /// <summary>
        /// 中止要求を発行する
        /// </summary>
        public void AdjustmentStop()
        {
            // Only sets the flag; nothing is sent to the drives here. The move waits, warm-up
            // moves, torque scan and row loop each poll it and return or break at their next
            // check.
            abortReq = true;
        }

        /// <summary>
        /// 補正表を作成する。
        /// </summary>
        public void CreateAdjustmentItems()
        {
            //補正表作成用のリストを用意
            ObservableCollection<AdjustmentItem> adjustmentItems = new ObservableCollection<AdjustmentItem>();
            //行数をインクリメントしならが補正表を生成する。
            int no = 1;
            //終了位置を補正間隔と行数から求める。
            GantryTableDialogEndPosition = GantryTableDialogStepValue * (GantryTableDialogCountValue - 1) + GantryTableDialogStartPosition;
            // The table runs from start in fixed steps and stops after Count rows or past the end
            // position. Example:
            // start 0, step 200, count 51 gives end 10000 and rows at 0, 200, ..., 10000.
            for (int position = GantryTableDialogStartPosition; true;)
            {
                // A row is added before the limit test, so at least one row is always produced.
                // With Count 0, End becomes Start minus Step, and the Start row is still created.
                // No runs from 1 in list order, which MinTorqueScan relies on when it reads the
                // previous row as AdjustmentItems[No - 2].
                adjustmentItems.Add(new AdjustmentItem()
                {
                    RunState = AdjustmentItem.RunStateTypes.NotAdjusted,
                    No = no++,
                    Position = position,
                    CorrectionValue = 0
                });
                position += GantryTableDialogStepValue;
                // Because End is derived from Count, both tests normally become true together.
                // Example: start 100, step 200, count 3 gives end 500 and rows 100, 300, 500;
                // after the third row the position is 700 and the count is 3. With Step 0 only the
                // count ends the loop.
                if (position > GantryTableDialogEndPosition || adjustmentItems.Count >= GantryTableDialogCountValue)
                {
                    break;
                }
            }
            //クラスの補正表を更新する。
            AdjustmentItems = adjustmentItems;
            //メインブラウザの表示されている補正表を更新する。
            OnPropertyChanged(() => AdjustmentItems);
            // Assigning a new collection discards every earlier search result. The event lets the
            // view rebind. Export stays unavailable until some row reaches a state other than
            // NotAdjusted or Cancel.
            UpdateAdjustmentItemsEvent.Invoke(this, null);
            //コマンドのCanExecuteの更新
            StartAdjustmentCommand.RaiseCanExecuteChanged();
            ExportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 状態を示すラベルの表示を更新する。
        /// </summary>
        /// <param name="state">状態を示す文字列</param>
        public void ShowAdjustmentState(string state)
        {
            //表示する文字を設定する。
            AdjustmentState = state;
            //プロパティを更新する。
            OnPropertyChanged(() => AdjustmentState);
        }

        /// <summary>
        /// 発見的探索
        /// </summary>
        public async Task<(bool isValid, int minTorqueIndex)> MinTorqueScan(AdjustmentItem adjustmentItem, bool isAdjustment)
        {
            //探索の回数
            //移動量の積算用変数を初期化
            int searchCounter = 0,
            delta = 0,
             //移動方向の格納用変数を初期化
             direction = 0;
            //トルクの格納用変数を初期化
            double torque1 = 0, torque2 = 0,
            // トルクの差の平均
            torqueAverage = double.MinValue;
            // 一つ前の移動方向の格納用変数を初期化
            int previousDirection = 0;

            //探索フェーズで取得したトルクの値
            List<double> torqueDiffHistory = new List<double>();
                
            // The first pass always warms up. Later passes warm up again only when the last
            // measured Y1−Y2 torque difference is within ±WarmUpSkipTorque. With the default 10, a
            // difference of −8 triggers it and 12 does not.
            bool mustWarmUp = true;

            //移動方向の確定まで移動を繰り返す。
            while (true)
            {
                // The label shows the 1-based pass number. It is set through Dispatcher because,
                // during an adjustment, the scan runs inside Task.Run.
                if (isAdjustment) Dispatcher.Invoke(() =>
                {
                    AdjustmentState = string.Format(Resources.AdjustmentSearch, searchCounter + 1);
                    OnPropertyChanged(() => AdjustmentState);
                });

                //DebugLog
                DebugLog.Print($"探索: {searchCounter + 1} 回目");

                //慣らし運転の回数
                int warmUpDone = 0;
                // Warm-up switches both axes to relative moves at the warm-up speed. It then moves
                // them together by −WarmUpDelta and back by +WarmUpDelta, WarmUpCount times, for
                // no net change of position. Any failed parameter write or move ends the scan as
                // invalid.
                if (mustWarmUp)
                {
                    DebugLog.Print("探索: 慣らし運転実施");
                    //移動速度の設定
                    if (!GantryManager.Instance.TestRun1.SetMoveParams((uint)WarmUpSpeed, (uint)WarmUpAccelarationTime, (uint)WarmUpAccelarationTime, PositioningOption.Relative))
                    {
                        DebugLog.Print("Y1軸：パラメータの設定に失敗しました。");
                        return (false, 0);
                    }
                    if (!GantryManager.Instance.TestRun2.SetMoveParams((uint)WarmUpSpeed, (uint)WarmUpAccelarationTime, (uint)WarmUpAccelarationTime, PositioningOption.Relative))
                    {
                        DebugLog.Print("Y2軸：パラメータの設定に失敗しました。");
                        return (false, 0);
                    }

                    // 慣らし運転を回数分繰り返し実行する。
                    for (int i = 0; i < WarmUpCount; i++)
                    {
                        // 現在地から-WarmUpDelta移動したのち、+WarmUpDelta移動する。
                        if (!await WarmUpMove(-WarmUpDelta) ||
                            !await WarmUpMove(WarmUpDelta))
                        {
                            return (false, 0);
                        }
                    }
                    // Stored on the sample so the grid and the export show which passes included a
                    // warm-up.
                    warmUpDone = 1;
                }

                //中止要求のデータを確認する。
                if (abortReq)
                {
                    //戻り値を返して終了
                    return (false, 0);
                }

                //200ms待機する。
                await Task.Delay(200);

                //トルクの読み取り(Y1、Y2)
                torque1 = GantryManager.Instance.Axis1.Torque ?? torque1;
                // A null reading keeps the previous value, which is 0 on the first pass, instead
                // of failing the scan.
                torque2 = GantryManager.Instance.Axis2.Torque ?? torque2;
                //トルク値の更新
                Dispatcher.Invoke(() =>
                {
                    // The handlers run on the UI thread, so the torque display refreshes on every
                    // pass.
                    UpdateTorqueEvent.Invoke(this, null);
                });

                //現在のポジションを取得(Y1、Y2)
                int position1 = GantryManager.Instance.TestRun1.Position ?? 0, position2 = GantryManager.Instance.TestRun2.Position ?? 0;
                //現在のY1トルクとY2トルクの差を取得
                double torqueDiff = torque1 - torque2;
                //現在のY1トルクとY2トルクの差をリストに追加する
                torqueDiffHistory.Add(torqueDiff);

                //探索3回目以降で
                if (searchCounter >= 2)
                {
                    //直近3回分のトルク差の平均を求める。
                    torqueAverage = Math.Round(torqueDiffHistory.Skip(torqueDiffHistory.Count - 3).Average(), 5);

                    //平均トルク差の値をDataGridに反映させる
                    adjustmentItem.SearchItems[searchCounter - 1].TorqueAverage = torqueAverage;
                }
                //トルク差が許容トルク以下の時に慣らし運転を実施する
                mustWarmUp = Math.Abs(torqueDiff) <= WarmUpSkipTorque;

                // From pass 2 on, torqueAverage is the mean of the last three differences rounded
                // to 5 decimals, and it is also written onto the previous sample, the middle of
                // that window. Direction: pass 0 uses the sign of the raw difference, with 0
                // counting as −1. Pass 1 keeps pass 0's direction because nothing reassigns it.
                // Later passes use the sign of the average, so a higher Y1 torque moves Y2
                // forward.
                if (searchCounter == 0)
                {
                    //1回目の移動方向を設定する。
                    direction = torqueDiff <= 0 ? -1 : 1;
                }
                else if (searchCounter >= 2)
                {
                    //2回目以降の移動方向を設定する。平均トルク差がプラスのとき、正方向に移動する。
                    direction = Math.Sign(torqueAverage);
                }

                //DebugLog
                DebugLog.Print($"探索: トルク測定 軸1:{torque1} トルク測定 軸2:{torque2} トルク差:{torqueDiff}　位置軸1:{position1} 位置軸2:{position2} 平均トルク差:{torqueAverage}");
                //今回のポジションとトルクと移動方向を更新する。
                adjustmentItem.SearchItems.Add(new SearchItem()
                {
                    PositionY1 = position1,
                    PositionY2 = position2,
                    TorqueY1 = torque1,
                    TorqueY2 = torque2,
                    Torque = torqueDiff,
                    Direction = direction,
                    WarmUpDone = warmUpDone
                });

                //補正値を決定する。
                if (torqueAverage.Equals(0) || (searchCounter >= 3 && direction != previousDirection))
                {
                    //1つ前の補正値を下回ってないか
                    //DebugLog
                    DebugLog.Print("探索終了");
                    // The scan stops when the rounded average is exactly 0, or from pass 3 on when
                    // the direction flips. torqueAverage starts at double.MinValue, so passes 0
                    // and 1 cannot stop. Example: differences 4, 3, 1 give 2.67 at pass 2
                    // (direction +1); a pass-3 difference of −5 gives −0.33 and direction −1, so
                    // the scan stops. For rows after the first, a chosen Y2 position below the Y2
                    // position chosen for the previous row fails the scan.
                    if (adjustmentItem.No > 1 && searchCounter > 0 &&
                        AdjustmentItems[adjustmentItem.No - 2].SearchItems[AdjustmentItems[adjustmentItem.No - 2].CorrectionIndex].PositionY2
                        > adjustmentItem.SearchItems[searchCounter - 1].PositionY2)
                    {
                        DebugLog.Print("1つ前の補正位置を下回りました。");
                        return (false, 0);
                    }
                    // Returns the sample before the current one, the middle of the last averaging
                    // window. In the example above that is index 2. It becomes the row's
                    // CorrectionIndex.
                    return (true, searchCounter - 1);
                }

                //移動速度の設定
                if (!GantryManager.Instance.TestRun2.SetMoveParams((uint)WarmUpSpeed, (uint)WarmUpAccelarationTime, (uint)WarmUpAccelarationTime, PositioningOption.Relative))
                {
                    DebugLog.Print("Y2軸：パラメータの設定に失敗しました。");
                    return (false, 0);
                }

                //移動方向に探索間隔分移動する。
                if (!GantryManager.Instance.TestRun2.Move(SearchStep * direction))
                {
                    return (false, 0);
                }

                //移動完了を確認する。
                if (!await CheckMoveDone(100))
                {
                    return (false, 0);
                }
                // During the search only Y2 moves, by SearchStep per pass in the chosen direction.
                // delta tracks its net offset from where the scan began. Once the absolute value
                // of delta exceeds GantryTableDialogStepValue the scan fails: with step 200 and
                // SearchStep 1, the 201st net step one way ends it.
                delta += SearchStep * direction;

                //探索による移動量積算値が、分割幅を超えたら :
                if (Math.Abs(delta) > GantryTableDialogStepValue)
                {
                    //DebugLog
                    DebugLog.Print("移動量が補正間隔を超過しました。");
                    return (false, 0);
                }

                // previousDirection is first compared at pass 3, so the value stored after pass 2
                // is the first one used.
                previousDirection = direction;
                searchCounter++;
            }
        }

        /// <summary>
        /// 中止要求をクリアする
        /// </summary>
        public void ClearAbortReq()
        {
            // Performs the same reset as AdjustmentStart. MinTorqueScan and CheckMoveDone return
            // false at once while the flag is set, so callers that use them directly clear it
            // first.
            abortReq = false;
        }

        /// <summary>
        /// ガントリーパラメータ高速補正表を作成する
        /// </summary>
        public void CreateGantryParametersOnAxis2()
        {
            // Maps the table into Axis2's own coordinates. Forward: the start is the table start
            // minus Axis2's home offset, and values keep row order. Reverse: the table is
            // mirrored, so the start is the negation of (table end minus offset), and values are
            // taken last row first and negated. Example: start 0, step 200, count 51, offset 0
            // gives a reverse start of −10000, with the negated row-51 correction first. Any other
            // polarity leaves ParamsAxis2 untouched.
            if (GantryManager.Instance.Axis2.Polarity == PolarityTypes.Forward)
            {
                GantryManager.Instance.ParamsAxis2.StartPosition = GantryTableDialogStartPosition - gantryWindowVm.HomeOffsetAxis2.Value;
                GantryManager.Instance.ParamsAxis2.Step = GantryTableDialogStepValue;
                GantryManager.Instance.ParamsAxis2.Count = GantryTableDialogCountValue;
                GantryManager.Instance.ParamsAxis2.Values.Clear();
                foreach (var item in AdjustmentItems)
                {
                    GantryManager.Instance.ParamsAxis2.Values.Add(item.CorrectionValue);
                }
            }
            else if (GantryManager.Instance.Axis2.Polarity == PolarityTypes.Reverse)
            {
                GantryManager.Instance.ParamsAxis2.StartPosition = -(GantryTableDialogEndPosition - gantryWindowVm.HomeOffsetAxis2.Value);
                GantryManager.Instance.ParamsAxis2.Step = GantryTableDialogStepValue;
                GantryManager.Instance.ParamsAxis2.Count = GantryTableDialogCountValue;
                GantryManager.Instance.ParamsAxis2.Values.Clear();
                foreach (var item in AdjustmentItems.Reverse())
                {
                    GantryManager.Instance.ParamsAxis2.Values.Add(-item.CorrectionValue);
                }
            }
        }
        #endregion

        #region public static 関数

        #region コマンド用関数
        /// <summary>
        /// ボタン用コマンド関数：ポジションテーブル作成
        /// </summary>
        private void CreateTableCommandExec()
        {
            // The dialog is filled from the current settings. Values come back only when it closes
            // with Ok; the table is then rebuilt, discarding all previous results, and the status
            // label is cleared.
            GantryTableDialog dialog = new GantryTableDialog();
            SetGantryTableDialogOwnerEvent?.Invoke(this, dialog);
            // If the dialog's DataContext is not a GantryTableDialogVm, the command returns
            // without showing the dialog.
            if (!(dialog.DataContext is GantryTableDialogVm vm)) return;
            vm.StartPosition = GantryTableDialogStartPosition;
            vm.EndPosition = GantryTableDialogEndPosition;
            vm.InputType = GantryTableDialogInputType;
            vm.StepValue = GantryTableDialogStepValue;
            vm.CountValue = GantryTableDialogCountValue;
            dialog.ShowDialog();
            if (vm.Ok)
            {
                GantryTableDialogStartPosition = vm.StartPosition;
                GantryTableDialogEndPosition = vm.EndPosition;
                GantryTableDialogInputType = vm.InputType;
                GantryTableDialogStepValue = vm.StepValue;
                GantryTableDialogCountValue = vm.CountValue;
                // CreateAdjustmentItems recomputes the end position from start, step and count,
                // replacing the end value returned by the dialog.
                CreateAdjustmentItems();
                ParameterChanged();
                ShowAdjustmentState(null);
            }
        }
        /// <summary>
        /// ボタン用コマンド関数：ポジションテーブル作成可能判定
        /// </summary>
        /// <returns>判定</returns>
        private bool CanCreateTableCommandExec()
        {
            return !OnAdjustment;
        }

        /// <summary>
        /// ボタン用コマンド関数：自動位置調整
        /// </summary>
        private async void StartAdjustmentCommandExec()
        {
            //自動位置調整ボタン
            await AdjustmentStart();
        }
        /// <summary>
        /// ボタン用コマンド関数：自動位置調整開始可能判定
        /// </summary>
        /// <returns>判定</returns>
        private bool CanStartAdjustmentCommandExec()
        {
            // Start needs no run in progress and an online connection type on the window view
            // model.
            return !OnAdjustment && gantryWindowVm.ConnectType == GantryStartDialogVm.ConnectTypes.Online;
        }

        /// <summary>
        /// ボタン用コマンド関数：自動位置調整キャンセル
        /// </summary>
        private void CancelAdjustmentCommandExec()
        {
            //自動位置調整キャンセルボタン
            if (ShowMessageDialog(Resources.MsgAdjustmentCancel, MessageDialog.MessageTypes.Question) == MessageBoxResult.Yes)
            {
                // Only an explicit Yes requests the stop. The worker keeps running while the
                // question is open.
                AdjustmentStop();
            }
        }
        /// <summary>
        /// ボタン用コマンド関数：自動位置調整キャンセル開始可能判定
        /// </summary>
        /// <returns>判定</returns>
        private bool CanCancelAdjustmentCommandExec()
        {
            return OnAdjustment;
        }

        /// <summary>
        /// Writes every search sample of every row as one line, with a header of resource titles.
        /// Fields are joined with the current culture's list separator, such as a comma or a
        /// semicolon. The default file name is the local time as yyyyMMddHHmmss. Cancelling the
        /// save dialog returns before the splash appears, and the writing itself runs on a worker
        /// thread.
        /// </summary>
        private async void ExportCommandExec()
        {
            //保存データ設定系を処理
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            //初期値のファイル名は年月日時分秒
            dialog.FileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            //保存ファイル形式を設定する
            dialog.Filter = Resources.DefaultCsv;
            //ファイル保存系を処理
            if (dialog.ShowDialog() != true) return;
            //初期化中
            ShowSplashDialog(Resources.MsgExportFile);
            //レポート出力処理を開始する
            await Task.Run(() => {
                //ファイルを開く。
                var separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                // Passing false for append replaces any existing file, which is written as UTF-8.
                using (StreamWriter sw = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
                {
                    //ヘッダ部を出力する。
                    sw.WriteLine(string.Join(separator, 
                        Resources.PositionY1,
                        Resources.PositionY2, 
                        Resources.TorqueY1, 
                        Resources.TorqueY2, 
                        Resources.Torque, 
                        Resources.Direction, 
                        Resources.TorqueAverage, 
                        Resources.WarmUpDone,
                        Resources.CorrectionValue, 
                        Resources.PolarityY1,
                        Resources.PolarityY2,
                        Resources.HomeOffsetY1,
                        Resources.HomeOffsetY2));
                    //データを出力する。
                    //行数分繰り返し出力する。
                    foreach (var result in AdjustmentItems)
                    {
                        //探索回数分繰り返し出力する。
                        foreach ((var searchItem, var i) in result.SearchItems.Select((x, i) => (x, i)))
                        {
                            // Torques are rounded to one decimal, and nulls become empty fields.
                            // The correction value is written only on the sample whose index
                            // equals the row's CorrectionIndex. Polarity is written as 0 for
                            // Forward and 1 for anything else, and both home offsets repeat on
                            // every line.
                            sw.WriteLine(string.Join(separator, 
                                searchItem.PositionY1,
                                searchItem.PositionY2, 
                                RoundOrNull(searchItem.TorqueY1, 1), 
                                RoundOrNull(searchItem.TorqueY2, 1), 
                                RoundOrNull(searchItem.Torque, 1), 
                                searchItem.Direction, 
                                searchItem.TorqueAverage, 
                                searchItem.WarmUpDone,
                                (i == result.CorrectionIndex ? $"{ result.CorrectionValue}" : string.Empty), 
                                GantryManager.Instance.Axis1.Polarity == PolarityTypes.Forward ? 0 : 1,
                                GantryManager.Instance.Axis2.Polarity == PolarityTypes.Forward ? 0 : 1,
                                GantryManager.Instance.Axis1.HomeOffset,
                                GantryManager.Instance.Axis2.HomeOffset
                                ));
                        }

                    }
                }
            });
            // The splash closes once the background write has finished.
            CloseSplashDialog();
        }
        private bool CanExportCommandExec()
        {
            // Export needs a non-empty table, at least one row in a state other than NotAdjusted
            // or Cancel, and no run in progress.
            if (AdjustmentItems.Count == 0) return false;
            if (AdjustmentItems.FirstOrDefault(x => x.RunState != AdjustmentItem.RunStateTypes.NotAdjusted && x.RunState != AdjustmentItem.RunStateTypes.Cancel) == null) return false;
            return !OnAdjustment;
        }

        private void ShowTorqueDetailDialogCommandExec()
        {
            // The selected row is passed to the torque detail dialog and may be null when nothing
            // is selected. If the dialog's DataContext is of another type, the dialog is not
            // shown.
            TorqueDetailDialog dialog = new TorqueDetailDialog();
            if (!(dialog.DataContext is TorqueDetailDialogVm vm)) return;
            vm.AdjustmentItem = SelectedAdjustmentItem;
            dialog.ShowDialog();
        }
        private bool CanShowTorqueDetailDialogCommandExec()
        {
            return !OnAdjustment;
        }
        #endregion
        #region private 関数
        /// <summary>
        /// 自動調整処理内容
        /// </summary>
        private async Task AdjustmentExecute()
        {
            // Runs one adjustment in three stages. First come pre-checks and drive setup, which
            // can return before OnAdjustment is set. Then the per-row motion loop runs inside
            // Task.Run. Last, a wrap-up returns Y1 to the first row, sets the final row status and
            // offers to write the result. Leaving the loop with break, or the lambda with return,
            // reaches the same wrap-up. The two flags are captured by the lambda and read
            // afterwards to choose the status.
            bool isError = false;
            bool isMinTorqueScanError = false;

            //オフラインの場合の処理
            if (GantryManager.Instance.Axis1.IsConnected &&
                GantryManager.Instance.Axis2.IsConnected)
            {
                //すべての軸がランモードではない場合は処理を中止する。
                if (!GantryManager.Instance.Axis1.IsRunMode ||
                    !GantryManager.Instance.Axis2.IsRunMode)
                {
                    // If both axes are connected but either is not in run mode,
                    // GantryErrorCloseEvent is raised and the run stops. When an axis is
                    // disconnected this check is skipped, and GetAdjustmentPreventingCauses
                    // reports it later.
                    GantryErrorCloseEvent.Invoke(this, null);
                    return;
                }
            }

            // If either bit of mask 0x30 in this Axis1 parameter is set, the user is asked first,
            // and a No ends the run. WriteGantryAdjustmentDisable and
            // WriteGantryParametersToEEPROM are then called, and a failure shows an Axis1
            // communication error. UpdateAtHomeAxis1Event is raised after the write whether it
            // succeeds or fails. If the read fails, the whole block is skipped.
            if (GantryManager.Instance.Axis1.GetParameter(0x005, 0x06a, out int ampConfig1))
            {
                //3.0.19Aよりゲイン補正値有効化パラメータが追加されたため対応を行う
                if ((ampConfig1 & 0x30) != 0)
                {
                    if (ShowMessageDialog(Resources.MsgConfirmDisableCorrectionValue, MessageDialog.MessageTypes.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    //ゲイン補正値を無効化する。
                    if (!GantryManager.Instance.Axis1.WriteGantryAdjustmentDisable() || !GantryManager.Instance.Axis1.WriteGantryParametersToEEPROM())
                    {
                        ShowMessageDialog(string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis1));
                        UpdateAtHomeAxis1Event.Invoke(this, null);
                        return;
                    }
                    else UpdateAtHomeAxis1Event.Invoke(this, null);
                }
            }

            //自動位置調整が可能かを確認する。
            string[] causes = this.GetAdjustmentPreventingCauses().ToArray();
            // ToArray has already run the iterator to its end, so for a repeated correction param
            // has been read from Axis2; the loop below uses it. Every cause is listed, one bullet
            // per line.
            if (causes.Any())
            {
                //自動位置調整が不可能であるため、処理終了
                ShowMessageDialog(Resources.MsgErrorCantStartAdjustment + "\n" + string.Join("\n", causes.Select(x => "・" + x)));
                return;
            }

            //補正値を有効にする。
            if (IsRepeatedCorrection)
            {
                // The same Axis2 parameter is written with 0x0030 for a repeated correction and
                // with 0x0000 otherwise. A failed write stops the run before OnAdjustment is set.
                int gantryAmpConfig = 0x0030;
                if (!GantryManager.Instance.Axis2.SetParameter(0x005, 0x06a, gantryAmpConfig))
                {
                    ShowMessageDialog(string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis2));
                    return;
                }
            }
            else
            {
                int gantryAmpConfig = 0x0000;
                if (!GantryManager.Instance.Axis2.SetParameter(0x005, 0x06a, gantryAmpConfig))
                {
                    ShowMessageDialog(string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis2));
                    return;
                }
            }


            //オブジェクトデータ間で異なる点を確認する(取り込む前に)。
            (DifferenceInObjectsAndParametersResult result, List<string> differenceInObjectsAndParameters) = await Operation.TakeDifferenceInObjectsAndParametersAsync(new IComm[] { GantryManager.Instance.Axis1, GantryManager.Instance.Axis2}, gantryWindowVm.View);
            //オブジェクトデータ間で異なる点を確認する。
            switch (result)
            {
                // Interruption returns without any message.
                case DifferenceInObjectsAndParametersResult.Interruption:
                    //処理を中断する。
                    return;
                // On failure the message names the first disconnected axis, checking Axis1 first,
                // or falls back to a generic failure message.
                case DifferenceInObjectsAndParametersResult.Failure:
                    //エラー処理
                    if(!GantryManager.Instance.Axis1.IsConnected)
                    {
                        // Axis1の通信が失敗した
                        ShowMessageDialog(string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis1));
                    }
                    else if (!GantryManager.Instance.Axis2.IsConnected)
                    {
                        // Axis2の通信が失敗した
                        ShowMessageDialog(string.Format(Resources.MsgErrorCommAmpTryAgain, Resources.Axis2));
                    }
                    else
                    {
                        ShowMessageDialog(Resources.MsgErrorFailedAdjustment);
                    }
                    return;
                default:
                    break;
            }
            //すべて行の初期化
            ShowAdjustmentState(null);
            //調整中フラグ
            OnAdjustment = true;
            // Setting OnAdjustment makes cancel the only command of this page that can run during
            // the loop. The causes check ensures the table has at least one row, so index 0
            // exists.
            isError = false;
            isMinTorqueScanError = false;
            //選択行を設定する。
            SelectedAdjustmentItem = AdjustmentItems[0];

            // From here the loop runs on a worker thread, and anything touching bound properties
            // or the grid goes through Dispatcher.Invoke. Inside the lambda, return ends the loop
            // just as break does.
            await Task.Run(async () =>
            {
                //処理開始
                DebugLog.Print("処理開始");
            
                //調整結果をリセットする
                foreach (AdjustmentItem item in AdjustmentItems)
                {
                    // The old samples must be cleared because MinTorqueScan appends to SearchItems
                    // and reads them by index. Its previous-row check also reads the earlier row's
                    // newly set CorrectionIndex and samples.
                    item.SearchItems.Clear();
                    item.RunState = AdjustmentItem.RunStateTypes.NotAdjusted;
                    item.SearchCount = 0;
                }
                //磁極位置推定が成功した後の再探索でオーバーカレントが検出されないように、2回以上移動を行う
                //磁極位置推定用予備運転
                if (!(await GantryManager.Instance.TestRun1.MagneticPolePosEstPreOperation()))
                {
                    DebugLog.Print("Y1軸：磁極位置推定用予備動作に失敗しました。");
                    isError = true;
                    return;
                }
                if (!(await GantryManager.Instance.TestRun2.MagneticPolePosEstPreOperation()))
                {
                    DebugLog.Print("Y2軸：磁極位置推定用予備動作に失敗しました。");
                    isError = true;
                    return;
                }
                //調査回数分繰り返し実行する。
                for (int i = 0; i < AdjustmentItems.Count; i++)
                {
                    //処理中行を以下に更新する。
                    //処理で使う変数を初期化する。
                    Dispatcher.Invoke(() =>
                    {
                        // Each row is selected, marked Adjusting and scrolled into view before the
                        // abort check. A row reached after a stop request therefore becomes the
                        // selected row and is later marked Cancel.
                        AdjustmentState = Resources.AdjustmentMove;
                        OnPropertyChanged(() => AdjustmentState);
                        SelectedAdjustmentItem = AdjustmentItems[i];
                        SelectedAdjustmentItem.RunState = AdjustmentItem.RunStateTypes.Adjusting;
                        SetAdjustmentDataGridScrollPositionEvent?.Invoke(this, SelectedAdjustmentItem);
                    });

                    //中止要求のデータを確認する。
                    if (abortReq)
                    {
                        break;
                    }

                    //DebugLog
                    DebugLog.Print($"{i} 回目");

                    // Y1 is switched on only when it is off, and is followed by a 100 ms pause.
                    if (!GantryManager.Instance.Axis1.IsServoOn)
                    {
                        DebugLog.Print("Y1軸：サーボオン");
                        if (!GantryManager.Instance.TestRun1.ServoOn()) { DebugLog.Print("Y1軸：サーボオンに失敗しました。"); isError = true; break; }
                        await Task.Delay(100);
                    }

                    //以下の条件で絶対位置決め移動を行う。
                    DebugLog.Print($"Y1軸：Move　現在位置：{GantryManager.Instance.TestRun1.Position} [指令単位], トルク：{GantryManager.Instance.Axis1.Torque} [%]");
                    //移動速度の設定
                    if (!GantryManager.Instance.TestRun1.SetMoveParams((uint)Speed, (uint)AccelarationTime, (uint)AccelarationTime, PositioningOption.Absolute))
                    {
                        DebugLog.Print("Y1軸：パラメータの設定に失敗しました。");
                        isError = true;
                        break;
                    }

                    //行の位置に移動する。
                    if (!GantryManager.Instance.TestRun1.Move(AdjustmentItems[i].Position))
                    {
                        DebugLog.Print("Y1軸：絶対位置決めに失敗しました。");
                        isError = true;
                        break;
                    }
                    //移動完了を確認する。
                    if (!await CheckMoveDone(100))
                    {
                        // A failed wait counts as an error only when no stop was requested, so a
                        // user stop ends as Cancel rather than as a failed adjustment.
                        if (!abortReq)
                        {
                            isError = true;
                        }
                        break;
                    }
                    // From here Y1 stays at the row's absolute position. The scan moves only Y2,
                    // apart from warm-up moves of both axes.
                    DebugLog.Print($"Y1軸：MoveDone　現在位置：{GantryManager.Instance.TestRun1.Position} [指令単位], トルク：{GantryManager.Instance.Axis1.Torque} [%]");

                    //サーボオンになるまで待機する
                    for (int waitCount = 0; waitCount < 10; waitCount++)
                    {
                        // A 1 s settle time in 100 ms slices, so a stop request is noticed
                        // quickly. A stop here ends the worker with isError set, but the wrap-up
                        // checks abortReq first and reports Cancel.
                        await Task.Delay(100);
                        if (abortReq)
                        {
                            isError = true;
                            return;
                        }
                    }
                    // Y2 is switched off at the end of every row, so this normally runs on every
                    // row after the first. It then gets its own 1 s settle time.
                    if (!GantryManager.Instance.Axis2.IsServoOn)
                    {
                        DebugLog.Print("Y2軸：サーボオン");
                        if (!GantryManager.Instance.TestRun2.ServoOn()) { DebugLog.Print("Y2軸：サーボオンに失敗しました。"); isError = true; break; }
                        for (int waitCount = 0; waitCount < 10; waitCount++)
                        {
                            await Task.Delay(100);
                            if (abortReq)
                            {
                                isError = true;
                                return;
                            }
                        }
                    }

                    //DebugLog
                    //移動後のトルクのログを取る
                    DebugLog.Print($"開始位置: " +
                        $"トルク測定 軸1:{GantryManager.Instance.Axis1.Torque} " +
                        $"トルク測定 軸2:{GantryManager.Instance.Axis2.Torque} " +
                        $"トルク差:{GantryManager.Instance.Axis1.Torque - GantryManager.Instance.Axis2.Torque}　" +
                        $"位置軸1 : {GantryManager.Instance.TestRun1.Position} " +
                        $"位置軸2 : {GantryManager.Instance.TestRun2.Position}");

                    //現在の行から最小トルクを探索する
                    (bool valid, int minTorqueIndex) =  await MinTorqueScan(AdjustmentItems[i], true);
                    // A scan failure with no stop pending marks the row AdjustedNG in the wrap-up.
                    // With a stop pending, the row ends as Cancel.
                    if (!(valid))
                    {
                        //DebugLog
                        DebugLog.Print("最小トルク探索に失敗しました。");
                        if (!abortReq)
                        {
                            isError = true;
                            isMinTorqueScanError = true;
                        }
                        break;
                    }
                    //最小トルクを探索した行ステータスを正常に変更する。
                    Dispatcher.Invoke(() =>
                    {
                        // Only the success state is set inside the loop; failure states are set in
                        // the wrap-up.
                        SelectedAdjustmentItem.RunState = AdjustmentItem.RunStateTypes.AdjustedOK;
                    });
                    //DebugLog
                    DebugLog.Print("最小トルク探索に成功しました。");
                    DebugLog.Print($"{i * GantryTableDialogStepValue}," +
                        $"{GantryManager.Instance.TestRun2.Position}," +
                        $"{GantryManager.Instance.TestRun2.Position - (i * GantryTableDialogStepValue)}" +
                        $",4D58h-{i + 1:X2}h"
                        );

                    // The correction is Y2 minus Y1 at the chosen sample: Y1 10000 and Y2 10052
                    // give 52. For a repeated correction, the value already in Axis2's table is
                    // added, so a stored −3 makes it 49. For Forward that value comes from the
                    // same index; for Reverse it is the negated mirrored entry at index Count−1−i,
                    // matching how CreateGantryParametersOnAxis2 writes it.
                    List<SearchItem> searchItems = AdjustmentItems[i].SearchItems;
                    //算出された補正値をリストに登録する。
                    if (IsRepeatedCorrection)
                    {
                        if (GantryManager.Instance.Axis2.Polarity == PolarityTypes.Forward)
                        {
                            AdjustmentItems[i].CorrectionValue = searchItems[minTorqueIndex].PositionY2 - searchItems[minTorqueIndex].PositionY1 + param.Values[i];
                        }
                        else
                        {
                            AdjustmentItems[i].CorrectionValue = searchItems[minTorqueIndex].PositionY2 - searchItems[minTorqueIndex].PositionY1 + (-param.Values[param.Count - 1 - i]);
                        }
                    }
                    else
                    {
                        AdjustmentItems[i].CorrectionValue = searchItems[minTorqueIndex].PositionY2 - searchItems[minTorqueIndex].PositionY1;
                    }

                    // CorrectionIndex is read by the next row's scan and by export. MaxTorque and
                    // MinTorque are taken over the absolute differences of all samples, so
                    // differences 4 and −5 give 5 and 4.
                    AdjustmentItems[i].CorrectionIndex = minTorqueIndex;
                    AdjustmentItems[i].MaxTorque = searchItems.Max(x => Math.Abs(x.Torque));
                    AdjustmentItems[i].MinTorque = searchItems.Min(x => Math.Abs(x.Torque));
                    AdjustmentItems[i].SearchCount = searchItems.Count;
                    
                        
                    //サーボオフに変更がないか
                    if (!GantryManager.Instance.TestRun2.ServoOff()) { DebugLog.Print("Y2軸：サーボオフに失敗しました。"); isError = true; break; }
                    // After Y2 is switched off, each row waits 1 s before the next Y1 move. A stop
                    // during this wait ends the worker in the same way as the earlier waits.
                    for (int waitCount = 0; waitCount < 10; waitCount++)
                    {
                        await Task.Delay(100);
                        if (abortReq)
                        {
                            isError = true;
                            return;
                        }
                    }

                }
            });

                
            // The wrap-up runs however the loop ended. Y2 is switched off if still on. Y1 returns
            // to the first row with a relative move of (row 0 position − current position), so
            // going from 10000 back to 0 is −10000. Failures here are only logged.
            if (GantryManager.Instance.Axis2.IsServoOn && !GantryManager.Instance.TestRun2.ServoOff()) { DebugLog.Print("Y2軸：サーボオフに失敗しました。"); }

            //移動速度の設定
            if (!GantryManager.Instance.TestRun1.SetMoveParams((uint)Speed, (uint)AccelarationTime, (uint)AccelarationTime, PositioningOption.Relative))
            {
                DebugLog.Print("Y1軸：パラメータの設定に失敗しました。");
            }
            //開始位置に移動する。
            if (!GantryManager.Instance.TestRun1.Move(AdjustmentItems[0].Position - (GantryManager.Instance.TestRun1.Position ?? 0)))
            {
                DebugLog.Print("Y1軸：開始位置への移動に失敗しました。");
            }
            // The wait result is ignored. While abortReq is still set, CheckMoveDone returns at
            // once without waiting.
            await CheckMoveDone(100);
            DebugLog.Print($"Y1軸: 開始位置への移動完了 現在位置:{GantryManager.Instance.TestRun1.Position}");
            //サーボオフ
            if (GantryManager.Instance.Axis1.IsServoOn && !GantryManager.Instance.TestRun1.ServoOff()) { DebugLog.Print("Y1軸：サーボオフに失敗しました。"); }
            // Closes the first MessageDialog still owned by the window view, if one is open,
            // before the result dialogs are shown.
            ConetUI.MessageDialog mdDialog = gantryWindowVm.View.OwnedWindows.OfType<ConetUI.MessageDialog>().FirstOrDefault();
            mdDialog?.Close();

            //自動調整ステータスの判定
            if (this.abortReq)
            {
                // A stop takes priority over isError. The row being processed when the loop ended
                // is marked Cancel, earlier rows keep AdjustedOK, and later rows stay NotAdjusted.
                SelectedAdjustmentItem.RunState = AdjustmentItem.RunStateTypes.Cancel;
                ShowAdjustmentState(Resources.MsgErrorFailedAdjustment);
            }
            else
            {
                if (isError)
                {
                    // isMinTorqueScanError separates a failed search (AdjustedNG) from a failed
                    // move, servo or parameter step (Cancel).
                    if (isMinTorqueScanError)
                    {
                        //補正値登録に失敗したので、未実施行ステータスを設定する。
                        SelectedAdjustmentItem.RunState = AdjustmentItem.RunStateTypes.AdjustedNG;
                    }
                    else
                    {
                        //自動調整が失敗したので、キャンセルステータスを設定する。
                        SelectedAdjustmentItem.RunState = AdjustmentItem.RunStateTypes.Cancel;
                    }
                    ShowAdjustmentState(Resources.MsgErrorFailedAdjustment);
                    //エラーダイアログの表示
                    ShowMessageDialog(Resources.MsgErrorFailedAdjustment);
                }
                else
                {
                    //補正完了
                    AdjustmentState = Resources.AdjustmentCompletion;
                    // Only a complete run offers to write the table. Declining marks the amplifier
                    // RAM state as NotSync.
                    OnPropertyChanged(() => AdjustmentState);

                    //処理終了
                    DebugLog.Print("処理終了");

                    //終了確認
                    if (ShowMessageDialog(Resources.MsgConfirmWriteAdjustmentResult, MessageDialog.MessageTypes.Question) == MessageBoxResult.Yes)
                    {
                        //調整結果の取り込み
                        //Axis2にゲインテーブルを書込み
                        if (!(await this.WriteToAxis2()))
                        {
                            // A failed write shows an Axis2 error; WriteToAxis2 has already set
                            // the sync state.
                            ShowMessageDialog(string.Format(Resources.MsgErrorFailedWriteAmp, Resources.Axis2));
                        }
                    }
                    else
                    {
                        GantryManager.Instance.AmpRAMSync = GantryManager.SyncState.NotSync;
                    }
                }
            }
            //調整中フラグ
            OnAdjustment = false;

            //ガントリー調整ウィンドウのボタンの可否を更新する
            gantryWindowVm.UpdateButtonEnabled();
        }
        /// <summary>
        /// 慣らし運転
        /// </summary>
        /// <param name="delta"></param>
        private async Task<bool> WarmUpMove(int delta)
        {
            // Splits a relative move into chunks of at most MaxDelta, moving Y1 and Y2 by the same
            // amount each time and polling every 10 ms. Delta 250 with MaxDelta 100 moves 100,
            // 100, 50, and −250 moves −100, −100, −50. Delta 0 returns true without moving. The
            // causes check rejects a WarmUpDelta above MaxDelta, so a warm-up move is one chunk.
            // The caller must already have set relative moves.
            while (delta != 0)
            {
                //中止要求のデータを確認する。
                if (abortReq)
                {
                    //戻り値を返して終了
                    return false;
                }
                //WarmUpDeltaを初期値とする。
                int localDelta;
                if (delta > 0)
                {
                    if (delta > MaxDelta)
                    {
                        localDelta = MaxDelta;
                        delta -= MaxDelta;
                    }
                    else
                    {
                        localDelta = delta;
                        delta = 0;
                    }
                }
                else
                {
                    if (delta < -MaxDelta)
                    {
                        localDelta = -MaxDelta;
                        delta += MaxDelta;
                    }
                    else
                    {
                        localDelta = delta;
                        delta = 0;
                    }
                }

                //移動量だけ移動する Y1
                if (!GantryManager.Instance.TestRun1.Move(localDelta))
                {
                    //戻り値を返して終了
                    return false;
                }
                //移動量だけ移動する Y2
                if (!GantryManager.Instance.TestRun2.Move(localDelta))
                {
                    //戻り値を返して終了
                    return false;
                }
                //移動完了を確認する。
                if(!await CheckMoveDone(10))
                {
                    //戻り値を返して終了
                    return false;
                }
            }
            return true;
            
        }

        /// <summary>
        /// 移動完了を待機する処理
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckMoveDone(int delay)
        {
            //移動完了を確認する。
            while (true)
            {
                //中止要求のデータを確認する。
                if (abortReq)
                {
                    //戻り値を返して終了
                    return false;
                }
                //軸の状態を確認する。
                if (!GantryManager.Instance.Axis1.IsConnected ||
                    !GantryManager.Instance.Axis2.IsConnected)
                {
                    //戻り値を返して終了
                    return false;
                }
                //UIの更新
                Dispatcher.Invoke(() =>
                {
                    // Each poll checks the stop flag and both connections first, then refreshes
                    // the position display on the UI thread, then checks MoveDone on both axes.
                    // delay is the poll interval in ms: 100 for row moves and scan steps, 10 for
                    // warm-up.
                    UpdatePositionEvent.Invoke(this, null);
                });
                //移動が完了しているかを確認する。
                if (GantryManager.Instance.TestRun1.MoveDone() &&
                    GantryManager.Instance.TestRun2.MoveDone())
                {
                    break;
                }
                //軸の状態が移動状態ではない場合は
                if ((GantryManager.Instance.Axis1.PDSState & 0x08) == 0x08)
                {
                    //戻り値を返して終了
                    return false;
                }
                // Bit 0x08 of either axis's PDSState ends the wait with false. It is tested only
                // after MoveDone, so a move that has finished is still accepted.
                if ((GantryManager.Instance.Axis2.PDSState & 0x08) == 0x08)
                {
                    //戻り値を返して終了
                    return false;
                }
                //指定時間待機する。
                await Task.Delay(delay);
            }

            // Reached only when both axes report MoveDone on the same poll.
            return true;
        }
        
        /// <summary>
        /// 自動調整に失敗しているか
        /// </summary>
        /// <returns>理由を示す文字列</returns>
        private IEnumerable<string> GetAdjustmentPreventingCauses()
        {
            // Lazy iterator in which every failing condition yields its own message, so several
            // causes can be reported together. For a repeated correction with a non-empty table,
            // it also reads Axis2's stored table into param. It must therefore be fully enumerated
            // before the adjustment loop uses param.
            IComm axis1 = GantryManager.Instance.Axis1;
            IComm axis2 = GantryManager.Instance.Axis2;
            //オフラインで開始された場合は、以下のエラーを返して補正を実行不可能にする。
            if (!axis1.IsConnected || !axis2.IsConnected)
            {
                yield return Resources.MsgErrorOffline;
            }
            //アラームがかかっている場合は、以下のエラーを返して補正を実行不可能にする。
            if (axis1.AlarmState == AlarmStateTypes.Alarm || axis2.AlarmState == AlarmStateTypes.Alarm
                || axis1.Polarity == PolarityTypes.Reserved || axis2.Polarity == PolarityTypes.Reserved)
            {
                // Reserved polarity on either axis is reported under the same message as an alarm.
                yield return Resources.MsgErrorOccured;
            }
            //ホーム完了していない場合は、以下のエラーを返して補正を実行不可能にする。
            if (!axis1.IsAtHome || !axis2.IsAtHome)
            {
                yield return Resources.MsgErrorHomingIncompleted;
            }
            //テーブルが作成されていない場合は、以下のエラーを返して補正を実行不可能にする。
            if (!AdjustmentItems.Any())
            {
                yield return Resources.MsgErrorTableNotCreated;
            }
            else
            if (IsRepeatedCorrection)
            {
                //高速補正値を読込み
                GantryManager.Instance.Axis2.ReadGantryParameters(out param);
                //作成された高速補正値設定条件が補正表の編集で作成された補正表と異なる場合は、以下のエラーを返して補正を実行不可能にする。
                int readStartPosition = 0;
                // Converts the stored start back into table coordinates. Reverse mirrors the write
                // side: stored start −10000, step 200, count 51 gives −(−10000 + 200·50) = 0,
                // which matches a table start of 0. Forward compares the stored start directly.
                // Start, count and step must all match the current table.
                if (GantryManager.Instance.Axis2.Polarity != PolarityTypes.Reverse)
                {
                    readStartPosition = param.StartPosition;
                }
                else
                {
                    readStartPosition = -(param.StartPosition + (param.Step * (param.Count - 1)));
                }
                if (readStartPosition != GantryTableDialogStartPosition
                    || param.Count != GantryTableDialogCountValue
                    || param.Step != GantryTableDialogStepValue)
                {
                    yield return Resources.MsgErrorRepeatedCorrection;
                }
            }

            // 最大移動量
            if (this.SearchStep > this.MaxDelta)
            {
                // SearchStep and WarmUpDelta are each checked against MaxDelta, and each one
                // produces its own message.
                yield return Resources.MsgErrorSearchStep;
            }

            // アドバンス設定
            if (this.WarmUpDelta > this.MaxDelta)
            {
                yield return Resources.MsgErrorWarmUpDelta;
            }

            yield break;
        }

        /// <summary>
        /// Axis2に補正表を書き込む
        /// </summary>
        /// <returns></returns>
        private async Task<bool> WriteToAxis2()
        {
            //書込み中にする。
            ShowSplashDialog(Resources.MsgWriteAmp);

            try
            {
                // Builds ParamsAxis2 and writes it on a worker thread, RAM first and EEPROM only
                // if the RAM write succeeded. The sync state records how far it got: both stored,
                // RAM only, or NotSync when RAM failed. UpdateAtHomeAxis2Event fires on the UI
                // thread after any RAM success, whatever the EEPROM result. Returns true only when
                // both writes succeed.
                return await Task.Run(() =>
                {
                    //ガントリー用データを作成する。Axis2
                    CreateGantryParametersOnAxis2();
                    //Axis2にガントリーパラメータをRAMに登録する。
                    if (GantryManager.Instance.Axis2.WriteGantryParametersToRAM(GantryManager.Instance.ParamsAxis2))
                    {
                        //Axis2にガントリーパラメータをEEPROM登録する。
                        if (GantryManager.Instance.Axis2.WriteGantryParametersToEEPROM())
                        {
                            //AMP-RAMの同期状態をセットする
                            GantryManager.Instance.AmpRAMSync = GantryManager.SyncState.SyncRAM_SyncEEP;

                            Dispatcher.Invoke(() =>
                            {
                                //AtHomeSetting更新イベント発火
                                UpdateAtHomeAxis2Event.Invoke(this, null);
                            });
                            return true;
                        }
                        else
                        {
                            //AMP-RAMの同期状態をセットする
                            GantryManager.Instance.AmpRAMSync = GantryManager.SyncState.SyncRAM;

                            Dispatcher.Invoke(() =>
                            {
                                //AtHomeSetting更新イベント発火
                                UpdateAtHomeAxis2Event.Invoke(this, null);
                            });
                            return false;
                        }
                    }
                    else
                    {
                        //AMP-RAMの同期状態をUnknownにする
                        GantryManager.Instance.AmpRAMSync = GantryManager.SyncState.NotSync;
                    }
                    return false;
                });
            }
            finally
            {
                // Closes the splash whether the worker returns or throws.
                CloseSplashDialog();
            }
        }

        /// <summary>
        /// Round関数
        /// </summary>
        /// <param name="value"></param>
        /// <param name="digit"></param>
        /// <returns></returns>
        internal static double? RoundOrNull(double? value, int digit)
        {
            // A null passes through, so export leaves the field empty. Otherwise Math.Round uses
            // its default round-half-to-even rule, so 12.34 becomes 12.3 and 12.25 becomes 12.2.
            if(value == null)
            {
                return value;
            }
            else
            {
               return Math.Round((double)value, digit); 
            }
        }
        #endregion

        #endregion
    }
}
