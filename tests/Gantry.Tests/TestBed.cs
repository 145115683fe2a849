using Gantry.Model;
using Gantry.Model.DataBase;
using Minas6Tools.Simulation;
using System;
using System.IO;
using System.Linq;
using Xunit;

// GantryManager and the simulated amplifiers are single instances, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gantry.Tests
{
    /// <summary>
    /// What the host does before GantryManager.Start, and a scratch folder; disposing disconnects the axes.
    /// </summary>
    public class TestBed : IDisposable
    {
        public TestBed(bool connect = false)
        {
            ObjectsDataBase.Load(ObjectsDataBase.DefaultPath).SetTo(GantryManager.Instance);
            GantryManager.Instance.Objects.ObjectsToDic();
            Directory.CreateDirectory(Folder);
            if (connect)
            {
                var devices = SimulatedBus.Instance.Devices.ToList();
                GantryManager.Instance.Axis1.Connect(devices[0]);
                GantryManager.Instance.Axis2.Connect(devices[1]);
            }
        }

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "gantry-tests-" + Guid.NewGuid().ToString("N"));

        public SimulatedAmplifier Amplifier2 => SimulatedBus.Instance.Amplifiers[1];

        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            GantryManager.Instance.Axis1.DisConnect();
            GantryManager.Instance.Axis2.DisConnect();
            Directory.Delete(Folder, true);
        }
    }
}
