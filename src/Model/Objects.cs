/*
 * Keeps the gantry objects keyed by ObjectsConfig.Key, each created from its configured default
 * values.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gantry.Model
{
    /// <summary>
    /// ガントリ機能で使用するオブジェクト
    /// </summary>
    public class Objects
    {
        /// <summary>オブジェクト : キーは ObjectsConfig.Key</summary>
        public Dictionary<int, Object> ObjectsDic { get; private set; } = new Dictionary<int, Object>();

        /// <summary>
        /// GantryManager.ObjectsConfigs から初期値のオブジェクトを作り直す
        /// </summary>
        public void ObjectsToDic()
        {
            // Replaces the dictionary with a new one built from GantryManager's current configs,
            // discarding any values held; ToDictionary throws ArgumentException if two configs
            // produce the same Key.
            ObjectsDic = GantryManager.Instance.ObjectsConfigs.ToDictionary(x => x.Key, x => new Object(x));
        }
    }
}
