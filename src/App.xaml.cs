/*
 * Starts the gantry tool the way a host program would: it fills the shared GantryManager with the
 * settings from the objects data file and with the simulated bus's devices, sets suspend and
 * resume callbacks that report success, then calls Start with the first device and shuts down once
 * Start returns.
 */
using Gantry.Model;
using Gantry.Model.DataBase;
using Minas6Tools.Simulation;
using System.Linq;
using System.Windows;

namespace Gantry
{
    /// <summary>
    /// アプリケーション : 上位アプリケーションの役割をして GantryManager.Start を呼び出す
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// アンプの接続情報、オブジェクトデータ、通信停止と再開のデリゲートを渡して開始し、戻ったら終了する
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            GantryManager manager = GantryManager.Instance;
            ObjectsDataBase.Load(ObjectsDataBase.DefaultPath).SetTo(manager);
            manager.Devices.AddRange(SimulatedBus.Instance.Devices);
            manager.PANATERM6SuspendDevice = device => true;
            manager.PANATERM6ResumeDevice = device => true;
            // First() throws InvalidOperationException if the simulated bus supplied no devices.
            manager.Start(manager.Devices.First());
            Shutdown();
        }
    }
}
