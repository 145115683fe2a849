// Stand-in for the servo amplifier library (not the real one): the state and option types of its drivers.
namespace Minas6Tools.Drivers
{
    /// <summary>Alarm state of an amplifier</summary>
    public enum AlarmStateTypes
    {
        Normal,
        Alarm,
        UNKNOWN
    }

    /// <summary>Rotation direction setting of an amplifier</summary>
    public enum PolarityTypes
    {
        Forward,
        Reverse,
        Reserved
    }

    /// <summary>How a positioning move reads its target</summary>
    public enum PositioningOption
    {
        Relative,
        Absolute
    }
}
