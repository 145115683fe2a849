/*
 * One correction-table row with its automatic adjustment outcome, both serialized as a data
 * contract (GntFile stores a list of them) and bound to the UI. RunState, CorrectionValue,
 * SearchCount, MaxTorque and MinTorque raise PropertyChanged so a bound grid updates during
 * adjustment; No, Position, CorrectionIndex and SearchItems do not, so changing those after
 * binding does not refresh the view.
 */
using ConetUI.ViewModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gantry.ViewModel
{
    /// <summary>
    /// 補正表の1行と、その行の自動調整の結果
    /// </summary>
    [DataContract]
    public class AdjustmentItem : ViewModelBase
    {
        #region メンバ変数
        /// <summary>
        /// The backing fields carry no DataMember; serialization goes through the properties, so
        /// loading an item runs the setters and their change notifications.
        /// </summary>
        private RunStateTypes runState;
        private int correctionValue;
        private int searchCount;
        private double maxTorque;
        /// <summary>
        /// Data-contract deserialization skips constructors and field initializers, so SearchItems
        /// is null when stored data omits it.
        /// </summary>
        private double minTorque;
        #endregion

        #region プロパティ
        /// <summary>調整の状態</summary>
        [DataMember]
        public RunStateTypes RunState
        {
            get { return runState; }
            set
            {
                runState = value;
                OnPropertyChanged(() => RunState);
            }
        }

        /// <summary>行番号 (1から)</summary>
        [DataMember]
        public int No { get; set; }

        /// <summary>Y1の位置 [指令単位]</summary>
        [DataMember]
        public int Position { get; set; }

        /// <summary>補正値 [指令単位]</summary>
        [DataMember]
        public int CorrectionValue
        {
            get { return correctionValue; }
            set
            {
                correctionValue = value;
                OnPropertyChanged(() => CorrectionValue);
            }
        }

        /// <summary>補正値を取った SearchItems のインデックス</summary>
        [DataMember]
        public int CorrectionIndex { get; set; }

        /// <summary>探索回数</summary>
        [DataMember]
        public int SearchCount
        {
            get { return searchCount; }
            set
            {
                searchCount = value;
                OnPropertyChanged(() => SearchCount);
            }
        }

        /// <summary>探索中のトルク差の絶対値の最大 [%]</summary>
        [DataMember]
        public double MaxTorque
        {
            get { return maxTorque; }
            set
            {
                maxTorque = value;
                OnPropertyChanged(() => MaxTorque);
            }
        }

        /// <summary>探索中のトルク差の絶対値の最小 [%]</summary>
        [DataMember]
        public double MinTorque
        {
            get { return minTorque; }
            set
            {
                minTorque = value;
                OnPropertyChanged(() => MinTorque);
            }
        }

        /// <summary>探索の記録</summary>
        [DataMember]
        public List<SearchItem> SearchItems { get; set; } = new List<SearchItem>();
        #endregion

        /// <summary>調整の状態</summary>
        public enum RunStateTypes
        {
            /// <summary>
            /// A new item starts as NotAdjusted because it is the enum's zero value.
            /// </summary>
            NotAdjusted,
            Adjusting,
            AdjustedOK,
            AdjustedNG,
            Cancel
        }
    }
}
