/*
 * Manages the two-axis gantry session and its data as a single shared instance: the private
 * constructor leaves the static Instance as the only object, and every caller reads and writes the
 * same axis links, held parameters and delegates. Start drives the session: it builds the test-run
 * objects and suspends the host device's communication through the delegates. It then opens the
 * start dialog and, if confirmed, connects both axes and shows the gantry window before resuming
 * communication. The other methods are called during that session. They move gantry parameters
 * between the held ParamsAxis1/ParamsAxis2 and each amplifier's RAM or EEPROM, save and load Gnt
 * files as JSON, and parse and check laser-interferometer correction files.
 */
using ConetCommon.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Gantry.View;
using Gantry.ViewModel;
using Gantry.ViewModel.UserControls;
using ConetUI.Windows;
using Gantry.View.Dialogs;
using Gantry.ViewModel.Dialogs;
using Minas6Tools;
using Minas6Tools.Common;
using Minas6Tools.Drivers;

namespace Gantry.Model
{
    /// <summary>
    /// ガントリ機能で動作する処理の制御を行い、Viewファイルとのやり取りを行う処理。
    /// </summary>
    public class GantryManager
    {
        #region メンバ変数
        /// <summary>
        /// 軸1に対する制御を行う Minas6Tools の IComm
        /// </summary>
        public IComm Axis1 { get; private set; } = new A6Comm();
        /// <summary>
        /// 軸2に対する制御を行う Minas6Tools の IComm
        /// </summary>
        public IComm Axis2 { get; private set; } = new A6Comm();

        /// <summary>
        /// 取得したアンプの接続情報を格納するリスト
        /// </summary>
        public List<Device> Devices { get; } = new List<Device>();
        /// <summary>
        /// 軸1のガントリパラメータを格納したクラス
        /// </summary>
        public GantryParameters ParamsAxis1 { get; set; } = new GantryParameters();
        /// <summary>
        /// 軸2のガントリパラメータを格納したクラス
        /// </summary>
        public GantryParameters ParamsAxis2 { get; set; } = new GantryParameters();

        /// <summary>
        /// ガントリ補正に向けたアンプの調整設定を保持するリスト
        /// </summary>
        public List<ParametersConfig> ParametersConfigs { get; set; } = new List<ParametersConfig>();

        /// <summary>
        /// ガントリ補正の各処理に使用するクラス
        /// </summary>
        public List<ObjectsConfig> ObjectsConfigs { get; set; } = new List<ObjectsConfig>();

        /// <summary>
        /// 調整、変換、探索、原点復帰の機能のアプリケーション動作を行うのもに
        /// </summary>
        public Objects Objects { get; private set; } = new Objects();
        #endregion

        #region 属性

        /// <summary>
        /// アンプのRAM上とEEPROM上の値を比較した時の状態
        /// </summary>
        internal SyncState AmpRAMSync { get; set; } = SyncState.NotSync;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private GantryManager()
        {
        }

        #endregion

        #region メソッド
        /// <summary>
        /// 試運転軸1制御
        /// </summary>
        public ITestRun TestRun1 { get; private set; }
        /// <summary>
        /// 試運転軸2制御
        /// </summary>
        public ITestRun TestRun2 { get; private set; }

        /// <summary>
        /// PANATERM6通信停止 デリゲート接続
        /// </summary>
        public Func<Device, bool> PANATERM6SuspendDevice { get; set; }
        /// <summary>
        /// PANATERM6通信再開 デリゲート接続
        /// </summary>
        public Func<Device, bool> PANATERM6ResumeDevice { get; set; }
        /// <summary>
        /// PANATERMガントリパラメータ読み取り デリゲート接続
        /// </summary>
        public Func<string, int> PANATERMReadGantryInformation { get; set; }

        /// <summary>
        /// メインアプリケーションの通信を一時停止し、ガントリ機能アプリケーションの処理を開始する。
        /// </summary>
        /// <param name="device"></param>
        public bool Start(Device device)
        {
            // Objects
            Objects.ObjectsToDic();

            // 試運転
            TestRun1 = new TestRunA6CiA(Axis1);
            // Test-run objects are rebuilt on every Start call and wrap the same Axis1/Axis2 links
            // that are connected later, so they act on whichever amplifier those links reach.
            TestRun2 = new TestRunA6CiA(Axis2);
           
            // 接続があった場合のアンプ操作開始
            if (device.Model != null && device.Serial != null)
            {
                // Pcomの通信 suspend
                PANATERM6SuspendDevice?.Invoke(device);

                // アンプソフトの読み取り
                // 接続dialogを start
                var startDialog = new GantryStartDialog(device);

                // ShowDialog blocks until the dialog closes; the choices are then read back from
                // its DataContext, so the view model must be GantryStartDialogVm for the session
                // to continue.
                startDialog.ShowDialog();

                // 選択dialogVM
                var vm = startDialog.DataContext as GantryStartDialogVm;

                // ok以外なら一旦戻る
                if (vm == null || vm.Ok == false)
                {
                    // Pcomの通信 resume
                    PANATERM6ResumeDevice?.Invoke(device);
                    // Communication is resumed before returning so a cancelled dialog leaves the
                    // host connection as it was before Start suspended it.
                    return false;
                }

                // 選択dialogでOk
                // 接続あり
                if (vm.ConnectType == GantryStartDialogVm.ConnectTypes.Online)
                {
                    // 軸1接続
                    this.Axis1.Connect(vm.Axis1);
                    // 軸2接続
                    this.Axis2.Connect(vm.Axis2);
                    // The results of Connect are not checked directly; IsConnected is copied into
                    // each axis view model so the window can see which axes actually came online.
                    vm.Axis1.Online = this.Axis1.IsConnected;
                    vm.Axis2.Online = this.Axis2.IsConnected;
                    // Only the Torque and Position selections open a window; any other value skips
                    // straight to disconnecting both axes.
                    if (vm.GantryFunctionSelectDialogVm.SelectedFunction == GantryFunctionSelectDialogVm.FunctionTypes.Torque)
                    {
                        // The window is modal, so both axes stay connected for as long as it is
                        // open and are disconnected only after it closes.
                        var gantryWindow = new GantryWindow(vm.ConnectType, GantryFunctionSelectDialogVm.FunctionTypes.Torque, vm.Axis1, vm.Axis2);
                        gantryWindow.ShowDialog();
                    }
                    else if(vm.GantryFunctionSelectDialogVm.SelectedFunction == GantryFunctionSelectDialogVm.FunctionTypes.Position)
                    {
                        var gantryWindow = new GantryWindow(vm.ConnectType, GantryFunctionSelectDialogVm.FunctionTypes.Position, vm.Axis1, vm.Axis2);
                        gantryWindow.ShowDialog();
                    }

                    // 軸1切断
                    this.Axis1.DisConnect();
                    // 軸2切断
                    this.Axis2.DisConnect();
                }
                // 接続なし
                else
                {
                    // メインウィンドウ
                    var gantryWindow = new GantryWindow(vm.ConnectType, GantryFunctionSelectDialogVm.FunctionTypes.Torque,null, device);
                    // Offline mode passes null for the first axis and the host device in its
                    // place, and always opens the Torque view regardless of the function chosen.
                    gantryWindow.ShowDialog();
                }

                // Pcomの通信 resume
                PANATERM6ResumeDevice?.Invoke(device);
            }
            else
            {
                // 接続dialogを start
                var startDialog = new GantryStartDialog(null);
                // With no model or serial on the device there is no host communication to suspend
                // or resume, so this branch only runs the dialogs.
                startDialog.ShowDialog();

                // 選択dialogVM
                var vm = startDialog.DataContext as GantryStartDialogVm;

                // ok以外なら一旦戻る
                if (vm == null || vm.Ok == false)
                {
                    return false;
                }

                // メインウィンドウ
                var gantryWindow = new GantryWindow(vm.ConnectType, GantryFunctionSelectDialogVm.FunctionTypes.Torque,null, device);
                gantryWindow.ShowDialog();
            }

            // True means the start dialog was confirmed and a window flow ran, even if no window
            // opened or an axis failed to connect.
            return true;
        }

        /// <summary>
        /// Gntファイルを保存する
        /// </summary>
        internal bool SaveFile(string path, GntFile gntFile)
        {
            // json保存
            return FileHelper.Serialize<GntFile>(gntFile, path, FileHelper.SerializeFormat.JsonDataContract, Version.Parse("1.0"), "1.0", null);
        }

        /// <summary>
        /// Gntファイルを新規作成およびファイルから読み込む
        /// </summary>
        internal GntFile LoadFile(string path)
        {
            // json読み込み
            return FileHelper.Deserialize<GntFile>(path, FileHelper.SerializeFormat.JsonDataContract, Version.Parse("1.0"), "");
        }

        /// <summary>
        /// ガントリパラメータを読み込む
        /// </summary>
        /// <param name="axisType"></param>
        internal bool ReadParams(GantryParameters.AxisTypes axisType)
        {
            bool isSuccess;
            GantryParameters gantryParameters;

            // Any axis type other than Axs1 is treated as axis 2.
            if (axisType == GantryParameters.AxisTypes.Axs1)
            {
                isSuccess = this.Axis1.ReadGantryParameters(out gantryParameters);
                if (isSuccess == false)
                {
                    return false;
                }

                // The held parameters are replaced only after a successful read, so a failed read
                // keeps the previous values.
                this.ParamsAxis1 = gantryParameters;
            }
            else
            {
                isSuccess = this.Axis2.ReadGantryParameters(out gantryParameters);
                if (isSuccess == false)
                {
                    return false;
                }

                this.ParamsAxis2 = gantryParameters;
            }

            return true;
        }

        /// <summary>
        /// ガントリパラメータを書き込む
        /// </summary>
        internal bool WriteParams(GantryParameters.AxisTypes axisType, GantryParameters.WriteTypes type)
        {
            if (axisType == GantryParameters.AxisTypes.Axs1)
            {
                //RAM or EEPROM
                if (type == GantryParameters.WriteTypes.RAM)
                {
                    // The RAM branch sends the held ParamsAxis1, so ReadParams or direct edits to
                    // that property decide what is written.
                    return this.Axis1.WriteGantryParametersToRAM(this.ParamsAxis1);
                }
                else
                {
                    // The EEPROM call takes no parameter object, so the held values are sent only
                    // through the RAM branch.
                    return this.Axis1.WriteGantryParametersToEEPROM();
                }
            }
            else
            {
                // RAM or EEPROM
                if (type == GantryParameters.WriteTypes.RAM)
                {
                    // Same as the axis 1 branch, using ParamsAxis2 and the Axis2 link.
                    return this.Axis2.WriteGantryParametersToRAM(this.ParamsAxis2);
                }
                else
                {
                    return this.Axis2.WriteGantryParametersToEEPROM();
                }
            }
        }

        /// <summary>
        /// レーザ干渉計ガントリ補正ファイルを読み込む
        /// </summary>
        /// <param name="path"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        internal int LoadLaserFile(string path,out ObservableCollection<LaserInterferometerItem> items)
        {
            // The out collection is created first, so callers get a collection even when parsing
            // fails partway and -1 is returned.
            items = new ObservableCollection<LaserInterferometerItem>();

            try
            {
                // Set when a 251st data row is met; the first 250 rows are kept and the result
                // becomes 1 instead of 0.
                bool isOver250 = false;
                // Each entry is indexed with [0] below and that text is split on commas into
                // fields.
                var lines = FileHelper.ReadSeparatedFile(path, '\n');
                
                // Three section flags are matched in order; a row only counts toward the next
                // marker once the previous one is set, and all rows until then are skipped.
                bool[] isMatchs = { false,   // ^Header
                                    false, // ^FILE_VERSION
                                    false }; //^Body

                // ファイル読み込み行
                for (int i = 0; i < lines.Count; i++)
                {
                    // カンマ区切りリスト
                    var elements = new List<string>(lines[i][0].Split(','));
                    // Removing empty fields makes blank lines and trailing commas count as zero
                    // fields, and shifts later fields left when a row has empty cells in between.
                    elements.RemoveAll(string.IsNullOrEmpty);

                    // 要素カウント
                    if (elements.Count == 0)
                    {
                        // 読み込まない
                        continue;

                    }
                    // elements[0] cannot be empty here because empty fields were removed, so
                    // reading its first character does not throw; rows starting with # are
                    // comments.
                    if (elements[0].Substring(0, 1) == "#")
                    {
                        // 読み込まない
                        continue;
                    }

                    // ^~ヘッダ
                    if (isMatchs[0] == false)
                    {
                        // ^Header
                        if (elements[0] == "Header")
                        {
                            isMatchs[0] = true;
                        }

                        // 読み込まない
                        continue;
                    }

                    // ^~ ファイルバージョン
                    if (isMatchs[1] == false)
                    {
                        // ^FILE VERSION
                        if (elements[0] == "FILE VERSION")
                        {

                            // The version must be exactly "1.0.0"; a FILE VERSION row with no
                            // second field throws, and the catch turns that into -1.
                            if (elements[1] != "1.0.0")
                            {
                                return -1;
                            }

                            isMatchs[1] = true;
                        }

                        // 読み込まない
                        continue;
                    }

                    // ^~ボディ
                    if (isMatchs[2] == false)
                    {
                        // Only rows after the Body marker are parsed as data.
                        if (elements[0] == "Body")
                        {
                            isMatchs[2] = true;
                        }

                        // 読み込まない
                        continue;
                    }

                    // 250上限
                    if (items.Count >= 250)
                    {
                        // Stopping here leaves items at 250, and the checks below still run on
                        // those rows.
                        isOver250 = true;
                        break;
                    }

                    // 数値型であるか
                    int no;
                    decimal position;
                    int dist;
                    // Each data row needs at least three numeric fields (number, position,
                    // distance); a missing field throws and a non-numeric one returns -1, with the
                    // same result either way.
                    if (int.TryParse(elements[0], out no) == false || decimal.TryParse(elements[1], out position) == false || int.TryParse(elements[2],out dist) == false)
                    {
                        return -1;
                    }
 
                    var item = new LaserInterferometerItem(no, position, dist);
                    items.Add(item);
                }

                // 読み取った値の妥当性
                for(int i = 0; i < items.Count; i++)
                {
                    // Row numbers must run 1, 2, 3 and so on in file order; a gap, duplicate or
                    // reordering returns -1.
                    if(items[i].No != i+1)
                    {
                        return -1;
                    }
                }
                // The spacing of the first two positions is the reference; with fewer than two
                // data rows this index throws and the catch returns -1.
                var basePosition = items[1].Position - items[0].Position;
                for (int i = 2; i < items.Count; i++)
                {
                    // Every later step must equal that spacing exactly as a decimal, e.g.
                    // positions 0, 10, 20 pass while 0, 10, 25 fail at the third row.
                    if(items[i].Position - items[i-1].Position != basePosition)
                    {
                        return -1;
                    }
                }

                // Returns 1 only if every check passed; failing rows still give -1 even when the
                // file was cut at 250.
                if (isOver250)
                {
                    // 250以上パラメータで救済
                    return 1;
                }

            }
            catch (Exception)
            {
                return -1;
            }

            // Codes: 0 the whole file was read, 1 the first 250 rows were valid and the rest
            // ignored, -1 any format, version or consistency error.
            return 0;
        }

        /// <summary>
        /// レーザ干渉計のガントリパラメータ読み込み
        /// </summary>
        /// <param name="axisNo"></param>
        /// <param name="gantryParameters"></param>
        /// <param name="isEnabledCorrection"></param>
        internal bool ReadLaserParams(int axisNo, out GantryParameters gantryParameters, out bool isEnabledCorrection)
        {
            // gantry機能 b5とb4 for レーザ干渉計補正 00の場合 ReadgantryParameter不要 (もともとあったパラメータ情報)
            // 00以外の場合は　ReadgantryParameter必要
            int returnValue;

            // axisNo 0 selects axis 1 and any other value selects axis 2.
            if (axisNo == 0)
            {
                // 0x316A: [Pr5.46] ガントリ機能
                if (this.Axis1.GetParameter(5, 106, out returnValue) == false)
                {
                    // A failed parameter read reports correction as disabled and gives back empty
                    // parameters, with false for the call.
                    gantryParameters = new GantryParameters();
                    isEnabledCorrection = false;
                    return false;
                }

                // バリデーションA：レーザー干渉計補正選択なしの場合(B5,B4が0)、終了
                if ((returnValue & 0x30) == 0)
                {
                    // With both masked bits clear, laser correction is off, so the gantry
                    // parameters are not read; empty parameters with true mean success with
                    // nothing to correct.
                    gantryParameters = new GantryParameters();
                    isEnabledCorrection = false;
                    return true;
                }

                // バリデーションB - ガントリパラメータの読み込みができない場合
                if (this.Axis1.ReadGantryParameters(out gantryParameters) == false)
                {
                    // Correction is selected but the gantry parameters could not be read; the flag
                    // stays true so the caller can tell this from the read failure above.
                    isEnabledCorrection = true;
                    return false;
                }
            }
            else
            {
                // 0x316A: [Pr5.46] ガントリ機能
                if (this.Axis2.GetParameter(5, 106, out returnValue) == false)
                {
                    gantryParameters = new GantryParameters();
                    isEnabledCorrection = false;
                    return false;
                }

                // バリデーションA：レーザー干渉計補正選択なしの場合(B5,B4が0)、終了
                if ((returnValue & 0x30) == 0)
                {
                    gantryParameters = new GantryParameters();
                    isEnabledCorrection = false;
                    return true;
                }

                // バリデーションB - ガントリパラメータの読み込みができない場合
                if (this.Axis2.ReadGantryParameters(out gantryParameters) == false)
                {
                    isEnabledCorrection = true;
                    return false;
                }
            }

            //　バリデーションB繰り返しがない場合はB,C完了。
            isEnabledCorrection = true;
            // Reached only when correction is selected and the parameters were read, so
            // gantryParameters holds the amplifier values.
            return true;
        }

        /// <summary>
        /// レーザ干渉計のガントリパラメータ書き込み
        /// </summary>
        /// <param name="axisNo"></param>
        /// <param name="gantryParameters"></param>
        /// <param name="type"></param>
        internal bool WriteLaserParams(int axisNo, GantryParameters gantryParameters, GantryParameters.WriteTypes type)
        {
            // 書き込みタイプ
            if (axisNo == 0)
            {
                // RAM or EEPROM
                if (type == GantryParameters.WriteTypes.RAM)
                {
                    // Unlike WriteParams, this writes the caller's parameters and does not touch
                    // the held ParamsAxis1.
                    return this.Axis1.WriteGantryParametersToRAM(gantryParameters);
                }
                else
                {
                    // The EEPROM branch uses the laser-specific write rather than the one used by
                    // WriteParams.
                    return this.Axis1.WriteLaserGantryParametersToEEPROM();
                }
            }
            else
            {
                // RAM or EEPROM
                if (type == GantryParameters.WriteTypes.RAM)
                {
                    // Same as axis 1, using the Axis2 link; any axisNo other than 0 lands here.
                    return this.Axis2.WriteGantryParametersToRAM(gantryParameters);
                }
                else
                {
                    return this.Axis2.WriteLaserGantryParametersToEEPROM();
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the AmpRAMSync value, which starts at NotSync; nothing else in the shown code sets
        /// or reads it.
        /// </summary>
        internal enum SyncState
        {
            SyncRAM,
            SyncRAM_SyncEEP,
            NotSync
        }

        /// <summary>
        /// Connection states declared here; none of the shown methods use them.
        /// </summary>
        public enum ConnectionState
        {
            Connect,
            DisConnect,
            ReConnect
        }

        /// <summary>
        /// ガントリ機能のインスタンス生成
        /// </summary>
        public static GantryManager Instance { get; } = new GantryManager();

    }
}
