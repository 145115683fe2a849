/*
 * Holds the settings read from the objects data JSON file: the device objects the gantry functions
 * use and the amplifier parameters that are compared between axes. Load deserializes the file
 * through FileHelper in the JSON data-contract format, and SetTo hands both lists to
 * GantryManager, from which the rest of the program reads them.
 */
using ConetCommon.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Gantry.Model.DataBase
{
    /// <summary>
    /// オブジェクトデータファイル : ガントリ機能で使うオブジェクトと、軸間で比較するパラメータの設定
    /// </summary>
    [DataContract]
    public class ObjectsDataBase
    {
        #region 定数
        /// <summary>実行ファイルと同じフォルダにあるオブジェクトデータファイル</summary>
        public static readonly string DefaultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObjectsData.json");
        #endregion

        #region プロパティ
        /// <summary>オブジェクトの設定</summary>
        [DataMember]
        public List<ObjectsConfig> ObjectsConfigs { get; set; } = new List<ObjectsConfig>();

        /// <summary>パラメータの設定</summary>
        [DataMember]
        public List<ParametersConfig> ParametersConfigs { get; set; } = new List<ParametersConfig>();
        #endregion

        #region メソッド
        /// <summary>
        /// オブジェクトデータファイルを読み込む
        /// </summary>
        /// <returns>読み込めない場合は null</returns>
        public static ObjectsDataBase Load(string path)
        {
            // Per the summary above, a file that cannot be read yields null rather than an
            // exception.
            return FileHelper.Deserialize<ObjectsDataBase>(path, FileHelper.SerializeFormat.JsonDataContract, Version.Parse("1.0"), "");
        }

        /// <summary>
        /// 読み込んだ設定を GantryManager に渡す
        /// </summary>
        public void SetTo(GantryManager gantryManager)
        {
            // The lists are assigned by reference, so GantryManager and this object share them and
            // later changes to one are seen by the other.
            gantryManager.ObjectsConfigs = ObjectsConfigs;
            gantryManager.ParametersConfigs = ParametersConfigs;
        }
        #endregion
    }
}
