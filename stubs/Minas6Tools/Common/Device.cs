// Stand-in for the servo amplifier library (not the real one): the connection information of one amplifier.
namespace Minas6Tools.Common
{
    /// <summary>
    /// Connection information of one amplifier.
    /// </summary>
    public class Device
    {
        /// <summary>Model name</summary>
        public string Model { get; set; }

        /// <summary>Serial number</summary>
        public string Serial { get; set; }

        /// <summary>Whether the amplifier is connected</summary>
        public bool Online { get; set; }
    }
}
