/*
 * Compares, across the given amplifier axes, every configured object except those in
 * NotSharedObjectKeys and every configured parameter, and asks the user whether to continue when
 * they differ. The synchronous method reads each item from each axis in config order and stops at
 * the first failed read; the async wrapper runs it on the thread pool, then shows a question
 * dialog and maps the outcome to Success, Interruption or Failure.
 */
using ConetUI;
using Gantry.Model;
using Gantry.Properties;
using Minas6Tools.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Gantry.Utilities
{
    /// <summary>
    /// 軸間のオブジェクトとパラメータの比較結果
    /// </summary>
    public enum DifferenceInObjectsAndParametersResult
    {
        /// <summary>差異なし、または差異を確認して続行</summary>
        Success,
        /// <summary>差異を確認して中断</summary>
        Interruption,
        /// <summary>読み込み失敗</summary>
        Failure
    }

    /// <summary>
    /// 複数の画面で使う操作
    /// </summary>
    public static class Operation
    {
        /// <summary>
        /// 比較しないオブジェクト (ObjectsDic のキー) : 動作中の値と指令値、ガントリー原点復帰が軸ごとに設定する値
        /// </summary>
        private static readonly int[] NotSharedObjectKeys =
        {
            0x607700, // TorqueActualValue
            0x607A00, // TargetPosition
            0x608100, // ProfileVelocity
            0x608300, // ProfileAcceleration
            0x608400, // ProfileDeceleration
            0x60FF00, // TargetVelocity
            0x607C00, // HomeOffset
            0x609800, // HomingMethod
        };

        /// <summary>
        /// 両軸で揃えるべきオブジェクトとパラメータを各軸から読み込み、軸間で異なる点を確認する。
        /// 異なる点があれば表示し、続行するかを問う。
        /// </summary>
        /// <param name="axes">比較する軸</param>
        /// <param name="owner">確認ダイアログのオーナー</param>
        /// <returns>結果と異なる点の一覧</returns>
        public static async Task<(DifferenceInObjectsAndParametersResult, List<string>)> TakeDifferenceInObjectsAndParametersAsync(IComm[] axes, Window owner)
        {
            // The device reads run off the calling thread; after the await, execution returns to
            // the captured context, where a UI caller can create and show the dialog.
            List<string> differences = await Task.Run(() => TakeDifferenceInObjectsAndParameters(axes));
            if (differences == null)
            {
                // Every return path hands back a non-null list, so callers can always enumerate
                // the second item.
                return (DifferenceInObjectsAndParametersResult.Failure, new List<string>());
            }
            if (differences.Any())
            {
                var dialog = new MessageDialog(Resources.MsgAxisSeriesInfo + "\n" + string.Join("\n", differences), MessageDialog.MessageTypes.Question) { Owner = owner };
                dialog.ShowDialog();
                // Any result other than Yes ends as Interruption, with the differences still
                // returned for the caller.
                if (dialog.Result != MessageBoxResult.Yes)
                {
                    return (DifferenceInObjectsAndParametersResult.Interruption, differences);
                }
            }
            return (DifferenceInObjectsAndParametersResult.Success, differences);
        }

        /// <summary>
        /// 両軸で揃えるべきオブジェクトとパラメータを各軸から読み込み、軸間で異なるものを「名称: 値 / 値」で返す。
        /// </summary>
        /// <returns>読み込みに失敗した場合は null</returns>
        internal static List<string> TakeDifferenceInObjectsAndParameters(IComm[] axes)
        {
            // Each config becomes its name plus a reader that returns the axis value, or null when
            // GetObject or GetParameter reports failure; the query is deferred and runs only in
            // the loop below. Keys match as (Assort << 8) | No, e.g. Assort 0x6077 with No 0 gives
            // 0x607700, the first excluded entry.
            var reads = GantryManager.Instance.ObjectsConfigs
                .Where(x => !NotSharedObjectKeys.Contains(x.Key))
                .Select(x => (x.Name, Read: new Func<IComm, int?>(axis => axis.GetObject(x.Assort, x.No, out int value) ? value : (int?)null)))
                .Concat(GantryManager.Instance.ParametersConfigs
                .Select(x => (x.Name, Read: new Func<IComm, int?>(axis => axis.GetParameter(x.Assort, x.No, out int value) ? value : (int?)null))));
            var differences = new List<string>();
            foreach (var (name, read) in reads)
            {
                // One value per axis, in the order of the axes array; with no axes every list is
                // empty and the result is an empty list.
                List<int?> values = axes.Select(read).ToList();
                // A single failed read on any axis abandons the whole comparison and returns null,
                // which the async method reports as Failure.
                if (values.Contains(null))
                {
                    return null;
                }
                // Distinct compares the nullable values, so [100, 100] adds nothing while [100,
                // 120] adds "Name: 100 / 120".
                if (values.Distinct().Count() > 1)
                {
                    differences.Add($"{name}: {string.Join(" / ", values)}");
                }
            }
            return differences;
        }
    }
}
