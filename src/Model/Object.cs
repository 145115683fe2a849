using System.Collections.Generic;

namespace Gantry.Model
{
    /// <summary>
    /// オブジェクトの軸ごとの値
    /// </summary>
    public class Object
    {
        /// <summary>
        /// 設定の初期値から作る
        /// </summary>
        public Object(ObjectsConfig config)
        {
            Config = config;
            Values = new List<int>(config.DefaultValues);
        }

        /// <summary>設定</summary>
        public ObjectsConfig Config { get; }

        /// <summary>値 : [0] 軸1, [1] 軸2</summary>
        public List<int> Values { get; }
    }
}
