using Gantry.ViewModel;
using Gantry.ViewModel.Dialogs;
using Minas6Tools.Drivers;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gantry.Model
{
    /// <summary>
    /// Gntファイルに保存する自動調整のセッション
    /// </summary>
    [DataContract]
    public class GntFile
    {
        #region 補正表
        /// <summary>補正表 開始位置 [指令単位]</summary>
        [DataMember]
        public int StartPosition { get; set; }
        /// <summary>補正表 終了位置 [指令単位]</summary>
        [DataMember]
        public int EndPosition { get; set; }
        /// <summary>補正表入力方法</summary>
        [DataMember]
        public GantryTableDialogVm.InputTypes InputType { get; set; }
        /// <summary>補正間隔 [指令単位]</summary>
        [DataMember]
        public int StepValue { get; set; }
        /// <summary>補正ポイント行数</summary>
        [DataMember]
        public int CountValue { get; set; }
        #endregion

        #region 探索設定
        /// <summary>駆動速度</summary>
        [DataMember]
        public long Speed { get; set; }
        /// <summary>加減速度</summary>
        [DataMember]
        public long AccelarationTime { get; set; }
        /// <summary>探索用の移動量</summary>
        [DataMember]
        public int WarmUpDelta { get; set; }
        /// <summary>探索用の移動速度</summary>
        [DataMember]
        public long WarmUpSpeed { get; set; }
        /// <summary>探索用の移動の加減速度</summary>
        [DataMember]
        public long WarmUpAccelarationTime { get; set; }
        /// <summary>慣らし運転を行う回数</summary>
        [DataMember]
        public int WarmUpCount { get; set; }
        /// <summary>慣らし運転を実行するトルクの差の上限値 [%]</summary>
        [DataMember]
        public int WarmUpSkipTorque { get; set; }
        /// <summary>最大移動量</summary>
        [DataMember]
        public int MaxDelta { get; set; }
        /// <summary>最大移動量の閾値 [指令単位]</summary>
        [DataMember]
        public int MaxDeltaMin { get; set; }
        /// <summary>探索間隔 [指令単位]</summary>
        [DataMember]
        public int SearchStep { get; set; }
        /// <summary>再調整</summary>
        [DataMember]
        public bool IsRepeatedCorrection { get; set; }
        #endregion

        #region 結果
        /// <summary>調整結果</summary>
        [DataMember]
        public List<AdjustmentItem> AdjustmentItems { get; set; } = new List<AdjustmentItem>();
        /// <summary>軸1のガントリパラメータ</summary>
        [DataMember]
        public GantryParameters ParamsAxis1 { get; set; }
        /// <summary>軸2のガントリパラメータ</summary>
        [DataMember]
        public GantryParameters ParamsAxis2 { get; set; }
        #endregion
    }
}
