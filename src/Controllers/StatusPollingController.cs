/*
 * Runs a callback repeatedly on a thread-pool task, waiting the given number of milliseconds
 * between calls, until stopped. Start cancels any earlier loop before starting a new one; a
 * cancelled loop finishes its current call and wait, then exits at the next check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gantry.Controllers
{
    /// <summary>
    /// ステータス監視 : 停止するまでワーカースレッドから一定周期で処理を呼び出す
    /// </summary>
    public class StatusPollingController
    {
        #region メンバ変数
        /// <summary>実行中の監視の停止要求</summary>
        private CancellationTokenSource cancellation;
        #endregion

        #region メソッド
        /// <summary>
        /// 監視を開始する
        /// </summary>
        /// <param name="poll">周期ごとの処理</param>
        /// <param name="interval">周期 [ms]</param>
        public void Start(Action poll, int interval)
        {
            Stop();
            var token = (cancellation = new CancellationTokenSource()).Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    poll();
                    // The delay is not tied to the token, so Stop takes effect only after the
                    // current wait ends; an exception from poll faults the task and ends the loop.
                    await Task.Delay(interval);
                }
            });
        }

        /// <summary>
        /// 監視を停止する
        /// </summary>
        public void Stop()
        {
            cancellation?.Cancel();
            // Clearing the field lets Stop be called again, or before any Start, without effect.
            cancellation = null;
        }
        #endregion
    }
}
