// Stand-in for the LibreHardwareMonitorLib package: the machine's sensors are read from the plain
// text file that the environment variable LHM_SENSORS names, instead of from the hardware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LibreHardwareMonitor.Hardware
{
    /// <summary>
    /// The computer whose hardware is the sensor file's. Each line of the file is one sensor, in
    /// five fields separated by ';': hardware kind (a HardwareType name), hardware name, sensor kind
    /// (a SensorType name), sensor name, and reading (an invariant-culture number, or empty for no
    /// reading). With no variable or no file the computer has no hardware.
    /// </summary>
    public class Computer
    {
        public bool IsCpuEnabled { get; set; }

        public bool IsGpuEnabled { get; set; }

        public bool IsMotherboardEnabled { get; set; }

        public bool IsStorageEnabled { get; set; }

        public bool IsMemoryEnabled { get; set; }

        public bool IsControllerEnabled { get; set; }

        public bool IsNetworkEnabled { get; set; }

        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        /// <summary>
        /// Builds one hardware per kind and name, in file order, each with its sensors in file
        /// order. A SuperIO hardware is sub-hardware of the last motherboard before it in the file,
        /// as on a real machine; with none before it, it is in the computer's own list. No sensor
        /// has a value until its hardware is updated.
        /// </summary>
        public void Open()
        {
            string path = Environment.GetEnvironmentVariable("LHM_SENSORS");
            List<FileHardware> made = new List<FileHardware>();
            foreach (SensorLine line in SensorLine.ReadAll(path))
            {
                FileHardware hardware = made.Find(h => h.HardwareType == line.HardwareType && h.Name == line.HardwareName);
                if (hardware == null)
                {
                    hardware = new FileHardware(path, line.HardwareType, line.HardwareName);
                    FileHardware board = made.FindLast(h => h.HardwareType == HardwareType.Motherboard);
                    if (line.HardwareType == HardwareType.SuperIO && board != null)
                    {
                        board.SubHardware.Add(hardware);
                    }
                    else
                    {
                        this.Hardware.Add(hardware);
                    }
                    made.Add(hardware);
                }
                hardware.Sensors.Add(new FileSensor(line.SensorName, line.SensorType));
            }
        }
    }

    internal class FileHardware : IHardware
    {
        private readonly string path;

        public FileHardware(string path, HardwareType hardwareType, string name)
        {
            this.path = path;
            this.HardwareType = hardwareType;
            this.Name = name;
        }

        public string Name { get; }

        public HardwareType HardwareType { get; }

        public IList<ISensor> Sensors { get; } = new List<ISensor>();

        public IList<IHardware> SubHardware { get; } = new List<IHardware>();

        /// <summary>
        /// Reads the file again and sets each sensor to the reading of its line now; a sensor whose
        /// line is gone has no reading.
        /// </summary>
        public void Update()
        {
            List<SensorLine> lines = SensorLine.ReadAll(this.path);
            foreach (FileSensor sensor in this.Sensors)
            {
                SensorLine line = lines.Find(l => l.HardwareType == this.HardwareType && l.HardwareName == this.Name
                    && l.SensorType == sensor.SensorType && l.SensorName == sensor.Name);
                sensor.Value = line?.Reading;
            }
        }
    }

    internal class FileSensor : ISensor
    {
        public FileSensor(string name, SensorType sensorType)
        {
            this.Name = name;
            this.SensorType = sensorType;
        }

        public string Name { get; }

        public SensorType SensorType { get; }

        public float? Value { get; set; }
    }

    internal record SensorLine(HardwareType HardwareType, string HardwareName, SensorType SensorType, string SensorName, float? Reading)
    {
        /// <summary>
        /// The sensor lines of the file at path, blank lines left out; none when there is no file.
        /// </summary>
        public static List<SensorLine> ReadAll(string path)
        {
            List<SensorLine> lines = new List<SensorLine>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return lines;
            }
            foreach (string text in File.ReadAllLines(path))
            {
                if (text.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = text.Split(';');
                lines.Add(new SensorLine(
                    Enum.Parse<HardwareType>(fields[0]),
                    fields[1],
                    Enum.Parse<SensorType>(fields[2]),
                    fields[3],
                    fields[4].Length == 0 ? null : float.Parse(fields[4], CultureInfo.InvariantCulture)));
            }
            return lines;
        }
    }
}
