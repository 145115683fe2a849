using System.Windows;

namespace Gantry
{
    /// <summary>
    /// アプリケーション
    /// </summary>
    public partial class App : Application
    {
    }
}
