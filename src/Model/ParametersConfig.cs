using System.Runtime.Serialization;

namespace Gantry.Model
{
    /// <summary>
    /// アンプのパラメータの設定 (オブジェクトデータファイルの1項目)
    /// </summary>
    [DataContract]
    public class ParametersConfig
    {
        /// <summary>名称</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>分類</summary>
        [DataMember]
        public int Assort { get; set; }

        /// <summary>番号</summary>
        [DataMember]
        public int No { get; set; }
    }
}
