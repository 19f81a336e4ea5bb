// Stand-in for the LibreHardwareMonitorLib package: the hardware and sensor types that
// MonitorManager reads, with only the members it calls.
namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Motherboard,
        SuperIO,
        Cpu,
        Memory,
        GpuNvidia,
        GpuAmd,
        GpuIntel,
        Storage,
        Network,
        Cooler,
        EmbeddedController,
        Psu,
        Battery
    }

    public enum SensorType
    {
        Temperature,
        Fan
    }

    public interface IHardware
    {
        string Name { get; }

        HardwareType HardwareType { get; }

        System.Collections.Generic.IList<ISensor> Sensors { get; }

        /// <summary>
        /// The hardware that hangs below this one, such as the motherboard's Super I/O chip. Updating
        /// this hardware does not update it.
        /// </summary>
        System.Collections.Generic.IList<IHardware> SubHardware { get; }

        /// <summary>
        /// Takes a new reading of each of this hardware's sensors.
        /// </summary>
        void Update();
    }

    public interface ISensor
    {
        string Name { get; }

        SensorType SensorType { get; }

        /// <summary>
        /// The last reading, or null before the first update or when the sensor gives none.
        /// </summary>
        float? Value { get; }
    }
}
