using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gantry.Model
{
    /// <summary>
    /// オブジェクトの設定 (オブジェクトデータファイルの1項目)
    /// </summary>
    [DataContract]
    public class ObjectsConfig
    {
        /// <summary>名称</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>インデックス</summary>
        [DataMember]
        public int Assort { get; set; }

        /// <summary>サブインデックス</summary>
        [DataMember]
        public int No { get; set; }

        /// <summary>最小値</summary>
        [DataMember]
        public int NumericMin { get; set; }

        /// <summary>最大値</summary>
        [DataMember]
        public int NumericMax { get; set; }

        /// <summary>初期値 (軸ごと)</summary>
        [DataMember]
        public List<int> DefaultValues { get; set; } = new List<int>();

        /// <summary>選択肢の値</summary>
        [DataMember]
        public List<int> ParameterSelectionItemsValue { get; set; } = new List<int>();

        /// <summary>選択肢の表示名</summary>
        [DataMember]
        public List<string> ParameterSelectionItems { get; set; } = new List<string>();

        /// <summary>ObjectsDic のキー : (インデックス &lt;&lt; 8) | サブインデックス</summary>
        public int Key => (Assort << 8) | No;
    }
}
