/*
 * Writes a message to the debug output with the local time of day to the millisecond in front,
 * e.g. "14:03:07.042 message".
 */
using System;
using System.Diagnostics;

namespace Gantry.Common
{
    /// <summary>
    /// デバッグ出力
    /// </summary>
    public static class DebugLog
    {
        /// <summary>
        /// 時刻つきでデバッグ出力に書き出す
        /// </summary>
        public static void Print(string message)
        {
            Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");
        }
    }
}
